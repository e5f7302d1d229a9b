using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack {
    [HarmonyPatch(typeof(Container))]
    static class PatchContainer {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        internal static void Awake(Container __instance, ZNetView ___m_nview) {
            ContainerDeposit.RegisterContainer(__instance);
        }

        [HarmonyPatch("OnDestroyed")]
        [HarmonyPostfix]
        internal static void OnDestroyed(Container __instance) {
            ContainerDeposit.UnregisterContainer(__instance);
        }
    }
}
