/*
 * Checks chest names. Key N on a chest that is looked at or open opens a text box, and the typed
 * text is cleaned and stored as the chest's name. The name then shows on hover and on a label that
 * sits on the lid or the front and hides when the player is far away. Naming is refused for
 * private chests and for chests inside another player's ward. Typing nothing removes the name.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class NameTests
{
    [Fact]
    public void NameKey_StoresTheNameShownOnTheChestAndOnHover()
    {
        using var world = new World();
        Assert.Equal("chest A: empty | next - | name Store | hover Store | label Store on lid, shown\n",
            world.Run("chest A piece_chest_wood 3 0", "open A", "key N", "type Store", "show"));
    }

    [Fact]
    public void NameKey_SanitisesTheTypedText()
    {
        using var world = new World();
        // The typed text becomes "Store": the spaces at each end are trimmed and the angle
        // brackets are removed.
        world.Run("chest A piece_chest 3 0", "open A", "key N", "type   <Sto>re  ");
        Assert.Equal("Store", world.Host.Chest("A").GetHoverName());
        world.Run("key N", "type abcdefghijklmnopqrstuvwxyz");
        // Twenty-six letters are cut to the first twenty.
        Assert.Equal("abcdefghijklmnopqrst", world.Host.Chest("A").GetHoverName());
    }

    [Fact]
    public void NameKey_NeedsAChestWithAccessOutsideAnotherPlayersWard()
    {
        using var world = new World();
        // Nothing is open or looked at yet, so the key is refused.
        Assert.Contains("[Center] Смотри на сундук или открой его", world.Run("chest P piece_chest 3 0 private", "key N"));
        Assert.Contains("[Center] Не удалось сохранить имя", world.Run("look P", "key N", "type Mine"));
        // The ward placed at 0,0,8 is near chest W, which sits at 0 6, so naming W fails.
        new GameObject("ward").AddComponent<PrivateArea>().transform.localPosition = new Vector3(0, 0, 8);
        Assert.Contains("[Center] Не удалось сохранить имя", world.Run("chest W piece_chest 0 6", "look W", "key N", "type Mine"));
        // Both chests keep their own names, so neither failed attempt changed anything.
        Assert.Equal("P W", world.Host.Chest("P").GetHoverName() + " " + world.Host.Chest("W").GetHoverName());
    }

    [Fact]
    public void Labels_SitOnTheLidOrFrontHideWhenFarAndGoWithTheName()
    {
        using var world = new World();
        world.Run("chest A piece_chest_wood 3 0", "chest B piece_chest_blackmetal 5 0",
            "open A", "key N", "type Store", "close", "look B", "key N", "type Ores");
        string shown = world.Run("show");
        Assert.Contains("label Store on lid, shown", shown);
        Assert.Contains("label Ores on front, shown", shown);
        // TextMeshPro is read from its -Z side, so its Z axis must point into the chest: down on the
        // lid, where 2(yz - wx) = -1, and to -Z on the front (at max z), where 1 - 2(x² + y²) = -1.
        Quaternion lid = world.Host.Chest("A").GetComponentsInChildren<TextMeshPro>(true)[0].transform.localRotation;
        Quaternion front = world.Host.Chest("B").GetComponentsInChildren<TextMeshPro>(true)[0].transform.localRotation;
        Assert.True(lid.y * lid.z - lid.w * lid.x < 0 && front.x * front.x + front.y * front.y > 0.5f);
        // Moving 100 away and letting a frame pass hides the label. Moving back shows it again.
        Assert.Contains("label Store on lid, hidden", world.Run("move 100 0", "wait 1", "show"));
        Assert.Contains("label Store on lid, shown", world.Run("move 0 0", "wait 1", "show"));
        // Entering an empty name clears the name, the hover text and the label.
        Assert.Contains("chest A: empty | next - | name - | hover A | label none", world.Run("open A", "key N", "type", "show"));
    }
}
