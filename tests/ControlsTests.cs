/*
 * Checks the key list and how the mod's keys are read. The controls command prints two rows and
 * then six mod rows, with the quick-stack key taken from the config file (H when there is none).
 * The keys do nothing while the console, the chat or a text box has focus. When key registration
 * fails, the keys still work through the config shortcuts.
 */
using UnityEngine;
using Xunit;

public class ControlsTests
{
    /// <summary>
    /// {0} is the quick-stack key, so each test fills in whichever key it expects to be set.
    /// </summary>
    private const string Rows = "Use E\nJump Space\nБыстрая раскладка {0}\nСвязать сундук L\nОтвязать сундук U\n"
        + "Показать связь I\nЗамок предмета K\nИмя сундука N\n";

    [Fact]
    public void Controls_ListsTheSixKeysOnceBesideTheGamesOwn()
    {
        using var world = new World();
        Assert.Equal(string.Format(Rows, "H"), world.Run("controls"));
        // The second run gives the same text, which shows that the rows are not added again on
        // each call.
        Assert.Equal(string.Format(Rows, "H"), world.Run("controls"));
    }

    [Fact]
    public void Keys_ComeFromTheConfigFile()
    {
        using var world = new World("[1 - General]\nQuickStackKey = J");
        Assert.Equal("", world.Run("key H"));
        Assert.Equal("[Center] Quick Stack: nothing to store\n", world.Run("key J"));
        Assert.Equal(string.Format(Rows, "J"), world.Run("controls"));
    }

    [Fact]
    public void Keys_DoNothingWhileTheConsoleChatOrATextBoxHasFocus()
    {
        using var world = new World();
        global::Console.instance.m_visible = true;
        Assert.Equal("", world.Run("key H"));
        global::Console.instance.m_visible = false;
        Chat.instance.m_focused = true;
        Assert.Equal("", world.Run("key H"));
        Chat.instance.m_focused = false;
        // Key N opens the name box, so H is taken as typing and quick stack does not run; the bare
        // "type" closes the box, after which H works again.
        Assert.Equal("", world.Run("chest A piece_chest 3 0", "open A", "key N", "key H"));
        Assert.Equal("[Center] Quick Stack: nothing to store\n", world.Run("type", "key H"));
    }

    [Fact]
    public void Keys_FallBackToTheConfigShortcutsWhenRegistrationFails()
    {
        // Adding a button under the same name before the plugin loads makes registration fail.
        using var world = new World(beforeLoad: () => ZInput.instance.AddButton("ChestChain_QuickStack", KeyCode.F));
        Assert.Contains("[Error] Failed to register keybinds: ", world.Output);
        Assert.Equal("[Center] Quick Stack: nothing to store\n", world.Run("key H"));
    }
}
