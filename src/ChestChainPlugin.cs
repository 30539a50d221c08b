/*
 * Boots the mod under BepInEx: Awake builds the shared ModConfig, registers the input bindings,
 * applies each Harmony patch class on its own, adds the surface-label component and connects the
 * input handler's actions to the quick-stack, link, unlink, show-link and lock services. Other
 * classes read the static Instance and ModConfig, so Awake has to run before any of them touch
 * ModConfig. OnDestroy removes the patches applied under the plugin's Harmony id.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using HarmonyLib;
using UnityEngine;
using ValheimChestChain.Config;
using ValheimChestChain.Input;
using ValheimChestChain.Linking;
using ValheimChestChain.Patches;
using ValheimChestChain.QuickStack;
using ValheimChestChain.UI;
using ValheimChestChain.Util;

namespace ValheimChestChain
{
    /// <summary>
    /// Jotunn's compatibility attribute requires every peer to run the mod, with versions matched
    /// down to the minor number.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class ChestChainPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.valbetro.valheimchestchain";
        public const string PluginName = "ValheimChestChain";
        public const string PluginVersion = "0.1.8";

        public static ChestChainPlugin Instance { get; private set; }
        public static ModConfig ModConfig { get; private set; }

        private Harmony _harmony;
        private InputHandler _input;

        private void Awake()
        {
            Instance = this;
            ModConfig = new ModConfig(Config);
            _harmony = new Harmony(PluginGUID);

            InputBindings.Register(ModConfig);

            // TryPatch applies each patch class separately, so a target that fails to patch is
            // only logged and the patches after it are still applied.
            TryPatch(typeof(InventoryGui_UpdateContainer_Patch));
            TryPatch(typeof(InventoryGrid_UpdateGui_Patch));
            TryPatch(typeof(Container_Awake_LabelPatch));
            TryPatch(typeof(Container_OnDestroyed_LabelPatch));
            TryPatch(typeof(Container_GetHoverName_Patch));
            TryPatch(typeof(InventoryGrid_OnLeftClick_Patch));
            TryPatch(typeof(KeyboardMouseSettings_SetupKeys_Patch));
            TryPatch(typeof(KeyboardMouseSettings_UpdateBindings_Patch));
            // The label component lives on the plugin's own GameObject, which is where
            // ChestSurfaceLabels.Notify looks it up with GetComponent.
            gameObject.AddComponent<ChestSurfaceLabels>();

            _input = gameObject.AddComponent<InputHandler>();
            // Each key action is passed in as a static method group, so InputHandler calls the
            // services directly and keeps no reference to them.
            _input.Init(ModConfig,
                onQuickStack: QuickStackService.TryQuickStack,
                onLink: ChestLinkService.TryToggleLink,
                onUnlink: ChestLinkService.TryUnlinkCurrent,
                onShowLink: ChestLinkService.ShowCurrentLink,
                onLockItem: LockService.TryToggleHovered);

            Jotunn.Logger.LogInfo(PluginName + " " + PluginVersion + " loaded");
        }

        private void TryPatch(System.Type patchClass)
        {
            try
            {
                _harmony.CreateClassProcessor(patchClass).Patch();
                Jotunn.Logger.LogInfo("Harmony patch OK: " + patchClass.Name);
            }
            catch (System.Exception ex)
            {
                Jotunn.Logger.LogError("Harmony patch FAILED: " + patchClass.Name + " — " + ex.Message);
            }
        }

        private void OnDestroy()
        {
            // The null-conditional covers the case where Awake threw before the Harmony instance
            // was created.
            _harmony?.UnpatchSelf();
        }

        public static void LogDebug(string message)
        {
            // The null check lets code that runs before Awake has built the config call this
            // without throwing.
            if (ModConfig != null && ModConfig.EnableDebugLogging.Value)
            {
                Jotunn.Logger.LogInfo("[ChestChain] " + message);
            }
        }
    }
}
