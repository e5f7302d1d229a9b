/*
 * After each Player update, runs quick stack, sort or refuel when their configured keys are
 * pressed, but only for the local player's own update.
 */
using HarmonyLib;

namespace QuickStack {
    [HarmonyPatch(typeof(Player), "Update")]
    public static class HotkeyHook {
        static void Postfix(Player __instance)
        {
            if (Player.m_localPlayer != __instance) return;
            // Keeps keys typed into the chat window from triggering these actions.
            if (Chat.instance.IsChatDialogWindowVisible()) return;

            if (QuickStackPlugin.QuickStackKey.Value.IsDown()) {
                QuickStackPlugin.DoQuickStack(__instance);
            }
            if (QuickStackPlugin.SortKey.Value.IsDown()) {
                QuickStackPlugin.DoSort(__instance);
            }
            if (QuickStackPlugin.AutoFuelKey.Value.IsDown()) {
                BaseAutoFuel.RefuelAll(__instance, false);
            }
        }
    }
}
