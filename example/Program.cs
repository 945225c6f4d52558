// The host's part: the stand-in game starts, the loader loads the plugin, the game's prefabs come to
// exist, drawers are placed and a player uses one. Arguments: single|double, then PrefabName:count items.
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using SimpleItemDrawer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static void Say(string line) => System.Console.WriteLine(line);
// Localizes the $key tokens, then joins the lines with " | " so that each multi-line text, such as
// the hover text, prints on one output line.
static string Text(string text) => Localization.instance.Localize(text).Replace("\n", " | ");

// With no arguments, a double drawer receives three items. Wood has a stack size of 50, so Give
// splits Wood:1234 into 24 stacks of 50 and one of 34 in the player's inventory.
if (args.Length == 0) args = new[] { "double", "Stone:30", "Wood:1234", "SwordIron:1" };
// Runs first because it sets up ObjectDB, the Localization words, the local player and
// InventoryGui.
World.Start();
var plugin = Chainloader.Load(typeof(Plugin).Assembly);
// Raises PrefabManager.OnVanillaPrefabsAvailable, so a handler added while the plugin loads runs
// here; the drawer prefabs are looked up only after this.
World.LoadPrefabs();

foreach (var name in new[] { "piece_itemdrawer", "piece_itemdrawer_double" })
{
    var prefab = PrefabManager.Instance.GetPrefab(name);
    var piece = prefab.GetComponent<Piece>();
    var container = prefab.GetComponent<Container>();
    Say($"{Text(piece.m_name)}: {Text(piece.m_description)}");
    // GetPieceTable creates an empty table for an unknown name, so a missing table prints "no
    // table" rather than failing.
    Say($"  {(PieceManager.Instance.GetPieceTable("Hammer").Contains(prefab) ? "Hammer" : "no table")}, {piece.m_category}, at {piece.m_craftingStation}, for " +
        string.Join(" and ", piece.m_resources.Select(r => $"{r.m_amount} {Text(r.m_resItem.m_itemData.m_shared.m_name)}{(r.m_recover ? " (recovered)" : "")}")));
    Say($"  container \"{Text(container.m_name)}\" {container.m_width} x {container.m_height}, icon: {(piece.m_icon != null ? "yes" : "no")}");
    // The x position comes from the name's length, so the two copies land apart: 16 gives 160 and
    // 23 gives 230.
    var placed = World.Place(name, new Vector3(name.Length * 10f, 0f, 0f));
    var display = placed.transform.Find("ItemDrawerDisplay");
    Say($"  placed; its display shows {display.childCount} compartment(s): " + string.Join(", ", Enumerable.Range(0, display.childCount).Select(i =>
        display.GetChild(i).gameObject.name + " [" + string.Join(" ", Enumerable.Range(0, display.GetChild(i).childCount).Select(c => display.GetChild(i).GetChild(c).gameObject.name)) + "]")));
}

// The player's actions on a new drawer of the kind asked for.
var drawer = World.Place(args[0] == "single" ? "piece_itemdrawer" : "piece_itemdrawer_double", new Vector3(0f, 0f, 100f));
var chest = drawer.GetComponent<Container>();
var inventory = chest.GetInventory();
var player = Player.m_localPlayer;
var own = player.GetInventory();
var front = drawer.transform.Find("ItemDrawerDisplay");
Say($"\nA player builds a {Text(chest.m_name)} and opens it.");
// Points the container grid at the drawer's inventory, which the DropItem call below needs.
InventoryGui.instance.Show(chest);
foreach (var arg in args.Skip(1))
{
    var parts = arg.Split(':');
    var item = Give(parts[0], int.Parse(parts[1]));
    // Cleared so that the printed message comes from this move alone; null prints "added".
    MessageHud.LastMessage = null;
    // ToList copies the matches first, because each move removes a stack from the list being read.
    // Matching by shared name catches every stack that Give split off.
    foreach (var stack in own.GetAllItems().Where(i => i.m_shared.m_name == item.m_shared.m_name).ToList()) inventory.MoveItemToThis(own, stack);
    Say($"move {arg} into the drawer: {MessageHud.LastMessage ?? "added"}");
}
ShowFront();
// Uses whatever the player still holds, or a new iron sword if everything moved.
var refused = own.GetAllItems().FirstOrDefault() ?? Give("SwordIron", 1);
MessageHud.LastMessage = null;
Say($"drop {Text(refused.m_shared.m_name)} onto the drawer's grid: " +
    (InventoryGui.instance.m_containerGrid.DropItem(own, refused, refused.m_stack, new Vector2i(7, 24)) ? "dropped" : MessageHud.LastMessage));
