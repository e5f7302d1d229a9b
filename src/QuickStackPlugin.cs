/*
 * Entry point of the mod as a BepInEx plugin. Awake binds every setting to the config file and
 * registers it with ServerSync, then applies all Harmony patches in the assembly. The settings are
 * public static entries that other code reads through .Value. The entries stay null until Awake
 * has run. DoQuickStack and DoSort are shared actions that chain the deposit, refuel and sort
 * routines.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class QuickStackPlugin : BaseUnityPlugin
    {
        public const string ModName = "QuickStackSort";
        public const string ModVersion = "1.3.3";
        public const string ModGUID = "org.bepinex.plugins.quickstacksort";

        /// <summary>
        /// One sync object covers every entry added through the config helper. Clients below the
        /// minimum version are rejected by ServerSync.
        /// </summary>
        private static readonly ConfigSync configSync = new ConfigSync(ModGUID) { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = "1.0.0" };

        /// <summary>
        /// Settings compare against On directly, so any stored value other than On counts as off.
        /// </summary>
        public enum Toggle
        {
            On = 1,
            Off = 0
        }

        /// <summary>
        /// These entries are null until Awake binds them. Any read before that throws.
        /// </summary>
        public static ConfigEntry<float> QuickStackRange = null!;
        public static ConfigEntry<Toggle> ProtectHotbar = null!;
        public static ConfigEntry<Toggle> CraftFromContainers = null!;
        public static ConfigEntry<Toggle> BuildFromContainers = null!;
        public static ConfigEntry<float> CraftRange = null!;
        public static ConfigEntry<Toggle> EnableOpenContainerRouting = null!;
        public static ConfigEntry<Toggle> EnableSmartGrouping = null!;
        public static ConfigEntry<Toggle> IgnoreNonStackable = null!;

        public static ConfigEntry<KeyboardShortcut> SortKey = null!;
        public static ConfigEntry<KeyboardShortcut> QuickStackKey = null!;
        public static ConfigEntry<KeyboardShortcut> AutoFuelKey = null!;

        public static ConfigEntry<Toggle> EnableAutoFuelFireplaces = null!;
        public static ConfigEntry<Toggle> EnableAutoFuelSmelters = null!;
        public static ConfigEntry<Toggle> EnableAutoLoadOre = null!;
        public static ConfigEntry<Toggle> AutoFuelUsePlayerInventory = null!;
        public static ConfigEntry<Toggle> RefuelOnQuickStack = null!;
        public static ConfigEntry<float> AutoFuelRange = null!;

        public static ConfigEntry<float> HighlightDuration = null!;
        public static ConfigEntry<Toggle> ShowFloatingText = null!;

        public static ConfigEntry<float> ButtonPosX = null!;
        public static ConfigEntry<float> ButtonPosY = null!;

        /// <summary>
        /// Bag items marked with Alt + click; the bag grid shows their queued icon.
        /// </summary>
        public static List<ItemDrop.ItemData> MarkedItems = new List<ItemDrop.ItemData>();

        /// <summary>
        /// The "Guardar Tudo" button and QuickStackKey: stacks the bag into nearby chests, then
        /// refuels the base when RefuelOnQuickStack is on.
        /// </summary>
        public static void DoQuickStack(Player player)
        {
            // The deposit runs first, so refueling sees the inventory as it is after items went
            // into chests.
            ContainerDeposit.QuickStackToNearbyContainers();
            if (RefuelOnQuickStack.Value == Toggle.On)
            {
                BaseAutoFuel.RefuelAll(player, true);
            }
        }

        /// <summary>
        /// The "Organizar" button and SortKey: sorts the bag, keeping the hotbar row when
        /// ProtectHotbar is on, and the open chest with no row kept.
        /// </summary>
        public static void DoSort(Player player)
        {
            // The player inventory is sorted before the open chest. The chest is sorted with no
            // protected row, so its placement starts at row 0.
            InventorySort.Sort(player.GetInventory(), ProtectHotbar.Value == Toggle.On);
            // When the inventory GUI does not exist, or no chest is open, only the player
            // inventory is sorted.
            Container? container = InventoryGui.instance?.m_currentContainer;
            if (container != null)
            {
                InventorySort.Sort(container.GetInventory(), false);
            }
        }

        /// <summary>
        /// Binds the entry to the BepInEx config file, then registers it with ServerSync. Passing
        /// false leaves the setting per-client and keeps the server from overriding it.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
        {
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, description);
            var configSyncEntry = configSync.AddConfigEntry(configEntry);
            configSyncEntry.SynchronizedConfig = synchronizedSetting;
            return configEntry;
        }

        private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true)
        {
            // Wraps a plain text description so that both overloads share the same
            // bind-and-register path.
            return config(group, name, value, new ConfigDescription(description), synchronizedSetting);
        }

        private void Awake()
        {
            // The ranges of 1–300 meters are enforced by AcceptableValueRange on the bound entry.
            QuickStackRange = config("1 - General", "QuickStackRange", 150f, new ConfigDescription("Raio de alcance em metros para detecção dos baús próximos no Quick Stack.", new AcceptableValueRange<float>(1f, 300f)));
            ProtectHotbar = config("1 - General", "ProtectHotbar", Toggle.On, "Se ativado, não mexe na primeira linha do inventário (barra de atalhos 1-8).");
            CraftFromContainers = config("1 - General", "CraftFromContainers", Toggle.On, "Permite criar e aprimorar itens nas bancadas (workbench, forja, etc.) usando materiais dos baús próximos.");
            BuildFromContainers = config("1 - General", "BuildFromContainers", Toggle.On, "Permite construir estruturas com o martelo/cultivador usando materiais dos baús próximos.");
            CraftRange = config("1 - General", "CraftRange", 150f, new ConfigDescription("Raio de alcance em metros para puxar materiais dos baús para bancadas e construção.", new AcceptableValueRange<float>(1f, 300f)));
            EnableOpenContainerRouting = config("1 - General", "EnableOpenContainerRouting", Toggle.On, "Ao mover itens para um baú aberto (arrastando, shift-clique ou Stack All), roteia o item para o baú correto da base se já houver um baú demarcado (segure Ctrl para forçar no baú atual).");
            EnableSmartGrouping = config("1 - General", "EnableSmartGrouping", Toggle.On, "Agrupamento inteligente por categorias (Troféus, Sementes, Madeiras, Metais, Comidas, Poções, Tesouros).");
            IgnoreNonStackable = config("1 - General", "IgnoreNonStackable", Toggle.On, "Ignora itens não empilháveis (armas, armaduras e ferramentas) no roteamento automático e Quick Stack para evitar guardar seus equipamentos por engano.");

            // Hotkeys are per-client. KeyCode.None as the default leaves each key unbound until
            // the player sets one.
            SortKey = config("2 - Hotkeys", "SortKey", new KeyboardShortcut(KeyCode.None), "Tecla de atalho opcional para organizar o inventário (padrão None / desativado para funcionar apenas pelo clique).", synchronizedSetting: false);
            QuickStackKey = config("2 - Hotkeys", "QuickStackKey", new KeyboardShortcut(KeyCode.None), "Tecla de atalho opcional para guardar nos baús (padrão None / desativado para funcionar apenas pelo clique).", synchronizedSetting: false);
            AutoFuelKey = config("2 - Hotkeys", "AutoFuelKey", new KeyboardShortcut(KeyCode.None), "Tecla de atalho opcional para alimentar tochas e fornalhas da base (padrão None / desativado para funcionar exclusivamente pelo botão 🔥 do inventário).", synchronizedSetting: false);

            EnableAutoFuelFireplaces = config("5 - Auto Fuel", "EnableAutoFuelFireplaces", Toggle.On, "Alimenta automaticamente tochas, arandelas, braseiros, fogueiras e lareiras com resina, carvão e madeira.");
            EnableAutoFuelSmelters = config("5 - Auto Fuel", "EnableAutoFuelSmelters", Toggle.On, "Alimenta fornalhas, fundições, carvoarias, moinhos e refinarias com carvão, madeira ou seiva.");
            EnableAutoLoadOre = config("5 - Auto Fuel", "EnableAutoLoadOre", Toggle.On, "Carrega minérios nas fundições, cevada nos moinhos, linho nas rodas de fiar e tecido mole na refinaria.");
            AutoFuelUsePlayerInventory = config("5 - Auto Fuel", "AutoFuelUsePlayerInventory", Toggle.Off, "Se ativado, também consome combustíveis e minérios do inventário do jogador (respeitando itens da barra de atalhos e equipamentos).");
            RefuelOnQuickStack = config("5 - Auto Fuel", "RefuelOnQuickStack", Toggle.Off, "Também reabastece automaticamente as tochas e fornalhas da base ao clicar em Guardar Tudo (Q).");
            AutoFuelRange = config("5 - Auto Fuel", "AutoFuelRange", 150f, new ConfigDescription("Raio de alcance em metros para alimentar tochas e fornalhas da base.", new AcceptableValueRange<float>(1f, 300f)));

            // Highlight and floating-text settings are per-client. The duration is limited to
            // 0.5–60 seconds.
            HighlightDuration = config("3 - Visual", "HighlightDuration", 10f, new ConfigDescription("Duração em segundos do brilho verde e animação nos baús que receberem itens.", new AcceptableValueRange<float>(0.5f, 60f)), synchronizedSetting: false);
            ShowFloatingText = config("3 - Visual", "ShowFloatingText", Toggle.On, "Exibir texto flutuante verde acima do baú com a quantidade de itens guardados.", synchronizedSetting: false);

            // Button offsets are per-client UI settings measured from the inventory's lower right
            // corner.
            ButtonPosX = config("4 - UI", "ButtonPosX", 7f, "Posição horizontal (X) dos botões em relação ao canto inferior direito do inventário.", synchronizedSetting: false);
            ButtonPosY = config("4 - UI", "ButtonPosY", -48f, "Posição vertical (Y) dos botões em relação ao canto inferior direito do inventário.", synchronizedSetting: false);

            Harmony harmony = new Harmony(ModGUID);
            // Patching comes after every entry is bound, so patched code never finds a null config
            // entry.
            harmony.PatchAll();

            UnityEngine.Debug.Log($"[{ModName}] Inicializado com sucesso (v{ModVersion})!");
        }
    }
}
