/*
 * Loads the plugin through World.Reset and checks the startup log line, the config entries and
 * which of them sync with the server. It also checks sample defaults and a value range, and that
 * each Harmony prefix or postfix declared in the plugin's assembly has been applied.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using Xunit;

namespace QuickStack.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Loading_binds_every_entry_with_its_default_and_applies_every_patch()
        {
            World.Reset();
            // The whole log line must match, including its version text.
            Assert.Contains("[QuickStackSort] Inicializado com sucesso (v1.3.3)!", World.LoadLog);

            Assert.Equal(21, World.Plugin.Config.Count);
            // configSync is a private static field, so it is read by reflection.
            var sync = (ConfigSync)typeof(QuickStackPlugin).GetField("configSync", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(21, sync.Entries.Count);
            // These seven keys must stay local. Each of the other 21 entries must be synchronized.
            string[] local = { "SortKey", "QuickStackKey", "AutoFuelKey", "HighlightDuration", "ShowFloatingText", "ButtonPosX", "ButtonPosY" };
            Assert.All(sync.Entries, e => Assert.Equal(!local.Contains(e.BaseConfig.Key), e.SynchronizedConfig));
            Assert.Equal(150f, QuickStackPlugin.QuickStackRange.Value);
            Assert.Equal(QuickStackPlugin.Toggle.Off, QuickStackPlugin.AutoFuelUsePlayerInventory.Value);
            Assert.Equal(-48f, QuickStackPlugin.ButtonPosY.Value);
            var range = (AcceptableValueRange<float>)QuickStackPlugin.HighlightDuration.Description.AcceptableValues;
            Assert.Equal((0.5f, 60f), (range.MinValue, range.MaxValue));

            // Applied patches are gathered from every method Harmony has patched, as the set of
            // their prefix and postfix methods.
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(p => p.Prefixes.Concat(p.Postfixes)).Select(p => p.PatchMethod).ToHashSet();
            // A declared patch is a static method on a type marked [HarmonyPatch] that carries a
            // HarmonyPrefix or HarmonyPostfix attribute or is named Postfix. Sixteen are expected,
            // and each must be among the applied ones.
            var declared = typeof(QuickStackPlugin).Assembly.GetTypes().Where(t => t.IsDefined(typeof(HarmonyPatch)))
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(HarmonyPrefix)) || m.IsDefined(typeof(HarmonyPostfix)) || m.Name == "Postfix").ToList();
            Assert.Equal(16, declared.Count);
            Assert.All(declared, m => Assert.Contains(m, applied));

            // reverse patches run the game's code, not their own placeholder bodies
            Container chest = World.Chest(1f);
            Assert.True(ReversePatches.CheckAccess(chest, 7));
        }
    }
}
