using System.Text.RegularExpressions;
using Xunit;

public class LinkTests
{
    private const string Chests = "chest A piece_chest_wood 3 0\nchest B piece_chest_wood 5 0\nchest C piece_chest 7 0\nchest P piece_chest 9 0 private";

    private static World WithChests(string config = null)
    {
        var world = new World(config);
        world.Run(Chests.Split('\n'));
        return world;
    }

    [Fact]
    public void Link_ChainsChestsOneWayAndShowsTheChain()
    {
        using var world = WithChests("[4 - Debug]\nEnableDebugLogging = true");
        string linked = world.Run("open A", "wait 1", "key L", "open B", "key L");
        // With debug logging on, A's link is logged once, even though a frame passes while A is
        // open.
        Assert.Single(Regex.Matches(linked, @"\[Info\] \[ChestChain\] Open container link: A > нет"));
        // Removing the Info lines leaves only the on-screen messages.
        Assert.Equal("[Center] Источник: A\n[Center] Связано: A > B\n", Regex.Replace(linked, @"\[Info\].*\n", ""));
        world.Run("key L", "open C", "key L");
        Assert.Contains("[Center] Связь: A > B > C", world.Run("open A", "key I"));
        Assert.Contains("[Center] Связь: C > нет", world.Run("open C", "key I"));
    }

    [Fact]
    public void Link_RefusesWithoutTwoUsableChestsAndDropsThePendingSourceOnClose()
    {
        using var world = WithChests();
        Assert.Contains("[Center] Open a chest to link it", world.Run("key L"));
        // Pressing L twice on the same chest would link it to itself, so the second press is
        // refused.
        Assert.Contains("[Center] Choose a different chest for the link", world.Run("open A", "key L", "key L"));
        Assert.Contains("[Center] Cannot link these chests", world.Run("open P", "key L"));
        // Closing the chest forgets A as the source, so the next L makes B the source.
        Assert.Contains("[Center] Источник: B", world.Run("open A", "key L", "close", "open B", "key L"));
        // B is the source from the line above, so L on C links B to C; U on B then removes that
        // link.
        Assert.Contains("[Center] Unlinked B", world.Run("open C", "key L", "open B", "key U"));
        Assert.Contains("[Center] This chest has no outgoing link", world.Run("key U"));
    }

    [Fact]
    public void ShowLink_NamesUnloadedChestsAndStopsAtACycle()
    {
        using var world = WithChests();
        // Pressing L on B again makes it the source of a second link, this time to C. C is then
        // named Store and unloaded, and the chain still shows it by that name.
        world.Run("open A", "key L", "open B", "key L", "key L", "open C", "key L", "key N", "type Store", "unload C");
        Assert.Contains("[Center] Связь: A > B > Store", world.Run("open A", "key I"));
        // Linking B to A replaces B's link to C, so the chain is now A > B > A; it is printed only
        // until A repeats.
        world.Run("open B", "key L", "open A", "key L");
        Assert.Contains("[Center] Связь: A > B\n", world.Run("key I"));
        // A is still open, so L makes it the source and A's link moves from B to D. D has no name
        // and is unloaded, so the chain shows it as "?".
        world.Run("chest D piece_chest 11 0", "key L", "open D", "key L", "unload D");
        Assert.Contains("[Center] Связь: A > ?", world.Run("open A", "key I"));
    }
}
