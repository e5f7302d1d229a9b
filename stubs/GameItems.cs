// Stand-in for the game's items and inventories (ItemDrop, Inventory, Vector2i): an inventory is a
// grid of item stacks that tops up, places, counts and removes items as the game's does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x},{y})";
}

public class StatusEffect { }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        /// <summary>A copy of this stack; the shared data stays shared, as between the game's copies.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, TwoHandedWeapon, Bow, Shield, Helmet, Chest, Legs,
            Shoulder, Utility, Tool, Ammo, AmmoNonEquipable, Customization, Trophy, Fish, Misc
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_isDrink;
            public StatusEffect m_consumeStatusEffect;
            public float m_food;
            public int m_value;
            public bool m_questItem;
        }
    }
}

public class Inventory
{
    readonly string m_name;
    readonly int m_width, m_height;
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(string name, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    static bool Matches(ItemDrop.ItemData item, string name, int quality) => item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality);

    /// <summary>Tops up stacks of the same item first, then puts the rest in the first free cell. On a
    /// partial fit it returns false with item.m_stack reduced by what went in.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        for (ItemDrop.ItemData stack; item.m_stack > 0 && (stack = FindFreeStackItem(item.m_shared.m_name, item.m_quality)) != null && stack != item;)
        {
            int moved = Math.Min(item.m_stack, stack.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack <= 0) return true;
        if (!(FindEmptySlot() is Vector2i cell)) return false;
        item.m_gridPos = cell;
        m_inventory.Add(item);
        return true;
    }

    /// <summary>Puts amount of the item in cell (x, y): onto the same item there, or into the empty cell.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there == null)
        {
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
            return true;
        }
        if (there.m_shared.m_name != item.m_shared.m_name || there.m_quality != item.m_quality || there.m_stack + amount > there.m_shared.m_maxStackSize) return false;
        there.m_stack += amount;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData FindFreeStackItem(string name, int quality) =>
        m_inventory.FirstOrDefault(i => Matches(i, name, quality) && i.m_stack < i.m_shared.m_maxStackSize);

    Vector2i? FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return null;
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int room = m_inventory.Where(i => Matches(i, item.m_shared.m_name, item.m_quality)).Sum(i => Math.Max(0, i.m_shared.m_maxStackSize - i.m_stack));
        int freeCells = m_width * m_height - m_inventory.Count;
        return room + freeCells * item.m_shared.m_maxStackSize >= stack;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    /// <summary>Takes up to amount from the stack; a stack left empty leaves the inventory.</summary>
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    /// <summary>Takes amount of the named item (of one quality, or any when negative) from its stacks.</summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => Matches(i, name, itemQuality)).ToList())
        {
            if (amount <= 0) return;
            int taken = Math.Min(amount, item.m_stack);
            RemoveItem(item, taken);
            amount -= taken;
        }
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        m_inventory.Where(i => Matches(i, name, quality)).Sum(i => i.m_stack);

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false) =>
        m_inventory.FirstOrDefault(i => Matches(i, name, quality));

    public bool ContainsItemByName(string name) => m_inventory.Any(i => i.m_shared.m_name == name);

    /// <summary>Tells the inventory's listeners (screens, saves) that its contents changed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Changed(bool updateWeight, bool save) => m_onChanged?.Invoke();
}
