/*
 * Adds two drawer pieces, one with a single compartment and one with two, to the hammer's
 * furniture tab, and handles the key that clears a drawer's item type. Awake binds two client-side
 * settings and adds the English text. It then waits for the vanilla prefabs before building the
 * pieces and applies the Harmony patches. Each piece is a copy of the wooden chest with a larger
 * container grid and an ItemDrawer component. Each frame, Update syncs the count text and, on a
 * key press, sends a clear request to the drawer the local player is looking at.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace SimpleItemDrawer;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "Zenverel.SimpleItemDrawer";
    public const string PluginName = "SimpleItemDrawer";
    public const string PluginVersion = "1.1.0";

    internal const string PiecePrefabName = "piece_itemdrawer";
    internal const string DoublePiecePrefabName = "piece_itemdrawer_double";
    /// <summary>
    /// 8 × 25 gives 200 slots, which matches the "200 stacks" in the piece descriptions.
    /// </summary>
    private const int GridWidth = 8;
    private const int GridHeight = 25;

    internal static ManualLogSource Log = null!;

    private static ConfigEntry<KeyboardShortcut> clearTypeKey = null!;
    private static ConfigEntry<Color> countTextColor = null!;
    internal static Color CountTextColor => countTextColor.Value;

    /// <summary>
    /// The clear key as shown in hover text; the slash key shows as "/" rather than its key name.
    /// </summary>
    internal static string ClearTypeKeyLabel =>
        clearTypeKey.Value.MainKey == KeyCode.Slash ? "/" : clearTypeKey.Value.ToString();

    private void Awake()
    {
        Log = Logger;
        clearTypeKey = Config.Bind("Controls", "ClearItemTypeKey", new KeyboardShortcut(KeyCode.Slash),
            "Clears the item type of the empty drawer you're looking at. [Not synced with Server]");
        countTextColor = Config.Bind("Display", "CountTextColor", new Color(1f, 0.729f, 0.251f),
            "Color of the item count on drawer fronts. It glows slightly at night. [Not synced with Server]");
        // Color changes reach DrawerPrefab.ApplyCountColor while the game runs, not only when
        // pieces are built.
        countTextColor.SettingChanged += (_, _) => DrawerPrefab.ApplyCountColor();
        AddTranslations();
        PrefabManager.OnVanillaPrefabsAvailable += AddDrawerPieces;
        // With no argument, PatchAll applies every [HarmonyPatch] class in this assembly under the
        // plugin's GUID.
        new Harmony(PluginGuid).PatchAll();
    }

    private void Update()
    {
        // Runs before the key check, so the count atlas is synced every frame whether or not the
        // key is pressed.
        DrawerPrefab.SyncCountAtlas();
        if (!clearTypeKey.Value.IsDown()) return;
        var player = Player.m_localPlayer;
        // Keeps the key from acting while the player types in chat or a text field, or while the
        // inventory or a menu is open.
        if (player == null || IsTyping()) return;
        var hovered = player.GetHoverObject();
        // Searches the parents because the hovered object may be a child of the drawer.
        var drawer = hovered != null ? hovered.GetComponentInParent<ItemDrawer>() : null;
        if (drawer != null) drawer.RequestClearType(player);
    }

    private static bool IsTyping() =>
        InventoryGui.IsVisible() || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() ||
        (Chat.instance != null && Chat.instance.HasFocus());

    private static void AddTranslations()
    {
        var localization = LocalizationManager.Instance.GetLocalization();
        localization.AddTranslation("English", new System.Collections.Generic.Dictionary<string, string>
        {
            { PiecePrefabName, "Item Drawer" },
            { "piece_itemdrawer_description", "Holds up to 200 stacks of a single stackable item." },
            { DoublePiecePrefabName, "Double Item Drawer" },
            { "piece_itemdrawer_double_description", "Holds up to 200 stacks of up to two stackable items." },
            { "itemdrawer_clear_type", "Clear Drawer's item type" },
            { "itemdrawer_clear_types", "Clear Drawer's unused item types" },
            { "itemdrawer_msg_wrong_type", "This Drawer can only hold $1" },
            { "itemdrawer_msg_wrong_types", "This Drawer can only hold $1 and $2" },
            { "itemdrawer_msg_not_stackable", "Drawers can only hold stackable items" },
            { "itemdrawer_msg_not_empty", "Empty the Drawer first" },
            { "itemdrawer_msg_no_empty_type", "Empty a compartment first" },
            { "itemdrawer_msg_type_cleared", "Drawer item type cleared" },
        });
    }

    private void AddDrawerPieces()
    {
        // Unsubscribes first, so each piece is added only once even if the event fires again.
        PrefabManager.OnVanillaPrefabsAvailable -= AddDrawerPieces;
        AddDrawerPiece(PiecePrefabName, "$piece_itemdrawer", 1);
        AddDrawerPiece(DoublePiecePrefabName, "$piece_itemdrawer_double", 2);
    }

    private static void AddDrawerPiece(string prefabName, string nameKey, int slots)
    {
        // The stone cost reuses GridHeight, so it is 25 stone. Both materials are marked to be
        // returned when the piece is removed.
        var config = new PieceConfig
        {
            Name = nameKey,
            Description = nameKey + "_description",
            PieceTable = PieceTables.Hammer,
            Category = PieceCategories.Furniture,
            CraftingStation = CraftingStations.Workbench,
            Requirements = new[]
            {
                new RequirementConfig("Stone", GridHeight, 0, true),
                new RequirementConfig("GreydwarfEye", 5, 0, true)
            }
        };
        // Copies the vanilla wooden chest; its Container is renamed and resized below.
        var piece = new CustomPiece(prefabName, "piece_chest_wood", config);

        var container = piece.PiecePrefab.GetComponent<Container>();
        container.m_name = nameKey;
        container.m_width = GridWidth;
        container.m_height = GridHeight;

        DrawerPrefab.Build(piece.PiecePrefab, slots);
        // slotCount is set on the prefab, so every placed copy already has it when Init sizes its
        // icon, halo and count arrays.
        piece.PiecePrefab.AddComponent<ItemDrawer>().slotCount = slots;

        var icon = DrawerPrefab.RenderIcon(piece.PiecePrefab, slots);
        // If rendering returns no icon, the piece keeps the icon it got from the copied chest.
        if (icon != null) piece.Piece.m_icon = icon;

        PieceManager.Instance.AddPiece(piece);
    }
}
