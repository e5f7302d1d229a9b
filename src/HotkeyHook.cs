using HarmonyLib;

namespace QuickStack {
    [HarmonyPatch(typeof(Player), "Update")]
    public static class HotkeyHook {
        static void Postfix(Player __instance)
        {
            if (Player.m_localPlayer != __instance) return;
            if (Chat.instance.IsChatDialogWindowVisible()) return;

            if (UnityEngine.Input.GetKeyDown(QuickStackPlugin.QuickStackKey)) {
                QuickStackPlugin.DoQuickStack(__instance);
            }
        }
    }
}
