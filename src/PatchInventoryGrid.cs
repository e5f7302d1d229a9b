using HarmonyLib;
using System.Collections.Generic;

namespace QuickStack {
    [HarmonyPatch(typeof(InventoryGrid))]
    static class PatchInventoryGrid {
        [HarmonyPatch(nameof(InventoryGrid.UpdateGui))]
        [HarmonyPostfix]
        internal static void UpdateGui(InventoryGrid __instance, Player player, ItemDrop.ItemData dragItem, Inventory ___m_inventory, List<InventoryGrid.Element> ___m_elements) {
            // Marks are drawn only on the player's own grid. Container grids return here.
            if (player == null || player.GetInventory() != ___m_inventory) {
                return;
            }

            // since the items we mark in OnSelectedItem aren't present yet when this executes,
            // we need to propagate them forwards while checking the gui elements to show
            List<ItemDrop.ItemData> newMarkedItems = new List<ItemDrop.ItemData>();
            int width = ___m_inventory.GetWidth();
            foreach (var item in ___m_inventory.GetAllItems()) {
                if (QuickStackPlugin.MarkedItems.Contains(item)) {
                    newMarkedItems.Add(item);

                    // Row-major slot index: with width 8, an item at (3,2) uses element 2*8+3 =
                    // 19.
                    int pos = item.m_gridPos.y * width + item.m_gridPos.x;
                    var element = ___m_elements[pos];
                    element.m_queued.enabled = true;
                }
            }
            // Rebuilding the list drops marked items that have left the inventory.
            QuickStackPlugin.MarkedItems = newMarkedItems;
        }
    }
}
