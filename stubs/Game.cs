// Plain stand-in for the game's own classes that src/ and the example host call, written from those
// callers: network data (ZDO), chests and wards, the bag, the inventory screen, text input, key bindings and
// the Controls screen. No server, save file or real game behind it. Methods that src/ patches are public
// and NoInlining, or the JIT inlines them and the patch never runs.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public readonly record struct ZDOID(long UserID, uint ID)
{
    public static readonly ZDOID None = default;
    public bool IsNone() => this == None;
    public override string ToString() => UserID + ":" + ID;
}

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    public ZDOID m_uid;
    public long m_owner;

    public void Set(string name, ZDOID id) => m_values[name] = id;
    public void Set(string name, string value) => m_values[name] = value;
    public ZDOID GetZDOID(string name) => m_values.TryGetValue(name, out object v) ? (ZDOID)v : ZDOID.None;
    public string GetString(string name, string defaultValue) => m_values.TryGetValue(name, out object v) ? (string)v : defaultValue;
}

/// <summary>Hands out ZDOs and keeps them after their object leaves the scene.</summary>
public class ZDOMan
{
    public static ZDOMan instance;
    private readonly Dictionary<ZDOID, ZDO> m_objects = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid;
    public readonly long m_sessionID;

    public ZDOMan(long sessionID) { m_sessionID = sessionID; }

    public ZDO CreateNewZDO()
    {
        var zdo = new ZDO { m_uid = new ZDOID(m_sessionID, ++m_nextUid) };
        m_objects[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objects.GetValueOrDefault(id);
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake() => m_zdo = ZDOMan.instance.CreateNewZDO();

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.m_owner == ZDOMan.instance.m_sessionID;
    public void ClaimOwnership() => m_zdo.m_owner = ZDOMan.instance.m_sessionID;
}

public class ZNetScene
{
    public static ZNetScene instance;

    /// <summary>The live object that carries this ZDO, or null.</summary>
    public GameObject FindInstance(ZDOID id)
    {
        return Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None).FirstOrDefault(v => v.GetZDO().m_uid == id)?.gameObject;
    }
}

public class PlayerProfile
{
    private readonly long m_playerID;
    public PlayerProfile(long playerID) { m_playerID = playerID; }
    public long GetPlayerID() => m_playerID;
}

public class Game
{
    public static Game instance;
    private readonly PlayerProfile m_playerProfile;
    public Game(PlayerProfile profile) { m_playerProfile = profile; }
    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new Inventory(8, 4);
    /// <summary>What the crosshair is on; set by the host.</summary>
    public GameObject m_hovering;

    public Inventory GetInventory() => m_inventory;
    public bool IsTeleporting() => false;
    public bool IsItemEquiped(ItemDrop.ItemData item) => item.m_equipped;
    public GameObject GetHoverObject() => m_hovering;
    public void Message(MessageHud.MessageType type, string msg) => System.Console.Out.WriteLine("[" + type + "] " + msg);
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared;
        public int m_stack;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public bool IsSameType(ItemData other) => other != null && m_shared.m_name == other.m_shared.m_name;
    }

    public class SharedData
    {
        public string m_name;
        public int m_maxStackSize;
    }
}

/// <summary>A grid of stacks, width by height; in the bag, row 0 is the hotbar.</summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    public Inventory(int width, int height) { m_width = width; m_height = height; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public void AddItem(ItemDrop.ItemData item, int x, int y)
    {
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
    }

    /// <summary>Tops off stacks of the same type, then puts what is left in the first empty slot.</summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData stack in m_inventory.Where(i => i.IsSameType(item)).ToList())
            Transfer(fromInventory, item, stack, item.m_stack);
        if (item.m_stack <= 0) return;
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null)
                {
                    fromInventory.RemoveItem(item);
                    AddItem(item, x, y);
                    return;
                }
    }

    /// <summary>Moves up to amount into slot (x, y) if it is empty or holds the same type with room.</summary>
    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        ItemDrop.ItemData stack = GetItemAt(x, y);
        if (stack == null) AddItem(stack = new ItemDrop.ItemData { m_shared = item.m_shared }, x, y);
        else if (!stack.IsSameType(item) || stack.m_stack >= stack.m_shared.m_maxStackSize) return false;
        Transfer(fromInventory, item, stack, amount);
        return true;
    }

    private static void Transfer(Inventory fromInventory, ItemDrop.ItemData item, ItemDrop.ItemData stack, int amount)
    {
        int count = System.Math.Min(System.Math.Min(amount, item.m_stack), stack.m_shared.m_maxStackSize - stack.m_stack);
        if (count <= 0) return;
        stack.m_stack += count;
        item.m_stack -= count;
        if (item.m_stack == 0) fromInventory.RemoveItem(item);
    }

    /// <summary>Nothing to notify here: the screen reads the inventory every frame.</summary>
    public void Changed(bool updateGui = true, bool save = true)
    {
    }
}

public class Wagon : MonoBehaviour
{
    public bool m_inUse;
    public bool InUse() => m_inUse;
}

