/*
 * Tests routing, which sends a bag item to the chest that holds it when the item is shift-clicked,
 * dropped on the open chest or stored with Stack All, and tests marking items with Alt-click.
 * ClickBag holds keys, clicks a bag slot and steps one frame. Other tests click the container grid
 * or its button directly. The last test checks that an emptied open chest is saved and owned once
 * it is closed.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static QuickStack.Tests.World;

namespace QuickStack.Tests
{
    public class RoutingMarkingTests
    {
        /// <summary>
        /// Keys are set before the click so the patched grid sees them. The frame step that follows
        /// lets any work that runs per frame finish.
        /// </summary>
        static void ClickBag(int x, int y, params KeyCode[] held)
        {
            foreach (KeyCode key in held) Input.SetKey(key);
            Gui.m_playerGrid.OnLeftClick(new Vector2i(x, y));
            EngineLoop.Step();
        }

        [Fact]
        public void A_shift_click_sends_a_bag_item_to_the_chest_that_holds_it()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), stone = Item("Stone");
            Put(player.GetInventory(), wood, 20, 0, 1);
            Container open = Chest(2f, (stone, 1)), woodChest = Chest(4f, (wood, 1));
            Gui.Show(open);

            // The open chest holds only stone, so the 20 wood go to the chest at x = 4 that holds
            // wood: 1 + 20 = 21.
            string screen = Capture(() => ClickBag(0, 1, KeyCode.LeftShift));

            Assert.Contains("Roteado para Baú: $item_wood x20", screen);
            Assert.Equal(21, Count(woodChest.GetInventory(), wood));
            Assert.Equal(0, Count(open.GetInventory(), wood) + Count(player.GetInventory(), wood));
        }

        [Fact]
        public void Alt_click_marks_and_unmarks_a_bag_item_and_the_grid_shows_its_queued_icon()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            ItemDrop.ItemData marked = Put(player.GetInventory(), wood, 5, 2, 1), other = Put(player.GetInventory(), wood, 5, 3, 1);
            // The grid element is looked up as y × 8 + x, which assumes a bag 8 slots wide.
            bool Queued(ItemDrop.ItemData item) => Gui.m_playerGrid.m_elements[item.m_gridPos.y * 8 + item.m_gridPos.x].m_queued.enabled;

            // An Alt-click marks the item and shows its queued icon without picking it up or
            // moving it. A second Alt-click unmarks it.
            ClickBag(2, 1, KeyCode.LeftAlt);
            Assert.Equal(new[] { marked }, QuickStackPlugin.MarkedItems);
            Assert.True(Queued(marked));
            Assert.False(Queued(other));
            Assert.Null(Gui.m_dragItem);
            Assert.Equal(new Vector2i(2, 1), marked.m_gridPos);

            ClickBag(2, 1, KeyCode.LeftAlt);
            Assert.Empty(QuickStackPlugin.MarkedItems);
            Assert.False(Queued(marked));

            // While teleporting, an Alt-click does not mark and a plain click does not pick up.
            player.m_teleporting = true;
            ClickBag(3, 1, KeyCode.LeftAlt);
            ClickBag(3, 1);
            Assert.Empty(QuickStackPlugin.MarkedItems);
            Assert.Null(Gui.m_dragItem);
        }

        [Fact]
        public void The_open_chest_keeps_items_it_holds_and_Ctrl_or_the_option_off_leave_the_games_move()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), stone = Item("Stone");
            Inventory bag = player.GetInventory();
            Put(bag, wood, 5, 0, 1);
            Put(bag, stone, 5, 1, 1);
            Put(bag, stone, 5, 2, 1);
            Container open = Chest(2f, (wood, 1)), other = Chest(4f, (wood, 1), (stone, 1));
            Gui.Show(open);

            // The open chest already holds wood, so the wood stays there (1 + 5 = 6) even though
            // the other chest also holds wood.
            ClickBag(0, 1, KeyCode.LeftShift);
            Assert.Equal((6, 1), (Count(open.GetInventory(), wood), Count(other.GetInventory(), wood)));

            // With Ctrl held, the stone stays in the open chest even though the other chest holds
            // stone.
            ClickBag(1, 1, KeyCode.LeftShift, KeyCode.LeftControl);
            Assert.Equal(5, Count(open.GetInventory(), stone));

            // With open-container routing off, the shift-click stone also stays in the open chest,
            // which brings it to 10.
            QuickStackPlugin.EnableOpenContainerRouting.Value = QuickStackPlugin.Toggle.Off;
            ClickBag(2, 1, KeyCode.LeftShift);
            Assert.Equal((10, 1), (Count(open.GetInventory(), stone), Count(other.GetInventory(), stone)));
        }

        [Fact]
        public void A_bag_item_dropped_on_the_open_chest_goes_to_the_better_chest_when_it_all_fits()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Put(player.GetInventory(), wood, 30, 0, 1);
            Container open = Chest(2f), full = Place<Container>("chest", 3f), roomy = Chest(5f, (wood, 1));
            full.m_width = full.m_height = 1;
            Add(full.GetInventory(), wood, 45);
            Gui.Show(open);

            // The first click picks up the 30 wood, and the second drops it on the open chest. The
            // 1x1 chest has room for only 5 of the 30, so all 30 go to the roomy chest, which
            // reaches 31, and the drag is cleared.
            ClickBag(0, 1);
            Assert.Contains("x30", Capture(() => Gui.m_containerGrid.OnLeftClick(new Vector2i(0, 0))));

            Assert.Equal((0, 45, 31), (Count(open.GetInventory(), wood), Count(full.GetInventory(), wood), Count(roomy.GetInventory(), wood)));
            Assert.Empty(player.GetInventory().GetAllItems());
            Assert.False(Gui.m_dragGo);
        }

        [Fact]
        public void Stack_All_routes_each_matching_item_to_its_base_chest_before_the_games_stacking()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), stone = Item("Stone");
            Put(player.GetInventory(), wood, 5, 0, 1);
            Put(player.GetInventory(), stone, 5, 1, 1);
            Container open = Chest(2f, (stone, 1)), woodChest = Chest(4f, (wood, 1));
            Gui.Show(open);

            // The wood goes to the chest that holds wood, and the stone joins the stone in the
            // open chest. Only the 5 routed wood are counted in the message.
            string screen = Capture(Gui.m_stackAllButton.onClick.Invoke);

            Assert.Contains("Roteamento inteligente: 5 itens distribuídos nos baús da base!", screen);
            Assert.Equal((6, 6), (Count(woodChest.GetInventory(), wood), Count(open.GetInventory(), stone)));
            Assert.Empty(player.GetInventory().GetAllItems());
        }

        [Fact]
        public void An_open_chest_left_empty_is_saved_with_ownership_claimed_on_close()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Container open = Chest(2f, (wood, 3));
            // The chest is owned by id 2 before it is opened. A shift-click takes its 3 wood into
            // the bag.
            open.m_nview.GetZDO().m_owner = 2;
            Gui.Show(open);
            Input.SetKey(KeyCode.LeftShift);
            Gui.m_containerGrid.OnLeftClick(new Vector2i(0, 0));
            Assert.Equal(3, Count(player.GetInventory(), wood));

            Gui.CloseContainer();

            Assert.True(open.m_nview.IsOwner());
            // The "never saved" default tells a stored empty item string apart from no stored
            // value.
            Assert.Equal("", open.m_nview.GetZDO().GetString(ZDOVars.s_items, "never saved"));
        }
    }
}
