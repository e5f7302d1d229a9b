/*
 * Exposes private game methods as extension methods: Harmony replaces each stub body with a copy
 * of the named game method, so calling it runs the game's code and the default return values here
 * are never what callers see.
 */
using HarmonyLib;

namespace QuickStack {
    [HarmonyPatch]
    public static class ReversePatches {
        /// <summary>
        /// The Original type copies the method without any prefixes or postfixes patched onto it,
        /// including this mod's own.
        /// </summary>
        [HarmonyReversePatch(HarmonyReversePatchType.Original)]
        [HarmonyPatch(typeof(Container), "CheckAccess")]
        public static bool CheckAccess(this Container instance, long playerID) => default(bool);

        [HarmonyReversePatch(HarmonyReversePatchType.Original)]
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int) })]
        public static bool AddItem(this Inventory instance, ItemDrop.ItemData item, int amount, int x, int y) => default(bool);

        [HarmonyReversePatch(HarmonyReversePatchType.Original)]
        [HarmonyPatch(typeof(Inventory), "FindFreeStackItem")]
        public static ItemDrop.ItemData FindFreeStackItem(this Inventory instance, string name, int quality) => default(ItemDrop.ItemData);

        [HarmonyReversePatch(HarmonyReversePatchType.Original)]
        [HarmonyPatch(typeof(Inventory), "Changed")]
        public static void Changed(this Inventory instance, bool updateWeight, bool save) { }

        [HarmonyReversePatch(HarmonyReversePatchType.Original)]
        [HarmonyPatch(typeof(Container), "Save")]
        public static void Save(this Container instance) { }
    }
}
