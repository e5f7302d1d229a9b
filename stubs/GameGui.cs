// Stand-in for the game's inventory screen (InventoryGui, InventoryGrid, UITooltip, GuiBar): the
// player's panel with its grid, the open chest's grid, drag and drop, Stack All, the crafting panel's
// requirement list and crafting. The host drives it as a user does: Show, a click on a grid cell
// (OnLeftClick), a button's onClick, CloseContainer; each frame (Update) redraws the grids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITooltip : MonoBehaviour { }

public class GuiBar : MonoBehaviour { }

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move }

    public class Element
    {
        public Vector2i m_pos;
        public Image m_queued;
    }

    public Inventory m_inventory;
    public List<Element> m_elements = new List<Element>();
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;

    public Inventory GetInventory() => m_inventory;

    /// <summary>A left click on a cell: with shift held it is a move, else a select.</summary>
    public void OnLeftClick(Vector2i pos)
    {
        Modifier mod = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? Modifier.Move : Modifier.Select;
        m_onSelected(this, m_inventory.GetItemAt(pos.x, pos.y), pos, mod);
    }

    /// <summary>Redraws the grid: one element per cell (index y * width + x), every queued icon off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int width = m_inventory.GetWidth();
        while (m_elements.Count < width * m_inventory.GetHeight())
        {
            var icon = new GameObject("queued", typeof(Image));
            icon.transform.SetParent(transform, false);
            m_elements.Add(new Element { m_pos = new Vector2i(m_elements.Count % width, m_elements.Count / width), m_queued = icon.GetComponent<Image>() });
        }
        foreach (Element element in m_elements) element.m_queued.enabled = false;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_player;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public GameObject[] m_recipeRequirementList;
    public Button m_stackAllButton;
    public EffectList m_moveItemEffects = new EffectList();

    public Container m_currentContainer;
    public GameObject m_dragGo;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;

    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public bool m_multiCrafting;
    public int m_multiCraftAmount = 1;

    GameObject Child(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(transform, false);
        return go;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        m_player = (RectTransform)Child("Player", typeof(RectTransform)).transform;
        m_playerGrid = Child("PlayerGrid").AddComponent<InventoryGrid>();
        m_containerGrid = Child("Container").AddComponent<InventoryGrid>();
        m_playerGrid.m_onSelected = m_containerGrid.m_onSelected = OnSelectedItem;
        m_stackAllButton = Child("StackAll", typeof(Button)).GetComponent<Button>();
        m_stackAllButton.onClick.AddListener(OnStackAll);
        m_recipeRequirementList = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject element = Child("req" + i);
            new GameObject("res_amount", typeof(TextMeshProUGUI)).transform.SetParent(element.transform, false);
            return element;
        }).ToArray();
    }

    /// <summary>Opens the inventory screen, with the chest's grid beside the bag when a chest is given.</summary>
    public void Show(Container container)
    {
        m_playerGrid.m_inventory = Player.m_localPlayer.GetInventory();
        m_currentContainer = container;
        if (container == null) return;
        container.SetInUse(true);
        m_containerGrid.m_inventory = container.GetInventory();
    }

    void Update()
    {
        if (m_playerGrid.m_inventory != null) m_playerGrid.UpdateGui(Player.m_localPlayer, m_dragItem);
        if (m_currentContainer != null) m_containerGrid.UpdateGui(Player.m_localPlayer, m_dragItem);
        if (m_craftRecipe != null) SetupRequirementList();
    }

    static void MoveItem(Inventory from, Inventory to, ItemDrop.ItemData item)
    {
        if (to.AddItem(item) || item.m_stack <= 0) from.RemoveItem(item);
    }

    /// <summary>A click on a grid cell: drops the dragged item there, moves the item to the other side
    /// (Move), or picks it up to drag.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        if (m_dragGo)
        {
            Inventory to = grid.GetInventory();
            if (to == m_dragInventory && item == null) m_dragItem.m_gridPos = pos;
            else if (to != m_dragInventory && to.AddItem(m_dragItem, m_dragAmount, pos.x, pos.y)) m_dragInventory.RemoveItem(m_dragItem, m_dragAmount);
            SetupDragItem(null, null, 1);
        }
        else if (item != null && mod == InventoryGrid.Modifier.Move)
        {
            Inventory to = grid == m_playerGrid ? m_currentContainer?.GetInventory() : Player.m_localPlayer.GetInventory();
            if (to != null) MoveItem(grid.GetInventory(), to, item);
        }
        else if (item != null)
        {
            SetupDragItem(item, grid.GetInventory(), item.m_stack);
        }
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo) Destroy(m_dragGo);
        m_dragGo = item == null ? null : new GameObject("drag_item");
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }

    /// <summary>Redraws the crafting panel; its list is drawn from the selected recipe each frame.</summary>
    public void UpdateCraftingPanel(bool focusView = false) { }

    /// <summary>The "Stack All" button: every bag item that the open chest already holds goes into it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnStackAll()
    {
        if (m_currentContainer == null) return;
        Inventory bag = Player.m_localPlayer.GetInventory(), chest = m_currentContainer.GetInventory();
        foreach (ItemDrop.ItemData item in bag.GetAllItems().ToList())
            if (!item.m_equipped && chest.ContainsItemByName(item.m_shared.m_name)) MoveItem(bag, chest, item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseContainer()
    {
        if (m_currentContainer != null) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        m_containerGrid.m_inventory = null;
    }

    /// <summary>Selects a recipe at the current station: its requirements show in the list.</summary>
    public void SetRecipe(Recipe recipe, ItemDrop.ItemData upgradeItem = null)
    {
        m_craftRecipe = recipe;
        m_craftUpgradeItem = upgradeItem;
        SetupRequirementList();
    }

    void SetupRequirementList()
    {
        int quality = m_craftUpgradeItem == null ? 1 : m_craftUpgradeItem.m_quality + 1;
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            GameObject element = m_recipeRequirementList[i];
            bool shown = i < m_craftRecipe.m_resources.Length && SetupRequirement(element.transform, m_craftRecipe.m_resources[i], Player.m_localPlayer, true, quality, m_multiCrafting ? m_multiCraftAmount : 1);
            if (!shown) element.transform.Find("res_amount").GetComponent<TMP_Text>().text = "";
        }
    }

    /// <summary>Shows one requirement: the bag's count over the amount needed, red while short.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier)
    {
        int needed = req.GetAmount(quality) * craftMultiplier;
        if (!req.m_resItem || needed <= 0) return false;
        int have = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name);
        TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        amount.text = $"{have}/{needed}";
        amount.color = have < needed ? Color.red : Color.white;
        return true;
    }

    /// <summary>Crafts the selected recipe: checks it, takes the ingredients from the bag and adds the
    /// product (or raises the upgraded item's quality).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void DoCrafting(Player player)
    {
        if (m_craftRecipe == null) return;
        int quality = m_craftUpgradeItem == null ? 1 : m_craftUpgradeItem.m_quality + 1;
        int multiplier = m_multiCrafting ? m_multiCraftAmount : 1;
        Inventory bag = player.GetInventory();
        if (!player.HaveRequirementItems(m_craftRecipe, false, quality, multiplier))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        if (m_craftRecipe.m_requireOnlyOneIngredient)
        {
            ItemDrop.ItemData ingredient = player.GetFirstRequiredItem(bag, m_craftRecipe, quality, out int amount, out int extraAmount, multiplier);
            if (ingredient != null) bag.RemoveItem(ingredient, amount);
        }
        else player.ConsumeResources(m_craftRecipe.m_resources, quality, -1, multiplier);

        if (m_craftUpgradeItem != null) m_craftUpgradeItem.m_quality = quality;
        else
        {
            ItemDrop.ItemData product = m_craftRecipe.m_item.m_itemData.Clone();
            product.m_stack = m_craftRecipe.m_amount * multiplier;
            bag.AddItem(product);
        }
    }

    /// <summary>The crafting panel's craft button.</summary>
    public void OnCraftPressed() => DoCrafting(Player.m_localPlayer);
}
