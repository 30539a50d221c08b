// The loader's and the game's part: makes the game's singletons, loads the plugin as BepInEx would, then
// builds a small world from typed commands (see README), runs frames and prints what the player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim.SettingsGui;
using ValheimChestChain;
using ValheimChestChain.Linking;
using ValheimChestChain.Util;

/// <summary>
/// Plays the game and the loader around the plugin: each Run parses one typed command, changes the
/// world or the screen, then advances frames of FrameSeconds each.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Each simulated frame is 0.1 s long, so "wait 1" runs 10 frames and every other command runs
    /// one.
    /// </summary>
    private const float FrameSeconds = 0.1f;
    private readonly TextWriter _out;
    /// <summary>
    /// A field initializer runs before the constructor body, so this keeps the writer that was
    /// current before SetOut replaced it; Dispose puts it back.
    /// </summary>
    private readonly TextWriter _previousOut = System.Console.Out;
    private readonly Dictionary<string, Container> _chests = new Dictionary<string, Container>();
    /// <summary>
    /// The reverse of _chests, keyed by each chest's ZDO id, so Show can print a link target as the
    /// ID it was typed with.
    /// </summary>
    private readonly Dictionary<ZDOID, string> _chestIds = new Dictionary<ZDOID, string>();
    private KeyboardMouseSettings _controls;

    public Host(TextWriter output)
    {
        _out = output;
        // Sends System.Console to the same writer as _out, so messages the stubs write to the
        // console come out among the host's own lines.
        System.Console.SetOut(output);
        ZInput.instance = new ZInput();
        // Use and Jump are taken here; ZInput.AddButton throws on a name that is already bound.
        ZInput.instance.AddButton("Use", KeyCode.E);
        ZInput.instance.AddButton("Jump", KeyCode.Space);
        // Must exist before any ZNetView wakes, because ZNetView.Awake asks ZDOMan.instance for a
        // new ZDO.
        ZDOMan.instance = new ZDOMan(1);
        ZNetScene.instance = new ZNetScene();
        Game.instance = new Game(new PlayerProfile(1));
        TextInput.instance = new TextInput();
        // The global:: prefix is needed because "using System" makes a bare Console ambiguous with
        // System.Console.
        global::Console.instance = new global::Console();
        Chat.instance = new Chat();
        Localization.instance = new Localization();
        InventoryGui.instance = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        InventoryGui.instance.m_playerGrid = new GameObject("PlayerGrid").AddComponent<InventoryGrid>();
        InventoryGui.instance.m_containerName = new GameObject("ContainerName").AddComponent<TMP_Text>();
        InventoryGui.instance.m_containerName.font = new TMP_FontAsset { name = "Norse" };
    }

    public Player Player => Player.m_localPlayer;
    private InventoryGrid Grid => InventoryGui.instance.m_playerGrid;

    /// <summary>Loads the plugin, makes the local player at (0, 0) and runs the first frame.</summary>
    public void Start()
    {
        // Adding the component loads the plugin; the local player is only made after it.
        new GameObject("BepInEx_Manager").AddComponent<ChestChainPlugin>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        // The grid must have its inventory before the first frame, because the first UpdateGui
        // builds one slot per cell from it; until then Slot finds nothing.
        Grid.m_inventory = Player.GetInventory();
        MonoBehaviour.RunFrame(FrameSeconds);
    }

    public Container Chest(string id) => _chests[id];

    /// <summary>Runs one command, then at least one frame.</summary>
    public void Run(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line or a line starting with # returns before the frame loop, so it runs no
        // frame.
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        float seconds = FrameSeconds;
        switch (a[0])
        {
            case "chest": AddChest(a); break;
            case "item":
                // item NAME COUNT X Y [equipped]: "item Wood 10 2 0" puts a stack of 10 Wood in
                // bag slot 2,0; the word equipped may stand in any later argument.
                Player.GetInventory().AddItem(NewItem(a[1], int.Parse(a[2]), a.Contains("equipped")), int.Parse(a[3]), int.Parse(a[4]));
                break;
            case "move": Player.transform.localPosition = new Vector3(Number(a[1]), 0, Number(a[2])); break;
            case "open": InventoryGui.instance.m_currentContainer = _chests[a[1]]; break;
            case "close": InventoryGui.instance.m_currentContainer = null; break;
            // Aims at the chest's body, the child that carries the collider; "none" clears the
            // aim.
            case "look": Player.m_hovering = a[1] == "none" ? null : _chests[a[1]].transform.Find("body").gameObject; break;
            case "hover": Grid.m_hovered = Slot(int.Parse(a[1]), int.Parse(a[2])); break;
            case "key":
                // The key is held for exactly one frame, so a GetKeyDown check sees it once; the
                // return skips the frame loop below.
                var key = Enum.Parse<KeyCode>(a[1]);
                Input.SetKey(key, true);
                MonoBehaviour.RunFrame(FrameSeconds);
                Input.SetKey(key, false);
                return;
            case "click":
                // LeftAlt is held only while the click is handled and is always released after it.
                bool alt = a.Length > 3 && a[3] == "alt";
                Input.SetKey(KeyCode.LeftAlt, alt);
                Grid.OnLeftClick(Slot(int.Parse(a[1]), int.Parse(a[2])).m_go.GetComponent<UIInputHandler>());
                Input.SetKey(KeyCode.LeftAlt, false);
                break;
            // The text is cut from the raw line, not from a, so spacing inside it is kept: "type
            // My  Box" hands over "My  Box", and a bare "type" hands over an empty string.
            case "type": TextInput.instance.OnEnter(line.Trim().Length > 4 ? line.TrimStart().Substring(5) : ""); break;
            // The loop below then runs one frame for each 0.1 s of the wait; "wait 0" runs none.
            case "wait": seconds = Number(a[1]); break;
            // The entry stays in _chests; Show skips it once it compares as null, and the chest's
            // ZDO id still maps to its ID for links that point at it.
            case "unload": UnityEngine.Object.Destroy(_chests[a[1]].gameObject); break;
            case "controls": OpenControls(); break;
            case "show":
                // One frame first, so what is printed reflects the last command; the return adds
                // no further frame.
                MonoBehaviour.RunFrame(FrameSeconds);
                Show();
                return;
            default: _out.WriteLine("unknown command: " + line); break;
        }
        // The 0.001 margin absorbs float drift: for "wait 1", t reaches about 1.0 after ten steps
        // and stops, where a sum just under 1.0 would otherwise allow an eleventh frame.
        for (float t = 0; t < seconds - 0.001f; t += FrameSeconds) MonoBehaviour.RunFrame(FrameSeconds);
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" parses the same under any machine locale.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Every item made here has a maximum stack size of 50.
    /// </summary>
    private static ItemDrop.ItemData NewItem(string name, int count, bool equipped = false)
    {
        return new ItemDrop.ItemData
        {
            m_shared = new ItemDrop.SharedData { m_name = name, m_maxStackSize = 50 },
            m_stack = count,
            m_equipped = equipped
        };
    }

    /// <summary>
    /// First throws when no slot has that position, for example before the first frame or outside
    /// the 8 by 4 bag.
    /// </summary>
    private InventoryElement Slot(int x, int y) => Grid.m_elements.First(e => e.Position.x == x && e.Position.y == y);

    /// <summary>chest ID PREFAB X Z [private] [ITEM COUNT]...: a body (with the collider) and a lid, 4x1 slots.</summary>
    private void AddChest(string[] a)
    {
        var chest = new GameObject(a[2]);
        chest.transform.localPosition = new Vector3(Number(a[3]), 0, Number(a[4]));
        // The body spans y 0 to 0.7 (centre 0.35, height 0.7), and the lid sits on top of it from
        // 0.7 to 0.9.
        GameObject body = AddPart(chest, "body", new Bounds(new Vector3(0, 0.35f, 0), new Vector3(1.4f, 0.7f, 0.8f)));
        body.layer = LayerMask.NameToLayer("piece");
        body.AddComponent<Collider>();
        AddPart(chest, "lid", new Bounds(new Vector3(0, 0.8f, 0), new Vector3(1.4f, 0.2f, 0.8f)));
        // ZNetView goes on before Container because Container.Awake fetches it with GetComponent.
        chest.AddComponent<ZNetView>();
        Container container = chest.AddComponent<Container>();
        // The typed ID becomes the chest's name, so the hover name shows the ID unless something
        // changes it.
        container.m_name = a[1];
        int i = 5;
        // Private chests belong to player 2; the local profile is player 1, so CheckAccess refuses
        // the local player.
        if (a.Length > i && a[i] == "private") { container.m_privateTo = 2; i++; }
        // Name and count pairs fill row 0 from slot 0: "chest a piece_chest 3 0 Wood 10 Stone 5"
        // gives Wood 10 in slot 0 and Stone 5 in slot 1.
        for (int slot = 0; i + 1 < a.Length; i += 2, slot++)
            container.GetInventory().AddItem(NewItem(a[i], int.Parse(a[i + 1])), slot, 0);
        _chests[a[1]] = container;
        // Read after AddComponent, once the ZNetView has its ZDO.
        _chestIds[container.m_nview.GetZDO().m_uid] = a[1];
    }

    private static GameObject AddPart(GameObject chest, string name, Bounds box)
    {
        var part = new GameObject(name);
        part.transform.SetParent(chest.transform, false);
        part.AddComponent<MeshRenderer>().localBounds = box;
        return part;
    }

    /// <summary>Settings -> Controls, built once as the game's screen: a list with one row (label, key) a button.</summary>
    private void OpenControls()
    {
        // The screen is built on the first call only; later calls just refresh the key texts
        // through SetupKeys.
        if (_controls == null)
        {
            _controls = new GameObject("Controls").AddComponent<KeyboardMouseSettings>();
            var list = new GameObject("list");
            list.transform.SetParent(_controls.transform, false);
            foreach (string button in new[] { "Use", "Jump" })
            {
                var row = new GameObject(button);
                row.transform.SetParent(list.transform, false);
                var label = new GameObject("label");
                label.transform.SetParent(row.transform, false);
                label.AddComponent<TMP_Text>().text = button;
                var key = new GameObject("key");
                key.transform.SetParent(row.transform, false);
                key.AddComponent<TMP_Text>();
                _controls.m_keys.Add(new KeySetting { m_keyName = button, m_keyTransform = (RectTransform)key.transform });
            }
        }
        _controls.SetupKeys();
        // Prints one line for each row, its label text then its key text, for example "Use E".
        foreach (Transform row in _controls.transform.Find("list"))
            _out.WriteLine(string.Join(" ", row.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text)));
    }

    /// <summary>Each bag stack, what is held, and each chest in the scene.</summary>
    private void Show()
    {
        // Sorted by row, then column, so the listing does not depend on the order items were
        // added.
        foreach (ItemDrop.ItemData item in Player.GetInventory().GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x))
        {
            // "badge" is printed only when the slot's icon has a ChestChainLock child whose Image
            // is enabled.
            Transform badge = Slot(item.m_gridPos.x, item.m_gridPos.y).m_icon.transform.Find("ChestChainLock");
            _out.WriteLine($"bag {item.m_gridPos.x},{item.m_gridPos.y}: {item.m_shared.m_name} {item.m_stack}"
                + (item.m_equipped ? " equipped" : "")
                + (InventoryUtil.IsCustomLocked(item) ? " locked" : "")
                + (badge != null && badge.GetComponent<Image>().enabled ? " badge" : ""));
        }
        ItemDrop.ItemData held = InventoryGui.instance.m_dragItem;
        if (held != null) _out.WriteLine($"held: {held.m_shared.m_name} {held.m_stack}");
        // Skips chests destroyed by unload.
        foreach (KeyValuePair<string, Container> chest in _chests.Where(c => c.Value != null))
        {
            Container c = chest.Value;
            string items = string.Join(", ", c.GetInventory().GetAllItems().Select(i => i.m_shared.m_name + " " + i.m_stack));
            ZDOID next = ChestLinkStore.GetNextId(c);
            string name = ChestNameStore.Get(c);
            TextMeshPro label = c.GetComponentsInChildren<TextMeshPro>(true).FirstOrDefault();
            string labelText = label == null ? "none"
                : $"{label.text} on {(label.transform.parent.name == "lid" ? "lid" : "front")}, "
                  + (label.GetComponent<Renderer>().enabled ? "shown" : "hidden");
            // The next link is printed as "-" when none is set and "?" when it points at a ZDO
            // that no chest here carries.
            _out.WriteLine($"chest {chest.Key}: {(items.Length > 0 ? items : "empty")} | next "
                + (next.IsNone() ? "-" : _chestIds.GetValueOrDefault(next, "?"))
                + $" | name {(name.Length > 0 ? name : "-")} | hover {c.GetHoverName()} | label {labelText}");
        }
    }

    /// <summary>Destroys the world; the plugin's OnDestroy unpatches.</summary>
    public void Dispose()
    {
        // Destroys only the root objects; each child goes with its root.
        foreach (Transform root in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null))
            UnityEngine.Object.Destroy(root.gameObject);
        Player.m_localPlayer = null;
        // Clearing every singleton lets a later Host start from nothing.
        InventoryGui.instance = null;
        ZInput.instance = null;
        ZDOMan.instance = null;
        ZNetScene.instance = null;
        Game.instance = null;
        TextInput.instance = null;
        global::Console.instance = null;
        Chat.instance = null;
        Localization.instance = null;
        System.Console.SetOut(_previousOut);
    }
}
