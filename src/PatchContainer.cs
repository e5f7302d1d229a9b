/*
 * Registers each container with ContainerDeposit after its Awake and unregisters it after
 * OnDestroyed, so that registry follows the containers currently alive.
 */
using HarmonyLib;

namespace QuickStack {
    [HarmonyPatch(typeof(Container))]
    static class PatchContainer {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        internal static void Awake(Container __instance) {
            ContainerDeposit.RegisterContainer(__instance);
        }

        [HarmonyPatch("OnDestroyed")]
        [HarmonyPostfix]
        internal static void OnDestroyed(Container __instance) {
            ContainerDeposit.UnregisterContainer(__instance);
        }
    }
}
