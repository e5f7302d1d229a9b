/*
 * Adds refuel, quick stack and sort buttons to the inventory screen, and intercepts item clicks so
 * that Alt-click toggles an item in QuickStackPlugin.MarkedItems instead of moving it. The click
 * handler is a Harmony prefix: returning false skips the game's own OnSelectedItem, returning true
 * lets it run.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuickStack {
    [HarmonyPatch(typeof(InventoryGui))]
    static class PatchInventoryGui {
        // the inventory buttons, placed right to left from the player panel's bottom-right corner
        // and offset by ButtonPosX/ButtonPosY; each calls what its hotkey calls
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        internal static void Awake(InventoryGui __instance) {
            AddButton(__instance.m_player, "🔥", 0, () => BaseAutoFuel.RefuelAll(Player.m_localPlayer, false));
            AddButton(__instance.m_player, "Guardar Tudo", 1, () => QuickStackPlugin.DoQuickStack(Player.m_localPlayer));
            AddButton(__instance.m_player, "Organizar", 2, () => QuickStackPlugin.DoSort(Player.m_localPlayer));
        }

        static void AddButton(RectTransform panel, string label, int index, UnityAction onClick) {
            GameObject button = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rect = (RectTransform)button.transform;
            // Passing false keeps the layout values set below relative to the panel instead of
            // preserving a world position.
            rect.SetParent(panel, false);
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 0f);
            rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(100f, 32f);
            // The anchor is the panel's bottom-right corner and the pivot is the button's
            // top-right, so a zero offset hangs the button just below the panel; each index moves
            // 105 units left, leaving a 5-unit gap between 100-wide buttons. With ButtonPosX 0,
            // index 2 sits at x = -210.
            rect.anchoredPosition = new Vector2(QuickStackPlugin.ButtonPosX.Value - index * 105f, QuickStackPlugin.ButtonPosY.Value);
            button.GetComponent<Button>().onClick.AddListener(onClick);

            GameObject text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            text.transform.SetParent(rect, false);
            // The label text doubles as the GameObject name given above.
            text.GetComponent<TextMeshProUGUI>().text = label;
        }

        [HarmonyPatch("OnSelectedItem")]
        [HarmonyPrefix]
        internal static bool OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod, GameObject ___m_dragGo) {
            // While teleporting, every inventory click is swallowed by skipping the original.
            if (Player.m_localPlayer.IsTeleporting())
                return false;

            // if carrying something, do default (put item where it was clicked)
            if (___m_dragGo) {
                return true;
            }

            // check for keys to mark or unmark items as "quick stackable"
            if (mod == InventoryGrid.Modifier.Select) {
                // Only a plain select click with either Alt key held toggles the mark; other
                // modifiers fall through to the game.
                if (UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt)) {
                    if (QuickStackPlugin.MarkedItems.Contains(item)) {
                        QuickStackPlugin.MarkedItems.Remove(item);
                    }
                    else {
                        QuickStackPlugin.MarkedItems.Add(item);
                    }
                    // Returning false stops the game from picking up or moving the item that was
                    // just marked or unmarked.
                    return false;
                }
            }
            return true;
        }
    }
}
