namespace ValheimChestChain.Util
{
    public static class MessageUtil
    {
        public static void Center(string text)
        {
            // Does nothing when there is no local player.
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, text);
        }

        public static void TopLeft(string text)
        {
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, text);
        }
    }
}
