// Stand-in for the game's items and inventories: a width x height grid of item stacks, the container
// window's grids, and the item database.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public Vector2i m_gridPos;

        public Sprite GetIcon() => m_shared.m_icons[0];

        /// <summary>A copy of the stack; the shared data stays shared.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public Sprite[] m_icons = Array.Empty<Sprite>();
        }
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width, m_height;
    public Action m_onChanged;

    public Inventory(int width, int height) { m_width = width; m_height = height; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int NrOfItems() => m_inventory.Count;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public bool HaveItem(string name, bool matchWorldLevel) => m_inventory.Exists(i => i.m_shared.m_name == name);

    public bool ContainsItemByName(string name) => m_inventory.Exists(i => i.m_shared.m_name == name);

    /// <summary>Whether <paramref name="stack"/> of the item fits onto same-named stacks and into free cells.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack)
    {
        int max = item.m_shared.m_maxStackSize;
        int room = (m_width * m_height - m_inventory.Count) * max +
            m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name).Sum(i => Math.Max(0, max - i.m_stack));
        return room >= stack;
    }

    /// <summary>Stacks the item onto same-named stacks up to their size, then fills the first free cells.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item, item.m_stack)) return false;
        int left = item.m_stack, max = item.m_shared.m_maxStackSize;
        foreach (var stack in m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name))
        {
            int moved = Math.Min(left, Math.Max(0, max - stack.m_stack));
            stack.m_stack += moved;
            left -= moved;
        }
        for (var part = item; left > 0; part = item.Clone())
        {
            part.m_stack = Math.Min(left, max);
            part.m_gridPos = FreeCell();
            m_inventory.Add(part);
            left -= part.m_stack;
        }
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, Vector2i pos) => AddItem(item, item.m_stack, pos.x, pos.y, true);

    /// <summary>Puts <paramref name="amount"/> of the item at the cell: into it when free, onto a same-named stack with room.</summary>
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool notify)
    {
        var target = GetItemAt(x, y);
        if (target == null)
        {
            var part = item.Clone();
            part.m_stack = amount;
            part.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(part);
        }
        else if (target.m_shared.m_name == item.m_shared.m_name && target.m_stack + amount <= target.m_shared.m_maxStackSize)
            target.m_stack += amount;
        else return false;
        if (notify) Changed();
        return true;
    }

    /// <summary>What a quick move in the container window does: the item leaves the other inventory and is added here.</summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (!CanAddItem(item, item.m_stack)) return;
        fromInventory.RemoveItem(item, item.m_stack);
        AddItem(item);
    }

    internal void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (amount < item.m_stack) item.m_stack -= amount;
        else m_inventory.Remove(item);
        Changed();
    }

    private Vector2i FreeCell() =>
        Enumerable.Range(0, m_width * m_height).Select(c => new Vector2i(c % m_width, c / m_width)).First(p => GetItemAt(p.x, p.y) == null);

    private void Changed() => m_onChanged?.Invoke();
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    internal Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    /// <summary>Dragging onto a cell: onto an empty cell moves the amount, onto the same type merges,
    /// otherwise a whole stack swaps places with the cell's item.</summary>
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        var target = m_inventory.GetItemAt(pos.x, pos.y);
        if (target == item) return true;
        if (target != null && target.m_shared.m_name != item.m_shared.m_name)
        {
            if (amount != item.m_stack) return false;
            fromInventory.RemoveItem(item, amount);
            m_inventory.RemoveItem(target, target.m_stack);
            fromInventory.AddItem(target, item.m_gridPos);
            return m_inventory.AddItem(item, pos);
        }
        if (!m_inventory.AddItem(item, amount, pos.x, pos.y, true)) return false;
        fromInventory.RemoveItem(item, amount);
        return true;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    private Container m_currentContainer;

    /// <summary>Whether a container window is open.</summary>
    public static bool IsVisible() => instance != null && instance.m_currentContainer != null;

    public void Show(Container container)
    {
        m_currentContainer = container;
        m_containerGrid.m_inventory = container.GetInventory();
    }

    public void Hide() => m_currentContainer = null;
}