Say("hover: " + Text(chest.GetHoverText()));
// RemovePiece acts on the hovered object, so this points it at the drawer.
player.m_hovering = drawer;
// The first removal is tried while the drawer still holds items.
Remove();
var frame = drawer.transform.Find("New/Frame").gameObject;
drawer.GetComponent<WearNTear>().Highlight();
Say($"hammer hovers it: frame tint {Tint()}");
// Tint is read before and after 0.3 s of frames to show whether the frame's _Color changes over
// time.
Engine.Frame(0.3f);
Say($"0.3 s later: frame tint {Tint()}");
// If Display/CountTextColor is already bound, this returns that entry and ignores the default. A
// value that differs raises SettingChanged.
plugin.Config.Bind("Display", "CountTextColor", Color.white, "").Value = new Color(0.4f, 0.8f, 1f);
Say($"CountTextColor set to {new Color(0.4f, 0.8f, 1f)}: count face colour {front.Find("Slot0/Count").GetComponent<TMP_Text>().fontSharedMaterial.GetColor("_FaceColor")}");
// ToList again, since each move removes from the drawer's own list.
foreach (var stack in inventory.GetAllItems().ToList()) own.MoveItemToThis(inventory, stack);
Say($"the player takes everything back: the drawer holds {inventory.NrOfItems()} stacks");
ShowFront();
Say("hover: " + Text(chest.GetHoverText()));
InventoryGui.instance.Hide();
// The shared name token of the first item argument, for example "$item_stone" for Stone:30;
// HaveItem matches on this.
var type = ObjectDB.instance.GetItemPrefab(args[1].Split(':')[0]).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
Say($"HaveItem({Text(type)}): {inventory.HaveItem(type, true)}");
MessageHud.LastMessage = null;
Engine.Frame(0.02f, KeyCode.Slash);
Say($"press / while hovering it: {MessageHud.LastMessage}");
Say($"HaveItem({Text(type)}) after the clear: {inventory.HaveItem(type, true)}");
Remove();

// Clone keeps the prefab's m_stack unchanged. Callers use only the shared name, because AddItem
// may cut this object's m_stack down to one stack's size.
ItemDrop.ItemData Give(string prefabName, int count)
{
    var item = ObjectDB.instance.GetItemPrefab(prefabName).GetComponent<ItemDrop>().m_itemData.Clone();
    item.m_stack = count;
    own.AddItem(item);
    return item;
}

void ShowFront()
{
    // Expects the display's children to be Slot0 to SlotN-1, each holding an Icon and a Count.
    for (int i = 0; i < front.childCount; i++)
    {
        var icon = front.Find($"Slot{i}/Icon").GetComponent<Image>();
        var count = front.Find($"Slot{i}/Count").GetComponent<TMP_Text>();
        Say($"  compartment {i + 1}: icon {(icon.enabled ? icon.sprite.name : "none")}, count \"{count.text}\" at size {count.fontSize:0.#}");
    }
}

// Gives "none" when no _Color value is stored for the frame. Highlight stores _EmissionColor,
// which is a different ID.
string Tint() => MaterialMan.instance.GetValue(frame, Shader.PropertyToID("_Color"))?.ToString() ?? "none";

void Remove()
{
    // Cleared so that a refusal message comes from this attempt. With nothing hovered, RemovePiece
    // fails without a message.
    MessageHud.LastMessage = null;
    Say($"the hammer removes it: {(player.RemovePiece() ? "removed" : MessageHud.LastMessage)}");
}
