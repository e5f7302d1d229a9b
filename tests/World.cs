/*
 * Test scaffolding for the QuickStack plugin. A static constructor loads the plugin once on a
 * manager-named GameObject and records its console output. Reset clears the shared state and
 * builds a fresh player with the inventory screen open. Reset must run before the other helpers,
 * because it destroys everything they create. The builder helpers make item prefabs, stacks,
 * networked pieces and chests, and Click presses a named button in the inventory panel.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

// Harmony patches and the stand-in world are process-wide: the plugin is loaded once, tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickStack.Tests
{
    /// <summary>The host's part for the tests: the plugin loaded once as BepInEx loads it, and a fresh world per test.</summary>
    static class World
    {
        /// <summary>
        /// Console text written while the plugin component was added, so tests can check what it
        /// printed on load.
        /// </summary>
        public static readonly string LoadLog;
        public static readonly QuickStackPlugin Plugin;

        static World()
        {
            // A readonly static field cannot be assigned inside the lambda, so the plugin goes
            // through this local first.
            QuickStackPlugin plugin = null;
            LoadLog = Capture(() => plugin = new GameObject("BepInEx_Manager").AddComponent<QuickStackPlugin>());
            Plugin = plugin;
        }

        public static InventoryGui Gui => InventoryGui.instance;

        /// <summary>Config at its defaults, an empty world, a local player at the origin and the inventory screen open.</summary>
        public static Player Reset()
        {
            foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (t && t.parent == null && t.gameObject != Plugin.gameObject) UnityEngine.Object.Destroy(t.gameObject);
            // Each public field holding a config entry is set back to its default value, so
            // settings changed by one test never reach the next.
            foreach (var field in typeof(QuickStackPlugin).GetFields().Where(f => f.GetValue(null) is ConfigEntryBase))
                ((ConfigEntryBase)field.GetValue(null)).BoxedValue = ((ConfigEntryBase)field.GetValue(null)).DefaultValue;
            QuickStackPlugin.MarkedItems.Clear();
            ZoneSystem.instance.m_globalKeys.Clear();
            DLCMan.instance.m_installed.Clear();
            Localization.instance.m_words.Clear();
            Chat.instance.m_chatWindowVisible = false;
            EngineLoop.Step(1f); // lets go of keys and ages the plugin's half-second cache of nearby chests
            Player player = new GameObject("Player").AddComponent<Player>();
            player.m_playerID = 1;
            Player.m_localPlayer = player;
            new GameObject("InventoryGui").AddComponent<InventoryGui>().Show(null);
            EngineLoop.Step();
            return player;
        }

        public static ItemDrop Item(string prefab, ItemType type = ItemType.Material, int maxStack = 50)
        {
            ItemDrop drop = new GameObject(prefab).AddComponent<ItemDrop>();
            // For example, prefab "Wood" gets the name "$item_wood", which is the name Count
            // searches for.
            drop.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = "$item_" + prefab.ToLowerInvariant(), m_itemType = type, m_maxStackSize = maxStack };
            drop.m_itemData.m_dropPrefab = drop.gameObject;
            return drop;
        }

        public static ItemDrop.ItemData Put(Inventory inventory, ItemDrop prefab, int stack, int x, int y)
        {
            // Returns whatever GetItemAt reports at that slot after adding, rather than the
            // prefab's item data.
            inventory.AddItem(prefab.m_itemData, stack, x, y);
            return inventory.GetItemAt(x, y);
        }

        public static ItemDrop.ItemData Add(Inventory inventory, ItemDrop prefab, int stack)
        {
            // Clones the prefab's data, sets the stack and lets the inventory choose the slot. The
            // returned object is the one that was passed to AddItem.
            ItemDrop.ItemData item = prefab.m_itemData.Clone();
            item.m_stack = stack;
            inventory.AddItem(item);
            return item;
        }

        public static int Count(Inventory inventory, ItemDrop prefab) => inventory.CountItems(prefab.m_itemData.m_shared.m_name);

        /// <summary>A built piece with a networked view at (x, 0, z).</summary>
        public static T Place<T>(string name, float x, float z = 0f) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, z);
            go.AddComponent<ZNetView>();
            go.AddComponent<Piece>();
            return go.AddComponent<T>();
        }

        public static Container Chest(float x, params (ItemDrop prefab, int stack)[] items)
        {
            Container chest = Place<Container>("piece_chest_wood", x);
            // One material whose emission starts black gives tests a known starting value to
            // compare against Emission.
            chest.gameObject.AddComponent<MeshRenderer>().materials = new[] { new Material() };
            chest.GetComponent<MeshRenderer>().materials[0].SetColor(Emission, Color.black);
            foreach (var (prefab, stack) in items) Add(chest.GetInventory(), prefab, stack);
            return chest;
        }

        public static readonly int Emission = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// Looks up the child by label under the player panel and invokes the button's click
        /// handler directly. Any missing label fails the test with an exception.
        /// </summary>
        public static void Click(string label) => Gui.m_player.Find(label).GetComponent<Button>().onClick.Invoke();

        public static string Capture(Action action)
        {
            // The finally block puts the previous writer back even if the action throws, so later
            // output is not swallowed.
            TextWriter screen = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(screen); }
            return output.ToString();
        }
    }
}
