/*
 * Opens the game's text input to rename a chest. The target is the container open in the inventory
 * screen, or else the container under the player's hover; if there is neither, a center message is
 * shown. The Receiver fills the input with the current name from ChestNameStore. On submit it
 * stores the new text and asks ChestSurfaceLabels to redraw that chest's label right away; if
 * storing fails it shows a message instead.
 */
using UnityEngine;
using ValheimChestChain.Linking;
using ValheimChestChain.Util;

namespace ValheimChestChain.UI
{
    public static class ChestRename
    {
        public static void TryOpen()
        {
            Container container = CurrentContainer();
            if (container == null)
            {
                MessageUtil.Center("Смотри на сундук или открой его");
                return;
            }

            if (TextInput.instance == null) return;

            TextInput.instance.RequestText(
                new Receiver(container),
                "Имя сундука",
                ChestNameStore.MaxLength);
        }

        private static Container CurrentContainer()
        {
            Container container = InventoryGui.instance != null ? InventoryGui.instance.m_currentContainer : null;
            if (container != null) return container;

            GameObject hover = Player.m_localPlayer != null
                ? Player.m_localPlayer.GetHoverObject()
                : null;
            return hover != null ? hover.GetComponentInParent<Container>() : null;
        }

        private sealed class Receiver : TextReceiver
        {
            private readonly Container _container;

            public Receiver(Container container)
            {
                _container = container;
            }

            public string GetText()
            {
                return ChestNameStore.Get(_container);
            }

            public void SetText(string text)
            {
                if (!ChestNameStore.TrySet(_container, text))
                {
                    MessageUtil.Center("Не удалось сохранить имя");
                    return;
                }

                ChestSurfaceLabels.Notify(_container);
            }
        }
    }
}
