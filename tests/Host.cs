using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The tests share one world, as one game session does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleItemDrawer.Tests;

/// <summary>The same start as the example: the game starts, the loader loads the plugin, the prefabs come to exist.</summary>
internal static class Host
{
    internal static readonly BaseUnityPlugin Plugin;
    private static float x;

    static Host()
    {
        World.Start();
        Plugin = Chainloader.Load(typeof(SimpleItemDrawer.Plugin).Assembly);
        World.LoadPrefabs();
    }

    internal static GameObject Place(string prefabName) => World.Place(prefabName, new Vector3(x += 100f, 0f, 0f));

    internal static ItemDrop.ItemData Item(string prefabName, int count)
    {
        var item = ObjectDB.instance.GetItemPrefab(prefabName).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = count;
        return item;
    }

    /// <summary>An inventory holding the item, as the player's own would.</summary>
    internal static Inventory Holding(ItemDrop.ItemData item)
    {
        var inventory = new Inventory(8, 4);
        inventory.AddItem(item);
        return inventory;
    }

    /// <summary>Takes every item out of the inventory.</summary>
    internal static void Empty(Inventory inventory)
    {
        var bag = new Inventory(8, 25);
        foreach (var item in inventory.GetAllItems().ToList()) bag.MoveItemToThis(inventory, item);
    }

    /// <summary>A frame in which the clear key goes down, then the message it showed.</summary>
    internal static string PressClearKey()
    {
        MessageHud.LastMessage = null;
        Engine.Frame(0.02f, KeyCode.Slash);
        return MessageHud.LastMessage;
    }
}
