using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack {
    [HarmonyPatch(typeof(Container))]
    static class PatchContainer {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        internal static void Awake(Container __instance, ZNetView ___m_nview) {
            QuickStackPlugin.AllContainers.Add(__instance);
            ContainerExt ext = new ContainerExt(__instance, ___m_nview);
            ext.Register();
            QuickStackPlugin.ContainerExts.Add(__instance, ext);
        }

        [HarmonyPatch("OnDestroyed")]
        [HarmonyPostfix]
        internal static void OnDestroyed(Container __instance) {
            QuickStackPlugin.AllContainers.Remove(__instance);
            if (QuickStackPlugin.ContainerExts.TryGetValue(__instance, out ContainerExt ext)) {
                ext.Unregister();
            }
            QuickStackPlugin.ContainerExts.Remove(__instance);
        }
    }
}
