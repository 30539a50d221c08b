/*
 * Checks quick stack on key H. It moves bag stacks into nearby chests that already hold the same
 * item and reports how many items moved. It leaves equipped items, items in the 0,0 slot and
 * locked items in the bag. It follows a chest's link chain when the config allows it, and it skips
 * private chests and chests in another player's ward.
 */
using UnityEngine;
using Xunit;

public class QuickStackTests
{
    [Fact]
    public void QuickStack_MovesUnpinnedStacksIntoNearbyChestsHoldingThem()
    {
        using var world = new World();
        // Traced: A holds Wood 10, so the Wood 30 at 2,1 goes into it and A ends with 40. B, at
        // 40, gets none. The Wood 7 at 0,0 stays, and so does the Stone, which no chest holds. The
        // second H finds nothing left to move.
        string output = world.Run("chest A piece_chest_wood 3 0 Wood 10", "chest B piece_chest 40 0 Wood 5",
            "item Wood 30 2 1", "item Wood 7 0 0", "item Stone 4 3 1", "key H", "show", "key H");
        Assert.Equal(new[]
        {
            "[Center] Quick Stack: 30 items",
            "bag 0,0: Wood 7", "bag 3,1: Stone 4",
            "chest A: Wood 40 | next - | name - | hover A | label none",
            "chest B: Wood 5 | next - | name - | hover B | label none",
            "[Center] Quick Stack: nothing to store",
        }, output.Trim().Split('\n'));
        // The new stack is also written to the chest's network data, so the move is stored and not
        // only shown.
        Assert.Equal("Wood 40", world.Host.Chest("A").m_nview.GetZDO().GetString("items", ""));
    }

    [Fact]
    public void QuickStack_LeavesEquippedHotbarAndLockedItems()
    {
        using var world = new World();
        // The equipped Sword, the Wood at 0,0 and the locked Stone all stay in the bag, even
        // though A holds each of these items.
        string output = world.Run("chest A piece_chest 3 0 Wood 1 Sword 1 Stone 1",
            "item Sword 1 4 2 equipped", "item Wood 7 0 0", "item Stone 4 3 1", "hover 3 1", "key K", "key H", "show");
        Assert.Contains("[Center] Quick Stack: nothing to store", output);
        Assert.Contains("bag 4,2: Sword 1 equipped\n", output);
        Assert.Contains("chest A: Wood 1, Sword 1, Stone 1 |", output);
    }

    [Theory]
    [InlineData("true", "Quick Stack: 20 items", "chest C: Wood 15 |")]
    [InlineData("false", "Quick Stack: 5 items", "chest C: empty |")]
    public void QuickStack_GoesOnDownTheLinkChainOnlyWhenEmptySlotsAreAllowed(string allowEmpty, string message, string chestC)
    {
        using var world = new World("[3 - Stacking]\nAllowEmptySlotsInMatchingChest = " + allowEmpty);
        // Traced: A's Wood 45 takes 5 of the 20 and reaches 50. With empty slots allowed, the
        // other 15 go on through the link to the empty chest C, giving 20. When empty slots are
        // not allowed, only the 5 move.
        string output = world.Run("chest A piece_chest_wood 3 0 Wood 45 Stone 50 Stone 50 Stone 50", "chest C piece_chest 5 0",
            "open A", "key L", "open C", "key L", "close", "item Wood 20 2 1", "key H", "show");
        Assert.Contains("[Center] " + message, output);
        Assert.Contains("chest A: Wood 50, Stone 50, Stone 50, Stone 50 |", output);
        Assert.Contains(chestC, output);
    }

    [Fact]
    public void QuickStack_SkipsPrivateChestsAndChestsInAnotherPlayersWard()
    {
        using var world = new World();
        world.Run("chest P piece_chest 3 0 private Wood 1", "chest W piece_chest 0 6 Wood 1", "item Wood 30 2 1");
        // The ward at 0,0,8 covers chest W, and chest P is private, so neither chest gets the
        // Wood.
        new GameObject("ward").AddComponent<PrivateArea>().transform.localPosition = new Vector3(0, 0, 8);
        Assert.Contains("[Center] Quick Stack: nothing to store", world.Run("key H"));
    }
}
