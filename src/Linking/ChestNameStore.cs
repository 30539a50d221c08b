using UnityEngine;
using ValheimChestChain.QuickStack;

namespace ValheimChestChain.Linking
{
    // Optional per-chest custom name (like a sign label), replacing the
    // generic "Chest" prefab name that otherwise shows on every chest.
    public static class ChestNameStore
    {
        public const string NameKey = "ChestChain.Name";
        public const int MaxLength = 20;

        public static string Get(Container container)
        {
            var zdo = container?.m_nview?.GetZDO();
            return zdo != null ? zdo.GetString(NameKey, "") : "";
        }

        // ID-based read (no Container component / bound ZDO required). Used
        // when a chest in a link chain can't be resolved: ResolveContainer
        // then returns null, but the ZDO may still be known and carry the
        // saved name for the link-chain path.
        public static string Get(ZDOID id)
        {
            if (id.IsNone() || ZDOMan.instance == null) return "";
            var zdo = ZDOMan.instance.GetZDO(id);
            return zdo != null ? zdo.GetString(NameKey, "") : "";
        }

        public static string Sanitize(string text)
        {
            // Null, empty or whitespace input becomes "", so calling TrySet with it stores an
            // empty name, and GetChestLabel then falls back to the prefab name.
            if (string.IsNullOrWhiteSpace(text)) return "";
            text = text.Trim()
                .Replace("\r", "")
                .Replace("\n", " ")
                .Replace("\t", " ")
                .Replace("<", "")
                .Replace(">", "");
            if (text.Length > MaxLength) text = text.Substring(0, MaxLength);
            // The text is trimmed again because cutting it to 20 characters can leave a trailing
            // space.
            return text.Trim();
        }

        public static bool TrySet(Container container, string text)
        {
            text = Sanitize(text);
            if (container?.m_nview == null || !container.m_nview.IsValid()) return false;
            // An unchanged name counts as success even for a player who could not write it.
            if (Get(container) == text) return true;
            // Renaming requires a local player with access to the chest and the area.
            if (Player.m_localPlayer == null || Game.instance == null) return false;
            if (!container.CheckAccess(Game.instance.GetPlayerProfile().GetPlayerID())) return false;
            // The chest must also lie outside any ward, or inside one the player can use; chest
            // access alone is not enough.
            if (!PrivateArea.CheckAccess(container.transform.position, 0f, false, false)) return false;
            if (!ContainerFinder.TryClaimForWrite(container)) return false;
            var zdo = container.m_nview.GetZDO();
            if (zdo == null) return false;
            zdo.Set(NameKey, text);
            return true;
        }
    }
}