public class Container : MonoBehaviour
{
    public string m_name = "$piece_chest";
    public ZNetView m_nview;
    public Wagon m_wagon;
    /// <summary>Another player's id when the chest is private to that player; 0 for a public chest.</summary>
    public long m_privateTo;
    /// <summary>Set when another player has the chest open.</summary>
    public bool m_inUseByOther;
    private Inventory m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(4, 1);
    }

    public Inventory GetInventory() => m_inventory;
    public bool CheckAccess(long playerID) => m_privateTo == 0 || m_privateTo == playerID;
    public bool IsInUse() => m_inUseByOther || (InventoryGui.instance != null && InventoryGui.instance.m_currentContainer == this);

    /// <summary>Writes the items into the chest's ZDO.</summary>
    public void Save()
    {
        m_nview.GetZDO().Set("items", string.Join(", ", m_inventory.GetAllItems().Select(i => i.m_shared.m_name + " " + i.m_stack)));
    }

    /// <summary>Called when the chest is broken; nothing breaks chests in this world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroyed()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName() => Localization.instance.Localize(m_name);
}

/// <summary>A ward of another player: no one else may change what lies inside its radius.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        return Object.FindObjectsByType<PrivateArea>(FindObjectsSortMode.None)
            .All(area => Vector3.Distance(area.transform.position, point) > area.m_radius + radius);
    }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>Replaces the $tokens it knows.</summary>
    public string Localize(string text)
    {
        foreach (KeyValuePair<string, string> word in m_words) text = text.Replace("$" + word.Key, word.Value);
        return text;
    }
}

public class Sign : MonoBehaviour
{
    public TMP_Text m_textWidget;
}

public class UIInputHandler : MonoBehaviour
{
}

public class InventoryElement
{
    public GameObject m_go;
    public Image m_icon;
    public bool m_used;
    public Vector2i Position;
}

public class InventoryGrid : MonoBehaviour
{
    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new List<InventoryElement>();
    /// <summary>The slot under the mouse; set by the host.</summary>
    public InventoryElement m_hovered;

    /// <summary>Builds a slot (with its icon) for each cell on first use, then marks the slots in use.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player)
    {
        if (m_elements.Count == 0)
        {
            for (int y = 0; y < m_inventory.GetHeight(); y++)
                for (int x = 0; x < m_inventory.GetWidth(); x++)
                {
                    var slot = new GameObject("slot " + x + "," + y);
                    slot.transform.SetParent(transform, false);
                    slot.AddComponent<UIInputHandler>();
                    var icon = new GameObject("icon");
                    icon.transform.SetParent(slot.transform, false);
                    m_elements.Add(new InventoryElement { m_go = slot, m_icon = icon.AddComponent<Image>(), Position = new Vector2i(x, y) });
                }
        }
        foreach (InventoryElement element in m_elements)
        {
            element.m_used = GetItem(element.Position) != null;
            element.m_icon.enabled = element.m_used;
        }
    }

    public ItemDrop.ItemData GetItem(Vector2i pos) => m_inventory.GetItemAt(pos.x, pos.y);
    public Vector2i GetButtonPos(GameObject go) => m_elements.FirstOrDefault(e => e.m_go == go)?.Position ?? new Vector2i(-1, -1);
    public InventoryElement GetHoveredElement() => m_hovered;

    /// <summary>Picks up the item in the clicked slot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLeftClick(UIInputHandler clickHandler)
    {
        InventoryGui.instance.m_dragItem = GetItem(GetButtonPos(clickHandler.gameObject));
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Container m_currentContainer;
    public InventoryGrid m_playerGrid;
    public TMP_Text m_containerName;
    public ItemDrop.ItemData m_dragItem;

    private void Update()
    {
        UpdateContainer(Player.m_localPlayer);
        m_playerGrid.UpdateGui(Player.m_localPlayer);
    }

    /// <summary>A chest that left the scene is closed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateContainer(Player player)
    {
        if (m_currentContainer == null) m_currentContainer = null;
    }
}

public class Console
{
    public static Console instance;
    public bool m_visible;
    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class Chat
{
    public static Chat instance;
    public bool m_focused;
    public bool HasFocus() => m_focused;
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

/// <summary>The text box: opened by RequestText, answered by the host's typed text.</summary>
public class TextInput
{
    public static TextInput instance;
    private TextReceiver m_receiver;
    private int m_charLimit;

    public static bool IsVisible() => instance != null && instance.m_receiver != null;

    public void RequestText(TextReceiver receiver, string topic, int charLimit)
    {
        m_receiver = receiver;
        m_charLimit = charLimit;
    }

    /// <summary>Closes the box and hands its receiver the text, cut at the limit.</summary>
    public void OnEnter(string text)
    {
        TextReceiver receiver = m_receiver;
        m_receiver = null;
        receiver?.SetText(text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
    }
}

/// <summary>The game's buttons by name, each bound to a key.</summary>
public class ZInput
{
    public static ZInput instance;
    private readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>();

    /// <summary>Throws when the name is taken.</summary>
    public void AddButton(string name, KeyCode key) => m_buttons.Add(name, key);
    public KeyCode GetBoundKey(string name) => m_buttons.GetValueOrDefault(name);
    public static bool GetButtonDown(string name) => instance.m_buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);
}

namespace Valheim.SettingsGui
{
    public class KeySetting
    {
        public string m_keyName;
        public RectTransform m_keyTransform;
        public KeyCode[] m_blockedButtons;
    }

    /// <summary>Settings -> Controls: one row a button, its key shown in the text under m_keyTransform.</summary>
    public class KeyboardMouseSettings : MonoBehaviour
    {
        public List<KeySetting> m_keys = new List<KeySetting>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupKeys() => UpdateBindings();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateBindings()
        {
            foreach (KeySetting key in m_keys)
                key.m_keyTransform.GetComponentsInChildren<TMP_Text>(true)[0].text = ZInput.instance.GetBoundKey(key.m_keyName).ToString();
        }
    }
}
