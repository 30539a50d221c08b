/*
 * Postfix on InventoryGui.UpdateContainer that remembers the last container shown in the inventory
 * screen. When the screen goes from showing a container to showing none, the pending link is
 * cleared through ChestLinkService. When a different container opens, its link description is
 * logged once rather than on every update.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using ValheimChestChain.Linking;
using ValheimChestChain.Util;

namespace ValheimChestChain.Patches
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
    public static class InventoryGui_UpdateContainer_Patch
    {
        private static Container _lastContainer;

        private static void Postfix(InventoryGui __instance, Player player)
        {
            Container current = __instance.m_currentContainer;
            if (current == null)
            {
                if (_lastContainer != null) ChestLinkService.ClearPending();
                _lastContainer = null;
                return;
            }

            if (_lastContainer != current)
            {
                _lastContainer = current;
                ChestChainPlugin.LogDebug("Open container link: " + ChestLinkStore.DescribeLink(current));
            }
        }
    }
}
