/*
 * Checks what Host's one-time start leaves after the loader has loaded the plugin. That covers its
 * settings, its localized names, its Harmony patches, and the two drawer prefabs registered on the
 * hammer, each with its cost, container, colliders, snap points and front slots. It also checks
 * that a placed drawer maps its inventory back to its ItemDrawer and gives each slot's count the
 * shared font.
 */
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using Xunit;

namespace SimpleItemDrawer.Tests;

public class StartTests
{
    [Fact]
    public void Load_BindsTheSettingsAddsTheTextsAndAppliesEveryPatch()
    {
        var config = Host.Plugin.Config;
        // The default passed here is ignored, because the entry already exists; the plugin's own
        // default key is Slash.
        Assert.Equal(KeyCode.Slash, config.Bind("Controls", "ClearItemTypeKey", new KeyboardShortcut(KeyCode.None), "").Value.MainKey);
        Assert.Equal(new Color(1f, 0.729f, 0.251f), config.Bind("Display", "CountTextColor", Color.white, "").Value);
        Assert.Equal("Double Item Drawer", Localization.instance.Localize("$piece_itemdrawer_double"));
        // Harmony counts each patched method once, however many patches it carries.
        Assert.Equal(15, Harmony.GetAllPatchedMethods().Count());
    }

    [Fact]
    public void BothPiecesAreRegisteredWithTheirCostContainerAndCabinet()
    {
        // Each prefab name is paired with the number of front slots its display must have.
        foreach (var (name, slots) in new[] { ("piece_itemdrawer", 1), ("piece_itemdrawer_double", 2) })
        {
            var prefab = PrefabManager.Instance.GetPrefab(name);
            Assert.Contains(prefab, PieceManager.Instance.GetPieceTable(PieceTables.Hammer));
            var piece = prefab.GetComponent<Piece>();
            Assert.Equal(("$" + name, "Furniture", "Workbench"), (piece.m_name, piece.m_category, piece.m_craftingStation));
            // Each cost is formatted as "prefab name, amount, recover flag" so that the whole list
            // is compared in order.
            Assert.Equal(new[] { "Stone 25 True", "GreydwarfEye 5 True" }, piece.m_resources.Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount} {r.m_recover}"));
            var container = prefab.GetComponent<Container>();
            Assert.Equal(("$" + name, 8, 25), (container.m_name, container.m_width, container.m_height));
            Assert.NotNull(piece.m_icon);

            var root = prefab.transform;
            Assert.NotNull(root.Find("New/Frame"));
            // The prefab has no "Open" child and no collider on its root; its only box collider is
            // on the "collider" child, at unit size.
            Assert.Null(root.Find("Open"));
            Assert.Null(prefab.GetComponent<Collider>());
            Assert.Equal(Vector3.one, root.Find("collider").GetComponent<BoxCollider>().size);
            // Only direct children are counted, and exactly eight of them must carry the snappoint
            // tag.
            Assert.Equal(8, Enumerable.Range(0, root.childCount).Count(i => root.GetChild(i).gameObject.tag == "snappoint"));
            var display = root.Find("ItemDrawerDisplay");
            Assert.Equal(slots, display.childCount);
            // Only the last slot is checked part by part: Slot0 for the single drawer, Slot1 for
            // the double one.
            foreach (var part in new[] { "EdgeGlow", "Halo", "Icon", "Count" }) Assert.NotNull(display.Find("Slot" + (slots - 1) + "/" + part));
        }
    }

    [Fact]
    public void APlacedDrawerMapsItsInventoryAndDrawsEachSlot()
    {
        var drawer = Host.Place("piece_itemdrawer_double");
        // ItemDrawer.Get finds the very component on the placed drawer from its container's
        // inventory.
        Assert.Same(drawer.GetComponent<ItemDrawer>(), ItemDrawer.Get(drawer.GetComponent<Container>().GetInventory()));
        for (int slot = 0; slot < 2; slot++)
            Assert.Equal("amount font", drawer.transform.Find($"ItemDrawerDisplay/Slot{slot}/Count").GetComponent<TMP_Text>().font.name);
    }
}
