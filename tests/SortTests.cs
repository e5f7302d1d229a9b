/*
 * Tests bag and chest sorting through the "Organizar" button and InventorySort.Sort. Items are
 * ordered by category, then localized name, then higher quality, then larger stack. Equal stacks
 * merge up to their max stack, and for the bag the hotbar row and equipped items stay put. Layout
 * flattens an inventory into one comparable string.
 */
using System.Linq;
using Xunit;
using static QuickStack.Tests.World;
using ItemType = ItemDrop.ItemData.ItemType;

namespace QuickStack.Tests
{
    public class SortTests
    {
        /// <summary>
        /// Lists items row by row as "(x,y)" + name + stack. Substring(6) drops the "$item_"
        /// prefix, so "$item_wood" becomes "wood".
        /// </summary>
        static string Layout(Inventory inventory) => string.Join(" ", inventory.GetAllItems()
            .OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(i => $"{i.m_gridPos}{i.m_shared.m_name.Substring(6)}{i.m_stack}"));

        [Fact]
        public void Organizar_sorts_the_bag_in_place_keeping_the_hotbar_and_equipped_items()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), stone = Item("Stone"), berries = Item("Berries", ItemType.Consumable), sword = Item("Sword", ItemType.OneHandedWeapon, 1);
            Inventory bag = player.GetInventory();
            Put(bag, stone, 5, 1, 0);
            Put(bag, wood, 30, 0, 1);
            Put(bag, stone, 10, 3, 1);
            Put(bag, sword, 1, 1, 2).m_equipped = true;
            Put(bag, wood, 40, 5, 2);
            Put(bag, berries, 3, 7, 3);

            // The hotbar stone at (1,0) and the equipped sword at (1,2) stay put. The rest fill
            // row 1 in order, and 30 + 40 wood become 50 + 20.
            Click("Organizar");

            Assert.Equal("(1,0)stone5 (0,1)berries3 (1,1)stone10 (2,1)wood50 (3,1)wood20 (1,2)sword1", Layout(bag));
        }

        [Fact]
        public void Stacks_merge_by_name_quality_and_variant_and_Changed_is_raised_once()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), cape = Item("Cape", ItemType.Shoulder, 10);
            Inventory bag = player.GetInventory();
            Put(bag, wood, 30, 0, 1);
            Put(bag, wood, 40, 1, 1);
            Put(bag, wood, 5, 2, 1).m_quality = 2;
            Put(bag, cape, 2, 3, 1);
            Put(bag, cape, 2, 4, 1).m_variant = 1;
            int changed = 0;
            bag.m_onChanged += () => changed++;

            // Wood of quality 2 and capes of different variants are not merged. The bag's change
            // event still fires only once for the whole sort.
            InventorySort.Sort(bag, true);

            Assert.Equal("(0,1)cape2 (1,1)cape2 (2,1)wood5 (3,1)wood50 (4,1)wood20", Layout(bag));
            Assert.Equal(1, changed);
        }

        [Fact]
        public void Order_is_category_then_localized_name_then_higher_quality_then_larger_stack()
        {
            Player player = Reset();
            ItemDrop zinc = Item("Zinc", ItemType.Material, 10), alder = Item("Alder"), trophy = Item("Trophy", ItemType.Trophy), helmet = Item("Helmet", ItemType.Helmet, 1), misc = Item("Misc", ItemType.Misc);
            Localization.instance.m_words["item_zinc"] = "Aço";
            Localization.instance.m_words["item_alder"] = "Bétula";
            Inventory bag = player.GetInventory();
            Put(bag, misc, 1, 0, 1);
            Put(bag, trophy, 1, 1, 1);
            Put(bag, alder, 2, 2, 1);
            Put(bag, zinc, 3, 3, 1);
            Put(bag, zinc, 9, 4, 1);
            Put(bag, zinc, 1, 5, 1).m_quality = 3;
            Put(bag, helmet, 1, 6, 1);

            // With the hotbar unprotected, sorting starts at (0,0). Zinc ("Aço") comes before
            // alder ("Bétula") by localized name, the quality 3 zinc comes first, and 3 + 9 zinc
            // split into 10 + 2 at max stack 10.
            QuickStackPlugin.ProtectHotbar.Value = QuickStackPlugin.Toggle.Off;
            Click("Organizar");

            Assert.Equal("(0,0)helmet1 (1,0)zinc1 (2,0)zinc10 (3,0)zinc2 (4,0)alder2 (5,0)trophy1 (6,0)misc1", Layout(bag));
        }

        [Fact]
        public void The_open_chest_is_sorted_by_its_own_size_with_no_row_kept()
        {
            Reset();
            ItemDrop wood = Item("Wood"), stone = Item("Stone"), flint = Item("Flint");
            Container chest = Place<Container>("chest", 2f);
            // The chest is 2 wide, so the third item wraps to row 1. Row 0 is not held back as it
            // is in the bag.
            chest.m_width = 2;
            Inventory inventory = chest.GetInventory();
            Put(inventory, wood, 1, 1, 1);
            Put(inventory, stone, 1, 0, 1);
            Put(inventory, flint, 1, 1, 0);
            Gui.Show(chest);

            Click("Organizar");

            Assert.Equal("(0,0)flint1 (1,0)stone1 (0,1)wood1", Layout(inventory));
        }
    }
}
