/*
 * Tests quick stacking, which moves bag items into nearby chests that already hold them or their
 * category, through the "Guardar Tudo" button, DoQuickStack and hotkeys. The tests also cover
 * which items and chests are skipped, partial fits, the highlight shown on a chest that took
 * items, optional refueling, and SmartContainers' category rules. Each test resets the world,
 * places items with Put(inventory, item, stack, x, y) and chests along one axis, and reads counts
 * and captured on-screen text.
 */
using UnityEngine;
using Xunit;
using static QuickStack.Tests.World;
using ItemType = ItemDrop.ItemData.ItemType;

namespace QuickStack.Tests
{
    public class QuickStackTests
    {
        [Fact]
        public void Guardar_Tudo_moves_matching_items_into_nearby_chests()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), stone = Item("Stone");
            Inventory bag = player.GetInventory();
            // Row 0 is the hotbar, so these 7 wood stay while the 20 in row 1 move: 10 + 20 = 30
            // in the chest. The stone stays because the chest only holds wood.
            Put(bag, wood, 7, 0, 0);
            Put(bag, wood, 20, 0, 1);
            Put(bag, stone, 5, 1, 1);
            Container chest = Chest(3f, (wood, 10));

            // Click presses the GUI button with this label. Capture returns the text shown while
            // it runs.
            string screen = Capture(() => Click("Guardar Tudo"));

