/*
 * Each test places a drawer prefab through Host, at its own x offset, then works on the inventory
 * of the drawer's Container and checks the result. That result can be what the game's own paths
 * refuse or allow, what the front display shows, or what the clear key, hammer removal and
 * highlighting do. InventoryOf and Front reach a drawer's inventory and its front parts by child
 * path. Tests that read a message reset MessageHud.LastMessage first, so only the message from the
 * step under test is seen. Frames are advanced with Engine.Frame, which also moves the stub clock
 * that Invoke timing uses.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SimpleItemDrawer.Tests;

public class DrawerTests
{
    /// <summary>
    /// The inventory a drawer stores into is the one its Container holds; ItemDrawer.Get maps from
    /// that inventory back to the drawer.
    /// </summary>
    private static Inventory InventoryOf(GameObject drawer) => drawer.GetComponent<Container>().GetInventory();

    /// <summary>
    /// A wrong slot number or part name makes Find return null, so the GetComponent call throws
    /// instead of returning null.
    /// </summary>
    private static T Front<T>(GameObject drawer, int slot, string part) where T : Component =>
        drawer.transform.Find($"ItemDrawerDisplay/Slot{slot}/{part}").GetComponent<T>();

    [Fact]
    public void ADrawerStoresItsTypeAndRefusesOthersThroughEveryWayIn()
    {
        var inventory = InventoryOf(Host.Place("piece_itemdrawer"));
        // Two Stone stacks of 30 and 40 go in and make the 70 checked at the end. From then on the
        // drawer belongs to Stone, so Wood is refused through each AddItem overload and through
        // CanAddItem.
        Assert.True(inventory.AddItem(Host.Item("Stone", 30)));
        Assert.True(inventory.AddItem(Host.Item("Stone", 40)));
        Assert.False(inventory.AddItem(Host.Item("Wood", 5)));
        Assert.False(inventory.AddItem(Host.Item("Wood", 5), new Vector2i(5, 5)));
        Assert.False(inventory.AddItem(Host.Item("Wood", 5), 5, 6, 6, true));
        Assert.False(inventory.CanAddItem(Host.Item("Wood", 5), 5));

        var wood = Host.Item("Wood", 5);
        var own = Host.Holding(wood);
        MessageHud.LastMessage = null;
        inventory.MoveItemToThis(own, wood);
        Assert.Equal("This Drawer can only hold Stone", MessageHud.LastMessage);
        // The refused wood stays in the inventory it came from.
        Assert.Contains(wood, own.GetAllItems());

        var sword = Host.Item("SwordIron", 1);
        MessageHud.LastMessage = null;
        // The drop goes through the open container grid, so the window is shown first. It is
        // hidden again in finally, so that later tests in the shared world do not start with it
        // open.
        InventoryGui.instance.Show(ItemDrawer.Get(inventory)!.GetComponent<Container>());
        try { Assert.False(InventoryGui.instance.m_containerGrid.DropItem(Host.Holding(sword), sword, 1, new Vector2i(7, 7))); }
        finally { InventoryGui.instance.Hide(); }
        Assert.Equal("Drawers can only hold stackable items", MessageHud.LastMessage);
        // None of the refused attempts reached the drawer: it still holds 30 + 40 = 70 stones.
        Assert.Equal(70, inventory.GetAllItems().Sum(i => i.m_stack));
    }

    [Fact]
    public void ANonStackableItemIsRefusedEvenWithAFreeCompartment()
    {
        // The double drawer has two empty compartments, so the refusal below comes from the sword
        // not stacking, not from a lack of room.
        var inventory = InventoryOf(Host.Place("piece_itemdrawer_double"));
        var sword = Host.Item("SwordIron", 1);
        Assert.False(inventory.CanAddItem(sword, 1));
        MessageHud.LastMessage = null;
        inventory.MoveItemToThis(Host.Holding(sword), sword);
        Assert.Equal("Drawers can only hold stackable items", MessageHud.LastMessage);
        Assert.Equal(0, inventory.NrOfItems());
    }

    [Fact]
    public void TypesTakeStoredTagsFirstThenContentsInOrderIntoFreeCompartments()
    {
        var drawer = Host.Place("piece_itemdrawer_double");
        var inventory = InventoryOf(drawer);
        inventory.AddItem(Host.Item("Stone", 10));
        inventory.AddItem(Host.Item("Wood", 10));
        // The tags as another owner may have saved them: the first unset, the second for Resin.
        var zdo = drawer.GetComponent<ZNetView>().GetZDO();
        zdo.Set("SimpleItemDrawer_type", "");
        zdo.Set("SimpleItemDrawer_type2", "$item_resin");
        Assert.Equal(new[] { "$item_stone", "$item_resin" }, ItemDrawer.Get(inventory)!.Types());
    }

    [Fact]
    public void ASwapThatWouldSendARefusedItemIntoTheSourceDrawerIsRefused()
    {
        var drawer = InventoryOf(Host.Place("piece_itemdrawer"));
        var stone = Host.Item("Stone", 10);
        drawer.AddItem(stone);
        var own = Player.m_localPlayer.GetInventory();
        own.AddItem(Host.Item("Wood", 5), new Vector2i(7, 3));
        MessageHud.LastMessage = null;
        // Dropping the drawer's stone onto cell (7,3), where the player's wood lies, would swap
        // the wood into a Stone-only drawer. The whole drop is therefore refused, and both items
        // stay where they were.
        Assert.False(InventoryGui.instance.m_playerGrid.DropItem(drawer, stone, 10, new Vector2i(7, 3)));
        Assert.Equal("This Drawer can only hold Stone", MessageHud.LastMessage);
        Assert.Same(stone, drawer.GetItemAt(0, 0));
        Assert.Equal("$item_wood", own.GetItemAt(7, 3).m_shared.m_name);
    }

    [Fact]
    public void TheFrontShowsEachTypesIconAndTotalInTheSharedCountFont()
    {
        var drawer = Host.Place("piece_itemdrawer_double");
        var inventory = InventoryOf(drawer);
        inventory.AddItem(Host.Item("Wood", 1234));
        // The icon is the very sprite object of the prefab's item data, not a copy.
        Assert.Same(ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>().m_itemData.GetIcon(), Front<Image>(drawer, 0, "Icon").sprite);
        Assert.True(Front<Image>(drawer, 0, "Icon").enabled && Front<Image>(drawer, 0, "Halo").enabled);
        var count = Front<TMP_Text>(drawer, 0, "Count");
        // The total of 1234 is shown with a thousands separator.
        Assert.Equal("1,234", count.text);
        Assert.Equal("amount font", count.font.name);
        Assert.Equal("ItemDrawer_count", count.fontSharedMaterial.name);
        // A single drawer's count uses the same material object as the double drawer's, so every
        // placed drawer shares one count material.
        Assert.Same(count.fontSharedMaterial, Front<TMP_Text>(Host.Place("piece_itemdrawer"), 0, "Count").fontSharedMaterial);
        // The second compartment holds nothing and has no type, so its icon and halo are hidden
        // and its count is blank.
        Assert.False(Front<Image>(drawer, 1, "Icon").enabled || Front<Image>(drawer, 1, "Halo").enabled);
        Assert.Equal("", Front<TMP_Text>(drawer, 1, "Count").text);

        // A new atlas for the font is bound to the count material on the next frame.
        count.font.TryAddCharacters("x", false);
        // The font change alone is not expected to rebind the material; the check only holds once
        // a frame has run.
        Engine.Frame();
        Assert.Same(count.font.atlasTexture, count.fontSharedMaterial.mainTexture);
    }

    [Fact]
    public void CountsShareTheSmallestSizeUnlessItFallsBelowSeventyPercentOfALabelsOwn()
    {
        var drawer = Host.Place("piece_itemdrawer_double");
        var inventory = InventoryOf(drawer);
        inventory.AddItem(Host.Item("Stone", 99));
        inventory.AddItem(Host.Item("Wood", 300));
        // With the stub's width of 0.6 of the font size per character, "300" (three characters)
        // fits a smaller size than "99". The 26.67 asserted for both shows the two-digit label
        // taking the three-digit label's size.
        Assert.Equal(26.67f, Front<TMP_Text>(drawer, 0, "Count").fontSize, 2);
        Assert.Equal(26.67f, Front<TMP_Text>(drawer, 1, "Count").fontSize, 2);
        // Wood now totals 1,234: five characters against three, so its fitted size drops from
        // 26.67 to 26.67 × 3/5 = 16. That is below 70% of Stone's own 30 (21), so each label keeps
        // its own size.
        inventory.AddItem(Host.Item("Wood", 934));
        Assert.Equal(30f, Front<TMP_Text>(drawer, 0, "Count").fontSize);
        Assert.Equal(16f, Front<TMP_Text>(drawer, 1, "Count").fontSize);
    }

    [Fact]
    public void AnEmptiedDrawerKeepsTheTypeItSavedAndAnswersForIt()
    {
        var drawer = Host.Place("piece_itemdrawer_double");
        var inventory = InventoryOf(drawer);
        inventory.AddItem(Host.Item("Stone", 10));
        // The type is saved on the drawer's ZDO as soon as the first item goes in.
        Assert.Equal("$item_stone", drawer.GetComponent<ZNetView>().GetZDO().GetString("SimpleItemDrawer_type"));
        // After emptying, the drawer still answers HaveItem and ContainsItemByName for its saved
        // type, only for that type, and keeps showing its icon.
        Host.Empty(inventory);
        Assert.True(inventory.HaveItem("$item_stone", true));
        Assert.True(inventory.ContainsItemByName("$item_stone"));
        Assert.False(inventory.HaveItem("$item_wood", true));
        Assert.Same(ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>().m_itemData.GetIcon(), Front<Image>(drawer, 0, "Icon").sprite);
    }

    [Fact]
    public void TheClearKeyClearsAnUnusedTypeOfTheHoveredDrawer()
    {
        var drawer = Host.Place("piece_itemdrawer");
        var container = drawer.GetComponent<Container>();
        var inventory = container.GetInventory();
        inventory.AddItem(Host.Item("Stone", 10));
        // The hovered object is the drawer's collider child, not the root, so the clear key and
        // hover text must work when only a child of the drawer is hovered.
        Player.m_localPlayer.m_hovering = drawer.transform.Find("collider").gameObject;
        Assert.DoesNotContain("Clear", container.GetHoverText());
        // A drawer that still holds items refuses the clear key, and the hover text offers no
        // clearing.
        Assert.Equal("Empty the Drawer first", Host.PressClearKey());

        Host.Empty(inventory);
        // Once the drawer is empty, the hover text ends with the key hint, the key shown in bold
        // yellow.
        Assert.EndsWith("[<color=yellow><b>/</b></color>] Clear Drawer's item type", container.GetHoverText());
        Assert.Equal("Drawer item type cleared", Host.PressClearKey());
        Assert.False(inventory.HaveItem("$item_stone", true));
        Assert.DoesNotContain("Clear", container.GetHoverText());
        // With the type gone there is nothing left to clear, so the key shows no message at all.
        Assert.Null(Host.PressClearKey());
    }

    [Fact]
    public void ADoubleDrawerClearsOnlyTheCompartmentThatHoldsNothing()
    {
        var drawer = Host.Place("piece_itemdrawer_double");
        var container = drawer.GetComponent<Container>();
        var inventory = container.GetInventory();
        inventory.AddItem(Host.Item("Stone", 10));
        Player.m_localPlayer.m_hovering = drawer;
        Assert.Equal("Empty a compartment first", Host.PressClearKey());

        var wood = Host.Item("Wood", 10);
        inventory.AddItem(wood);
        // Moving the wood out leaves its compartment holding nothing but its type, while the stone
        // compartment still holds items.
        new Inventory(8, 4).MoveItemToThis(inventory, wood);
        Assert.EndsWith("Clear Drawer's unused item types", container.GetHoverText());
        Assert.Equal("Drawer item type cleared", Host.PressClearKey());
        // Only the compartment that held nothing is cleared; Stone keeps its place.
        Assert.Equal(new[] { "$item_stone", null }, ItemDrawer.Get(inventory)!.Types());
    }

    [Fact]
    public void TheClearKeyIsIgnoredWhileAWindowIsOpenOrWithoutWardAccess()
    {
        var drawer = Host.Place("piece_itemdrawer");
        var container = drawer.GetComponent<Container>();
        container.GetInventory().AddItem(Host.Item("Stone", 10));
        Host.Empty(container.GetInventory());
        Player.m_localPlayer.m_hovering = drawer;

        InventoryGui.instance.Show(container);
        // While the container window is open, the key does nothing.
        try { Assert.Null(Host.PressClearKey()); }
        finally { InventoryGui.instance.Hide(); }

        // A ward placed at the drawer's position, with Enter running its Awake and Start, takes
        // away access. Destroying it in finally removes it from the stub engine, so later drawers
        // are not covered by it.
        var ward = new GameObject("ward", typeof(PrivateArea));
        ward.transform.position = drawer.transform.position;
        Engine.Enter(ward);
        try
        {
            Assert.DoesNotContain("Clear", container.GetHoverText());
            Assert.Null(Host.PressClearKey());
        }
        finally { Object.Destroy(ward); }
        // The type outlived both ignored presses; once the ward is gone, the same press clears it.
        Assert.True(container.GetInventory().HaveItem("$item_stone", true));
        Assert.Equal("Drawer item type cleared", Host.PressClearKey());
    }

    [Fact]
    public void TheHammerCannotRemoveADrawerThatHoldsItems()
    {
        var drawer = Host.Place("piece_itemdrawer");
        var inventory = InventoryOf(drawer);
        inventory.AddItem(Host.Item("Stone", 10));
        var player = Player.m_localPlayer;
        player.m_hovering = drawer;
        MessageHud.LastMessage = null;
        // The hammer's removal is refused with the drawer's own message while items are stored.
        Assert.False(player.RemovePiece());
        Assert.Equal("Empty the Drawer first", MessageHud.LastMessage);

        // A refusal for another reason keeps the game's own message.
        drawer.GetComponent<Piece>().m_canBeRemoved = false;
        // Removal is refused here for another reason as well as the stored items, and the game's
        // own message is the one shown.
        Assert.False(player.RemovePiece());
        Assert.Equal("You can't remove this now", MessageHud.LastMessage);

        drawer.GetComponent<Piece>().m_canBeRemoved = true;
        Host.Empty(inventory);
        // With the piece removable again and the drawer empty, removal succeeds.
        Assert.True(player.RemovePiece());
    }

    [Fact]
    public void HighlightingTintsTheFrameWithTheSupportColourUntilShortlyAfter()
    {
        var drawer = Host.Place("piece_itemdrawer");
        var wearNTear = drawer.GetComponent<WearNTear>();
        var frame = drawer.transform.Find("New/Frame").gameObject;
        int color = Shader.PropertyToID("_Color");
        // Zero support gives a pure red tint whose red channel, 1.2, lies above 1.
        wearNTear.m_support = 0f;
        wearNTear.Highlight();
        var tint = MaterialMan.instance.GetValue(frame, color)!.Value;
        Assert.Equal((1.2f, 0f, 0f), (tint.r, tint.g, tint.b));
        // Only the frame's colour is set; the emission of the frame's first child is left unset.
        Assert.Null(MaterialMan.instance.GetValue(frame.transform.GetChild(0).gameObject, Shader.PropertyToID("_EmissionColor")));

        // The first highlight is 0.15 s old when the second one comes. The tint is still there
        // 0.15 s after the second highlight and gone at 0.25 s, so each highlight restarts a hold
        // that ends in between.
        Engine.Frame(0.15f);
        wearNTear.Highlight();
        Engine.Frame(0.15f);
        Assert.NotNull(MaterialMan.instance.GetValue(frame, color));
        Engine.Frame(0.1f);
        Assert.Null(MaterialMan.instance.GetValue(frame, color));
    }

    [Fact]
    public void ChangingTheCountColourRepaintsPlacedDrawers()
    {
        var count = Front<TMP_Text>(Host.Place("piece_itemdrawer"), 0, "Count");
        // Binding an existing section and key returns the plugin's own entry, so the default and
        // description passed here play no part.
        var setting = Host.Plugin.Config.Bind("Display", "CountTextColor", Color.white, "");
        var before = setting.Value;
        try
        {
            setting.Value = new Color(0.5f, 0.2f, 0.1f, 0.8f);
            // The face colour is the setting with r, g and b scaled by 1.1 (0.5 → 0.55) and alpha
            // kept at 0.8. It is set on the shared material that the already placed drawer uses.
            Assert.Equal("RGBA(0.550, 0.220, 0.110, 0.800)", count.fontSharedMaterial.GetColor("_FaceColor").ToString());
        }
        finally { setting.Value = before; }
    }
}
