/*
 * Rearranges an inventory in place by rewriting each item's grid position. Items are first split
 * into kept ones and sortable ones. Kept items are equipped items, extra slots of the local
 * player's inventory, and row 0 when the hotbar is protected. Partial stacks among the sortable
 * items are merged, and emptied stacks are dropped. The rest are ordered by category priority,
 * localized name, then quality and stack size descending, and laid out row by row into the free
 * slots. The set of kept positions also serves as the occupied-slot set while items are placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuickStack
{
    public static class InventorySort
    {
        public static void Sort(Inventory inventory, bool protectHotbar = true)
        {
            // Null or empty inventories return before Changed is called, so nothing is marked
            // modified.
            if (inventory == null) return;

            List<ItemDrop.ItemData> allItems = inventory.GetAllItems();
            if (allItems == null || allItems.Count == 0) return;

            Player? localPlayer = Player.m_localPlayer;
            // The player inventory is recognized by reference, and the helper's dimensions are
            // used for it instead of the inventory's own width and height.
            bool isPlayerInv = localPlayer != null && localPlayer.GetInventory() == inventory;

            int width = isPlayerInv ? PlayerInventoryHelper.GetPlayerInventoryWidth(inventory) : inventory.GetWidth();
            int height = isPlayerInv ? PlayerInventoryHelper.GetPlayerInventoryHeight(inventory) : inventory.GetHeight();

            List<ItemDrop.ItemData> itemsToSort = new List<ItemDrop.ItemData>();
            HashSet<Vector2i> preservedSlots = new HashSet<Vector2i>();

            foreach (ItemDrop.ItemData item in allItems)
            {
                bool isPreserved = false;
                // Checks run in order: equipped items are kept wherever they sit, then extra
                // slots, then anything in row 0 when the hotbar is protected.
                if (item.m_equipped)
                {
                    isPreserved = true;
                }
                else if (isPlayerInv && PlayerInventoryHelper.IsExtraSlot(item, inventory))
                {
                    isPreserved = true;
                }
                else if (protectHotbar && item.m_gridPos.y == 0)
                {
                    isPreserved = true;
                }

                if (isPreserved)
                {
                    preservedSlots.Add(item.m_gridPos);
                }
                else
                {
                    itemsToSort.Add(item);
                }
            }

            if (itemsToSort.Count == 0) return;

            // Merging can empty stacks and remove them from the inventory, so the list is filtered
            // on a positive stack before sorting.
            MergeStacks(inventory, itemsToSort);
            itemsToSort = itemsToSort.Where(i => i.m_stack > 0).ToList();
            // List.Sort is not stable, so items equal on all four keys may end up in either order.
            itemsToSort.Sort(CompareItems);

            // With the hotbar protected, placement starts on row 1 so row 0 is never written.
            int currentY = protectHotbar ? 1 : 0;
            int currentX = 0;

            foreach (ItemDrop.ItemData item in itemsToSort)
            {
                // The cursor only moves forward and never resets, so each slot is tried once in
                // total. Example: width 8 with (0,1) and (1,1) kept puts the first item at (2,1),
                // and the cursor moves on to (3,1).
                while (currentY < height)
                {
                    Vector2i pos = new Vector2i(currentX, currentY);
                    if (!preservedSlots.Contains(pos))
                    {
                        item.m_gridPos = pos;
                        // The placed slot is added to the occupied set, but since the cursor has
                        // already moved past it, this adds no further skip.
                        preservedSlots.Add(pos);
                        currentX++;
                        if (currentX >= width)
                        {
                            currentX = 0;
                            currentY++;
                        }
                        break;
                    }
                    else
                    {
                        currentX++;
                        if (currentX >= width)
                        {
                            currentX = 0;
                            currentY++;
                        }
                    }
                }
            }

            // Changed is signalled once, after every new position has been assigned.
            inventory.Changed(false, false);
        }

        /// <summary>
        /// Greedily tops up each earlier stack from later matching stacks. Example: with a maximum
        /// of 50, A=30 and B=40 move 20, leaving A=50 and B=20, and the inner loop stops.
        /// </summary>
        private static void MergeStacks(Inventory inventory, List<ItemDrop.ItemData> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData itemA = items[i];
                // Stacks that are empty, already full, or not stackable cannot receive more, so
                // they are skipped.
                if (itemA.m_stack <= 0 || itemA.m_stack >= itemA.m_shared.m_maxStackSize || itemA.m_shared.m_maxStackSize <= 1)
                    continue;

                for (int j = i + 1; j < items.Count; j++)
                {
                    ItemDrop.ItemData itemB = items[j];
                    if (itemB.m_stack <= 0)
                        continue;

                    // Stacks merge only when name, quality and variant are all equal.
                    if (itemA.m_shared.m_name == itemB.m_shared.m_name &&
                        itemA.m_quality == itemB.m_quality &&
                        itemA.m_variant == itemB.m_variant)
                    {
                        int space = itemA.m_shared.m_maxStackSize - itemA.m_stack;
                        int transfer = Math.Min(space, itemB.m_stack);

                        itemA.m_stack += transfer;
                        itemB.m_stack -= transfer;

                        if (itemB.m_stack <= 0)
                        {
                            // An emptied stack leaves the inventory but stays in the list with a
                            // stack of 0. The check above skips it, and Sort filters it out.
                            inventory.RemoveItem(itemB);
                        }

                        if (itemA.m_stack >= itemA.m_shared.m_maxStackSize)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Orders by category priority ascending, then by name, then by higher quality first, then
        /// by larger stack first.
        /// </summary>
        private static int CompareItems(ItemDrop.ItemData a, ItemDrop.ItemData b)
        {
            int priorityA = GetCategoryPriority(a);
            int priorityB = GetCategoryPriority(b);

            int cmp = priorityA.CompareTo(priorityB);
            if (cmp != 0) return cmp;

            string nameA = GetItemName(a);
            string nameB = GetItemName(b);

            cmp = string.Compare(nameA, nameB, StringComparison.CurrentCultureIgnoreCase);
            if (cmp != 0) return cmp;

            // The operands are swapped so that higher values sort first.
            cmp = b.m_quality.CompareTo(a.m_quality);
            if (cmp != 0) return cmp;

            return b.m_stack.CompareTo(a.m_stack);
        }

        /// <summary>
        /// The order follows the displayed, localized name. When no Localization instance exists,
        /// the raw name token is used.
        /// </summary>
        private static string GetItemName(ItemDrop.ItemData item)
        {
            if (Localization.instance != null)
            {
                return Localization.instance.Localize(item.m_shared.m_name);
            }
            return item.m_shared.m_name;
        }

        private static int GetCategoryPriority(ItemDrop.ItemData item)
        {
            // Lower numbers sort first. Any type not listed gets 10, which places it after Misc.
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Consumable:
                    return 1;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Shield:
                    return 2;
                case ItemDrop.ItemData.ItemType.Tool:
                    return 3;
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility:
                    return 4;
                case ItemDrop.ItemData.ItemType.Ammo:
                    return 5;
                case ItemDrop.ItemData.ItemType.Material:
                    return 6;
                case ItemDrop.ItemData.ItemType.Trophy:
                    return 7;
                case ItemDrop.ItemData.ItemType.Customization:
                    return 8;
                case ItemDrop.ItemData.ItemType.Misc:
                    return 9;
                default:
                    return 10;
            }
        }
    }
}