            Assert.Contains("Quick Stack: guardou 20 itens em 1 baú(s)!", screen);
            Assert.Equal(30, Count(chest.GetInventory(), wood));
            Assert.Equal(7, Count(bag, wood));
            Assert.Equal(5, Count(bag, stone));
        }

        [Fact]
        public void Hotbar_equipped_and_non_stackable_items_stay_unless_their_toggle_is_off()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), axe = Item("Axe", ItemType.Tool, 1), trophy = Item("TrophyDeer", ItemType.Trophy, 1);
            Inventory bag = player.GetInventory();
            ItemDrop.ItemData hotbar = Put(bag, wood, 3, 0, 0);
            Put(bag, wood, 4, 1, 1).m_equipped = true;
            Put(bag, axe, 1, 2, 1);
            Put(bag, trophy, 1, 3, 1);
            Container chest = Chest(3f, (wood, 1), (axe, 1), (trophy, 1));

            // With the defaults, the hotbar wood, the equipped wood and the axe (max stack 1)
            // stay, which leaves 3 items. The trophy, also max stack 1, still moves, so the chest
            // holds 2.
            QuickStackPlugin.DoQuickStack(player);
            Assert.Equal(3, bag.GetAllItems().Count);
            Assert.Equal(2, Count(chest.GetInventory(), trophy));

            // With both toggles off, the hotbar stack and the axe move as well. The equipped 4
            // wood still stay.
            QuickStackPlugin.ProtectHotbar.Value = QuickStackPlugin.Toggle.Off;
            QuickStackPlugin.IgnoreNonStackable.Value = QuickStackPlugin.Toggle.Off;
            QuickStackPlugin.DoQuickStack(player);
            Assert.DoesNotContain(hotbar, bag.GetAllItems());
            Assert.Equal(0, Count(bag, axe));
            Assert.Equal(4, Count(bag, wood));
        }

        [Fact]
        public void Items_in_extra_slots_and_quest_items_are_never_moved()
        {
            Reset();
            // In this 8x5 bag the item at row 4 counts as an extra slot and is ignored, as is the
            // quest item. A plain item at row 3 is not ignored.
            var wideBag = new Inventory("bag", 8, 5);
            ItemDrop.ItemData extra = Put(wideBag, Item("Wood"), 1, 2, 4), quest = Put(wideBag, Item("Key"), 1, 2, 2), plain = Put(wideBag, Item("Stone"), 1, 2, 3);
            quest.m_shared.m_questItem = true;
            Assert.True(SmartContainers.ShouldIgnoreItem(extra, wideBag));
            Assert.True(SmartContainers.ShouldIgnoreItem(quest, wideBag));
            Assert.False(SmartContainers.ShouldIgnoreItem(plain, wideBag));
        }

        [Fact]
        public void Chests_that_must_not_be_used_are_skipped()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Put(player.GetInventory(), wood, 20, 0, 1);
            // Each of these chests is skipped for a different reason. One is 400 units away, past
            // the default range of 150. Others have a TombStone component, a tombstone clone name,
            // a private creator 2, or an in-use flag.
            Chest(400f, (wood, 1));
            Chest(2f, (wood, 1)).gameObject.AddComponent<TombStone>();
            Chest(2f, (wood, 1)).name = "Player_tombstone(Clone)";
            Container mine = Chest(2f, (wood, 1));
            mine.m_privateChest = true;
            mine.m_creator = 2;
            Chest(2f, (wood, 1)).SetInUse(true);
            // This chest sits inside a guard stone's 5-unit radius, so it gets nothing and keeps
            // its 1 wood.
            Container warded = Chest(30f, (wood, 1));
            Place<PrivateArea>("guard_stone", 30f).m_radius = 5f;
            Container destroyed = Chest(2f, (wood, 1));
            // A destroyed chest must not be found either.
            Object.Destroy(destroyed.gameObject);

            Assert.Contains("Nenhum baú próximo encontrado", Capture(() => QuickStackPlugin.DoQuickStack(player)));

            // An empty chest is found but holds nothing matching, which gives a different message.
            Chest(2f);
            Assert.Contains("Quick Stack: nenhum item correspondente para guardar", Capture(() => QuickStackPlugin.DoQuickStack(player)));

            Container open = Chest(5f, (wood, 1));
            // The chest shown in the GUI is still used and takes all 20 wood.
            Gui.Show(open);
            QuickStackPlugin.DoQuickStack(player);
            Assert.Equal(21, Count(open.GetInventory(), wood));
            Assert.Equal(1, Count(warded.GetInventory(), wood));
        }

        [Fact]
        public void A_partial_fit_moves_and_counts_what_fits()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            ItemDrop.ItemData bagWood = Put(player.GetInventory(), wood, 20, 0, 1);
            // A 1x1 chest holding 45 wood, with a max stack of 50, has room for 5. The bag goes
            // from 20 to 15 and the message counts only the 5.
            Container chest = Place<Container>("chest", 2f);
            chest.m_width = chest.m_height = 1;
            Add(chest.GetInventory(), wood, 45);

            Assert.Contains("guardou 5 itens em 1 baú(s)", Capture(() => QuickStackPlugin.DoQuickStack(player)));
            Assert.Equal(15, bagWood.m_stack);
            Assert.Equal(50, Count(chest.GetInventory(), wood));
        }

        [Fact]
        public void Smart_grouping_sends_an_item_to_a_chest_of_its_category()
        {
            Player player = Reset();
            ItemDrop stone = Item("Stone"), flint = Item("Flint");
            Put(player.GetInventory(), flint, 4, 0, 1);
            Container chest = Chest(2f, (stone, 1));

            // Flint only goes to a chest holding stone when smart grouping is on, since the chest
            // holds no flint itself.
            QuickStackPlugin.EnableSmartGrouping.Value = QuickStackPlugin.Toggle.Off;
            QuickStackPlugin.DoQuickStack(player);
            Assert.Equal(0, Count(chest.GetInventory(), flint));

            QuickStackPlugin.EnableSmartGrouping.Value = QuickStackPlugin.Toggle.On;
            QuickStackPlugin.DoQuickStack(player);
            Assert.Equal(4, Count(chest.GetInventory(), flint));
        }

        [Fact]
        public void A_chest_that_took_items_glows_and_returns_to_its_own_look()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Put(player.GetInventory(), wood, 9, 0, 1);
            Container chest = Chest(2f, (wood, 1));
            Material material = chest.GetComponent<MeshRenderer>().materials[0];
            // A duration of 1 s: the light and emission stay on after 40 × 0.02 = 0.8 s. After 0.5
            // s more and one further step they are off, and the emission color is back to black.
            QuickStackPlugin.HighlightDuration.Value = 1f;

            Assert.Contains("+9", Capture(() => QuickStackPlugin.DoQuickStack(player)));
            Light light = chest.GetComponentInChildren<Light>();
            Assert.True(light.enabled && light.intensity > 0f);
            Assert.True(material.IsKeywordEnabled("_EMISSION"));
            // Emission names the material's emission color property, defined in World.
            Assert.NotEqual(Color.black, material.GetColor(Emission));

            for (int frame = 0; frame < 40; frame++) EngineLoop.Step(0.02f);
            Assert.True(light.enabled);
            EngineLoop.Step(0.5f);
            EngineLoop.Step();
            Assert.False(light.enabled);
            Assert.False(material.IsKeywordEnabled("_EMISSION"));
            Assert.Equal(Color.black, material.GetColor(Emission));
        }

        [Fact]
        public void Quick_stack_refuels_the_base_only_when_RefuelOnQuickStack_is_on()
        {
            Player player = Reset();
            ItemDrop resin = Item("Resin");
            // The chest's resin can fuel the torch up to its m_maxFuel of 4. Fuel stays at 0 while
            // RefuelOnQuickStack is off, which is the default.
            Chest(2f, (resin, 10));
            Fireplace torch = Place<Fireplace>("piece_groundtorch", 3f);
            torch.m_fuelItem = resin;
            torch.m_maxFuel = 4f;

            string screen = Capture(() => QuickStackPlugin.DoQuickStack(player));
            Assert.Equal(0f, torch.m_nview.GetZDO().GetFloat(ZDOVars.s_fuel));
            Assert.DoesNotContain("abastecid", screen);

            QuickStackPlugin.RefuelOnQuickStack.Value = QuickStackPlugin.Toggle.On;
            QuickStackPlugin.DoQuickStack(player);
            Assert.Equal(4f, torch.m_nview.GetZDO().GetFloat(ZDOVars.s_fuel));
        }

        [Fact]
        public void Hotkeys_run_what_their_buttons_run_unless_the_chat_is_open()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Put(player.GetInventory(), wood, 5, 3, 2);
            Container chest = Chest(2f, (wood, 1));
            QuickStackPlugin.QuickStackKey.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.Q);
            QuickStackPlugin.SortKey.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.R);
            QuickStackPlugin.AutoFuelKey.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.F);

            // The sort key moves wood from (3,2) to (0,1), the first slot after the hotbar row.
            Input.SetKey(KeyCode.R);
            EngineLoop.Step();
            Assert.Equal(new Vector2i(0, 1), player.GetInventory().GetItem("$item_wood").m_gridPos);

            // While the chat window is visible the quick stack key does nothing. Once it is
            // closed, the 5 wood move and the chest reaches 6.
            Chat.instance.m_chatWindowVisible = true;
            Input.SetKey(KeyCode.Q);
            EngineLoop.Step();
            Assert.Equal(1, Count(chest.GetInventory(), wood));

            Chat.instance.m_chatWindowVisible = false;
            Input.SetKey(KeyCode.Q);
            EngineLoop.Step();
            Assert.Equal(6, Count(chest.GetInventory(), wood));

            // With no torches or furnaces placed, the fuel key reports that all are already
            // fueled.
            Input.SetKey(KeyCode.F);
            Assert.Contains("Todas as tochas e fornalhas já estão abastecidas", Capture(() => EngineLoop.Step()));
        }

        [Fact]
        public void Categories_are_tested_in_a_fixed_order_and_the_first_match_wins()
        {
            Reset();
            // Each item is built with the given type, which defaults to Material.
            ItemDrop.ItemData Data(string prefab, ItemType type = ItemType.Material) => Item(prefab, type).m_itemData;
            ItemDrop.ItemData mead = Data("MeadHoney"), valuable = Data("Driftwood"), localized = Data("Thing"), coal = Data("Coal"), food = Data("Sausage", ItemType.Consumable);
            valuable.m_shared.m_value = 5;
            Localization.instance.m_words["item_thing"] = "Troféu estranho";

            // Two rules can match in several of these cases, and the first one tested wins. Stone
            // typed as a trophy is a Trophies item rather than StonesAndBuilding. An item whose
            // localized name contains "Troféu" is a trophy. Driftwood with a value of 5 is
            // Valuables, and Coal falls under Wood.
            Assert.Equal(ItemCategory.Trophies, SmartContainers.GetItemCategory(Data("Stone", ItemType.Trophy)));
            Assert.Equal(ItemCategory.Trophies, SmartContainers.GetItemCategory(localized));
            Assert.Equal(ItemCategory.Ammo, SmartContainers.GetItemCategory(Data("ArrowWood")));
            Assert.Equal(ItemCategory.PotionsAndMead, SmartContainers.GetItemCategory(mead));
            Assert.Equal(ItemCategory.Valuables, SmartContainers.GetItemCategory(valuable));
            Assert.Equal(ItemCategory.Wood, SmartContainers.GetItemCategory(coal));
            Assert.Equal(ItemCategory.OresAndMetals, SmartContainers.GetItemCategory(Data("TinOre")));
            Assert.Equal(ItemCategory.SeedsAndCrops, SmartContainers.GetItemCategory(Data("CarrotSeeds")));
            Assert.Equal(ItemCategory.MagicAndEitr, SmartContainers.GetItemCategory(Data("Guck")));
            Assert.Equal(ItemCategory.FoodAndCooking, SmartContainers.GetItemCategory(food));
            Assert.Equal(ItemCategory.StonesAndBuilding, SmartContainers.GetItemCategory(Data("Flint")));
            Assert.Equal(ItemCategory.CreatureMaterials, SmartContainers.GetItemCategory(Data("DeerHide")));
            Assert.Equal(ItemCategory.None, SmartContainers.GetItemCategory(Data("Chain")));
        }
    }
}
