using HarmonyLib;
using UnityEngine;

namespace QuickStack {
    [HarmonyPatch(typeof(InventoryGui))]
    static class PatchInventoryGui {
        [HarmonyPatch("OnSelectedItem")]
        [HarmonyPrefix]
        internal static bool OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod, GameObject ___m_dragGo) {
            if (Player.m_localPlayer.IsTeleporting())
                return false;

            // if carrying something, do default (put item where it was clicked)
            if (___m_dragGo) {
                return true;
            }

            // check for keys to mark or unmark items as "quick stackable"
            if (mod == InventoryGrid.Modifier.Select) {
                if (UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt)) {
                    if (QuickStackPlugin.MarkedItems.Contains(item)) {
                        QuickStackPlugin.MarkedItems.Remove(item);
                    }
                    else {
                        QuickStackPlugin.MarkedItems.Add(item);
                    }
                    return false;
                }
            }
            return true;
        }
    }
}
