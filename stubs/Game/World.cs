// Stand-in for the game's start-up and building: the vanilla content that the plugin looks up (items
// with blank icons, the chest, beam, iron wall, marble and sign prefabs, the inventory window with its
// amount text), the local player, and the placing of a piece. World is not a game API.
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using TMPro;
using UnityEngine;

public static class World
{
    /// <summary>The game starts: texts, items, the local player and the inventory window.</summary>
    public static void Start()
    {
        foreach (var (key, text) in new Dictionary<string, string>
        {
            { "item_stone", "Stone" }, { "item_greydwarfeye", "Greydwarf eye" }, { "item_wood", "Wood" },
            { "item_resin", "Resin" }, { "item_sword_iron", "Iron sword" }, { "piece_chest_wood", "Chest" },
            { "piece_container_open", "Open" }, { "msg_cantremovenow", "You can't remove this now" },
        }) Localization.instance.AddWord(key, text);
        ObjectDB.instance = new ObjectDB();
        AddItem("Stone", "$item_stone", 50);
        AddItem("GreydwarfEye", "$item_greydwarfeye", 50);
        AddItem("Wood", "$item_wood", 50);
        AddItem("Resin", "$item_resin", 50);
        AddItem("SwordIron", "$item_sword_iron", 1);
        MaterialMan.instance = new MaterialMan();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

        var gui = InventoryGui.instance = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        gui.m_playerGrid = Child(gui.gameObject, "PlayerGrid", typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        gui.m_containerGrid = Child(gui.gameObject, "ContainerGrid", typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        gui.m_playerGrid.m_inventory = Player.m_localPlayer.GetInventory();
        gui.m_playerGrid.m_elementPrefab = new GameObject("element");
        var amount = Child(gui.m_playerGrid.m_elementPrefab, "amount", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        amount.font = new TMP_FontAsset { name = "amount font" };
        amount.fontSharedMaterial = new Material("amount font material");
    }

    /// <summary>The game's own prefabs come to exist, and Jötunn says so.</summary>
    public static void LoadPrefabs()
    {
        int piece = LayerMask.NameToLayer("piece");
        var chest = new GameObject("piece_chest_wood", typeof(ZNetView), typeof(Piece), typeof(WearNTear), typeof(Container), typeof(BoxCollider), typeof(LODGroup));
        var container = chest.GetComponent<Container>();
        container.m_name = "$piece_chest_wood";
        container.m_checkGuardStone = true;
        container.m_open = Child(chest, "Open", typeof(MeshRenderer));
        container.m_closed = Child(chest, "Closed", typeof(MeshRenderer));
        chest.GetComponent<WearNTear>().m_new = Child(chest, "New", typeof(MeshFilter), typeof(MeshRenderer));
        chest.GetComponent<WearNTear>().m_new.layer = piece;
        Child(chest, "collider", typeof(BoxCollider)).layer = piece;

        var beam = new GameObject("wood_beam_1");
        Child(beam, "New", typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "beam" };
        var wall = new GameObject("iron_wall_1x1");
        Child(Child(wall, "New"), "default", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material("iron");
        var marble = new GameObject("blackmarble_1x1");
        var stone = Child(Child(marble, "new"), "stone_low", typeof(MeshFilter), typeof(MeshRenderer));
        stone.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "marble", bounds = new Bounds { center = new Vector3(0f, 0.5f, 0f) } };
        stone.GetComponent<MeshRenderer>().sharedMaterial = new Material("blackmarble") { color = new Color(0.3f, 0.3f, 0.3f) };
        var sign = new GameObject("sign", typeof(Sign));
        var text = Child(sign, "Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        text.layer = LayerMask.NameToLayer("UI");
        sign.GetComponent<Sign>().m_textWidget = text.GetComponent<TextMeshProUGUI>();
        sign.GetComponent<Sign>().m_textWidget.font = new TMP_FontAsset { name = "sign font" };

        foreach (var prefab in new[] { chest, beam, wall, marble, sign }) PrefabManager.Instance.prefabs[prefab.name] = prefab;
        PrefabManager.VanillaPrefabsAvailable();
    }

    /// <summary>A player builds the piece: a copy of its prefab enters the scene at the position.</summary>
    public static GameObject Place(string prefabName, Vector3 position)
    {
        var piece = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab(prefabName));
        piece.transform.position = position;
        Engine.Enter(piece);
        return piece;
    }

    private static void AddItem(string name, string token, int maxStackSize)
    {
        var prefab = new GameObject(name, typeof(ItemDrop));
        var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = token;
        shared.m_maxStackSize = maxStackSize;
        shared.m_icons = new[] { Sprite.Create(new Texture2D(64, 64, TextureFormat.RGBA32, false), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f)) };
        shared.m_icons[0].name = name;
        ObjectDB.instance.m_items.Add(prefab);
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name, components);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
