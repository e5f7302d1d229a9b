// The host's part: a small stand-in world, the plugin loaded as BepInEx loads it and the inventory
// screen opened; then each line on standard input clicks the inventory button with that label.
using System;
using System.Linq;
using QuickStack;
using UnityEngine;
using UnityEngine.UI;
using ItemType = ItemDrop.ItemData.ItemType;

/// <summary>
/// Builds a small world of item prefabs, a player bag, five chests, a ground torch and a smelter,
/// loads the QuickStackPlugin on its own GameObject and opens the inventory screen with no chest
/// attached. It then reads standard input one line at a time, finds a child of the screen's player
/// panel named by that line, invokes its Button's click listeners, runs one EngineLoop.Step and
/// prints the bag, every chest and the two fuelled devices.
/// </summary>
static class Program
{
    /// <summary>
    /// The localized word is stored under the token without its leading '$', so "$item_wood" is
    /// stored as "item_wood"; the drop prefab points back at the prefab's own GameObject.
    /// </summary>
    static ItemDrop Prefab(string prefabName, string token, string localized, ItemType type, int maxStack)
    {
        ItemDrop prefab = new GameObject(prefabName).AddComponent<ItemDrop>();
        prefab.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = token, m_itemType = type, m_maxStackSize = maxStack };
        prefab.m_itemData.m_dropPrefab = prefab.gameObject;
        Localization.instance.m_words[token.TrimStart('$')] = localized;
        return prefab;
    }

    /// <summary>
    /// Clone copies m_equipped along with the rest, and AddItem at a cell puts a further copy with
    /// the given amount at (x, y) when that cell is empty, so the equipped flag set here carries
    /// into the bag.
    /// </summary>
    static void Put(Inventory inventory, ItemDrop prefab, int stack, int x, int y, bool equipped = false)
    {
        ItemDrop.ItemData item = prefab.m_itemData.Clone();
        item.m_stack = stack;
        item.m_equipped = equipped;
        inventory.AddItem(item, stack, x, y);
    }

    /// <summary>
    /// ZNetView and Piece are added before T, so a component whose Awake looks up ZNetView, as
    /// Fireplace and Smelter do, finds it.
    /// </summary>
    static T Place<T>(string name, float x, float z) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0f, z);
        go.AddComponent<ZNetView>();
        go.AddComponent<Piece>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Each item goes through the plain AddItem, which tops up a matching stack first and otherwise
    /// takes the first free cell, scanning row by row.
    /// </summary>
    static Container Chest(string name, float x, float z, params (ItemDrop prefab, int stack)[] items)
    {
        Container chest = Place<Container>(name, x, z);
        chest.m_name = name;
        MeshRenderer renderer = chest.gameObject.AddComponent<MeshRenderer>();
        renderer.materials = new[] { new Material() };
        renderer.materials[0].SetColor(Shader.PropertyToID("_EmissionColor"), Color.black);
        foreach (var (prefab, stack) in items)
        {
            ItemDrop.ItemData item = prefab.m_itemData.Clone();
            item.m_stack = stack;
            chest.GetInventory().AddItem(item);
        }
        return chest;
    }

    static void Print(Inventory inventory, string title)
    {
        Console.WriteLine($"  {title}:");
        // Rows first, then columns, so (1,0) prints before (0,1), matching the grid's reading
        // order.
        foreach (ItemDrop.ItemData item in inventory.GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x))
            Console.WriteLine($"    {item.m_gridPos} {Localization.instance.Localize(item.m_shared.m_name)} x{item.m_stack}{(item.m_equipped ? " (equipado)" : "")}");
    }

    static void Main()
    {
        new GameObject("BepInEx_Manager").AddComponent<QuickStackPlugin>();

        ItemDrop wood = Prefab("Wood", "$item_wood", "Madeira", ItemType.Material, 50);
        ItemDrop stone = Prefab("Stone", "$item_stone", "Pedra", ItemType.Material, 50);
        ItemDrop flint = Prefab("Flint", "$item_flint", "Sílex", ItemType.Material, 30);
        ItemDrop resin = Prefab("Resin", "$item_resin", "Resina", ItemType.Material, 50);
        ItemDrop coal = Prefab("Coal", "$item_coal", "Carvão", ItemType.Material, 50);
        ItemDrop copperOre = Prefab("CopperOre", "$item_copperore", "Minério de cobre", ItemType.Material, 30);
        ItemDrop copper = Prefab("Copper", "$item_copper", "Cobre", ItemType.Material, 30);
        ItemDrop raspberry = Prefab("Raspberry", "$item_raspberries", "Framboesas", ItemType.Consumable, 50);
        ItemDrop boarTrophy = Prefab("TrophyBoar", "$item_trophy_boar", "Troféu de javali", ItemType.Trophy, 20);
        ItemDrop deerTrophy = Prefab("TrophyDeer", "$item_trophy_deer", "Troféu de cervo", ItemType.Trophy, 20);
        ItemDrop axe = Prefab("AxeBronze", "$item_axe_bronze", "Machado de bronze", ItemType.Tool, 1);

        Player player = new GameObject("Player").AddComponent<Player>();
        player.m_playerID = 1;
        Player.m_localPlayer = player;
        Inventory bag = player.GetInventory();
        // Wood sits in two stacks, 30 at (1,1) and 25 at (3,1), both under its maximum of 50;
        // raspberries likewise in two stacks of 10 and 6.
        Put(bag, axe, 1, 0, 0, equipped: true);
        Put(bag, raspberry, 10, 1, 0);
        Put(bag, stone, 20, 0, 1);
        Put(bag, wood, 30, 1, 1);
        Put(bag, boarTrophy, 1, 2, 1);
        Put(bag, wood, 25, 3, 1);
        Put(bag, raspberry, 6, 0, 2);
        Put(bag, flint, 4, 4, 2);

        // The chests lie 2, 4, 5, 9 and 400 units from the origin on the x–z plane.
        Container[] chests =
        {
            Chest("Baú de madeira", 2f, 0f, (wood, 10)),
            Chest("Baú de pedras", 4f, 0f, (stone, 5)),
            Chest("Baú de troféus", 0f, 5f, (deerTrophy, 1)),
            Chest("Baú de combustível", 0f, -9f, (resin, 20), (coal, 30), (copperOre, 15)),
            Chest("Baú distante", 400f, 0f, (stone, 1)),
        };

        Fireplace torch = Place<Fireplace>("piece_groundtorch", -3f, 0f);
        torch.m_fuelItem = resin;
        torch.m_maxFuel = 6f;
        // The torch holds 2.4 of 6 fuel; RPC_AddFuelAmount clamps the total to m_maxFuel, so at
        // most 3.6 more is kept.
        torch.m_nview.GetZDO().Set(ZDOVars.s_fuel, 2.4f);
        Smelter smelter = Place<Smelter>("smelter", 0f, -12f);
        smelter.m_fuelItem = coal;
        // RPC_AddOre queues only names equal to an m_from GameObject name, here "CopperOre", and
        // stops at m_maxOre (10) entries.
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copperOre, m_to = copper });

        InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        // With a null container, Show sets only the bag's grid and returns, leaving the container
        // grid without an inventory.
        gui.Show(null);
        EngineLoop.Step();
        // InventoryGui's Awake creates the panel with no children, so every name listed here
        // belongs to a child added to it after that.
        Console.WriteLine("Botões: " + string.Join(", ", Enumerable.Range(0, gui.m_player.childCount).Select(i => gui.m_player.GetChild(i).name)));

        void PrintAll()
        {
            Print(bag, "Inventário");
            foreach (Container chest in chests) Print(chest.GetInventory(), chest.m_name);
            Console.WriteLine($"  Tocha: {torch.m_nview.GetZDO().GetFloat(ZDOVars.s_fuel):0.0}/{torch.m_maxFuel} de combustível; fornalha: {smelter.GetFuel()} de carvão, {smelter.GetQueueSize()} minérios na fila");
        }
        PrintAll();

        // The loop ends only when ReadLine returns null at end of input.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line == "") continue;
            Console.WriteLine($"> {line}");
            // Find matches a direct child's exact name; the null-conditional turns a missing child
            // into a null button.
            Button button = gui.m_player.Find(line)?.GetComponent<Button>();
            if (button == null)
            {
                Console.WriteLine("  (nenhum botão com esse nome)");
                continue;
            }
            button.onClick.Invoke();
            EngineLoop.Step();
            PrintAll();
        }
    }
}
