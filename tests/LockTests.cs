/*
 * Checks the quick-stack lock. Key K or an alt-click on a bag slot toggles the lock on the item
 * there and marks the item with a badge. The badge stays with the item when it changes slots.
 */
using Xunit;

public class LockTests
{
    [Fact]
    public void LockKey_TogglesTheLockOnTheHoveredItem()
    {
        using var world = new World();
        Assert.Equal("[Center] Заблокировано\nbag 2,1: Wood 30 locked badge\nbag 3,1: Stone 5\n",
            world.Run("item Wood 30 2 1", "item Stone 5 3 1", "hover 2 1", "key K", "show"));
        Assert.Equal("[Center] Разблокировано\nbag 2,1: Wood 30\nbag 3,1: Stone 5\n", world.Run("key K", "show"));
        // The slot at 0,0 is empty, so key K there prints nothing.
        Assert.Equal("", world.Run("hover 0 0", "key K"));
    }

    [Fact]
    public void AltClick_TogglesTheLockWithoutPickingTheItemUp()
    {
        using var world = new World();
        Assert.Equal("[Center] Item locked for Quick Stack\nbag 3,1: Stone 5 locked badge\n",
            world.Run("item Stone 5 3 1", "click 3 1 alt", "show"));
        // A plain click still picks the item up, and the item stays locked.
        Assert.Equal("bag 3,1: Stone 5 locked badge\nheld: Stone 5\n", world.Run("click 3 1", "show"));
    }

    [Fact]
    public void Badge_FollowsTheLockedItemAcrossSlots()
    {
        using var world = new World();
        world.Run("item Wood 30 2 1", "hover 2 1", "key K");
        // The test moves the item by setting its grid position directly. The badge then shows at
        // 5,2 and not on the Stone later put in 2,1.
        world.Host.Player.GetInventory().GetItemAt(2, 1).m_gridPos = new Vector2i(5, 2);
        Assert.Equal("bag 2,1: Stone 5\nbag 5,2: Wood 30 locked badge\n", world.Run("item Stone 5 2 1", "show"));
    }
}
