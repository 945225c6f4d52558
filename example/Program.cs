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
static string Text(string text) => Localization.instance.Localize(text).Replace("\n", " | ");

World.Start();
Chainloader.Load(typeof(Plugin).Assembly);
World.LoadPrefabs();

foreach (var name in new[] { "piece_itemdrawer", "piece_itemdrawer_double" })
{
    var prefab = PrefabManager.Instance.GetPrefab(name);
    var piece = prefab.GetComponent<Piece>();
    var container = prefab.GetComponent<Container>();
    Say($"{Text(piece.m_name)}: {Text(piece.m_description)}");
    Say($"  {(PieceManager.Instance.GetPieceTable("Hammer").Contains(prefab) ? "Hammer" : "no table")}, {piece.m_category}, at {piece.m_craftingStation}, for " +
        string.Join(" and ", piece.m_resources.Select(r => $"{r.m_amount} {Text(r.m_resItem.m_itemData.m_shared.m_name)}{(r.m_recover ? " (recovered)" : "")}")));
    Say($"  container \"{Text(container.m_name)}\" {container.m_width} x {container.m_height}, icon: {(piece.m_icon != null ? "yes" : "no")}");
    var placed = World.Place(name, new Vector3(name.Length * 10f, 0f, 0f));
    var display = placed.transform.Find("ItemDrawerDisplay");
    Say($"  placed; its display shows {display.childCount} compartment(s): " + string.Join(", ", Enumerable.Range(0, display.childCount).Select(i =>
        display.GetChild(i).gameObject.name + " [" + string.Join(" ", Enumerable.Range(0, display.GetChild(i).childCount).Select(c => display.GetChild(i).GetChild(c).gameObject.name)) + "]")));
}
