/*
 * Checks the plugin's load: it logs eight patches and its version. Bag slots and chest contents
 * can then be listed, and a chest name set through the plugin disappears from the hover text once
 * the world is disposed.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Load_AppliesEveryPatchBuildsTheWorldAndUnpatchesOnDestroy()
    {
        using var world = new World();
        Assert.Equal(8, Regex.Matches(world.Output, @"^\[Info\] Harmony patch OK: \w+", RegexOptions.Multiline).Count);
        Assert.Contains("[Info] ValheimChestChain 0.1.8 loaded", world.Output);

        string shown = world.Run("chest A piece_chest_wood 3 0 Wood 10", "chest B piece_chest 5 0 Stone 2 Wood 1",
            "item Wood 30 2 1", "item Stone 4 3 1", "show");
        Assert.Equal(new[]
        {
            "bag 2,1: Wood 30", "bag 3,1: Stone 4",
            "chest A: Wood 10 | next - | name - | hover A | label none",
            "chest B: Stone 2, Wood 1 | next - | name - | hover B | label none",
        }, shown.Trim().Split('\n'));

        // Key N on the open chest opens the name box, and "type" enters Store.
        world.Run("open A", "key N", "type Store");
        Container chest = world.Host.Chest("A");
        Assert.Equal("Store", chest.GetHoverName());
        // After disposal the hover name falls back to the chest's own name, A. The static
        // Localization is set for this call and then cleared so that later tests start without it.
        world.Dispose();
        Localization.instance = new Localization();
        Assert.Equal("A", chest.GetHoverName());
        Localization.instance = null;
    }
}
