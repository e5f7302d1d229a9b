/*
 * Tests the base auto-fuel feature in a world built in memory: each test calls Reset, places
 * chests, fireplaces, smelters or an oven along x, runs BaseAutoFuel or clicks the fire button,
 * then checks the fuel and queue kept in each device's networked data, the items left in chests
 * and bag, and the text printed. Most devices stand at x = 3 or 4, beside a chest at x = 2. Config
 * toggles are switched inside a test to check what each one turns off.
 */
using UnityEngine;
using Xunit;
using static QuickStack.Tests.World;

namespace QuickStack.Tests
{
    public class AutoFuelTests
    {
        /// <summary>
        /// A device whose fuel was never written reads as 0, the default of GetFloat.
        /// </summary>
        static float Fuel(ZNetView nview) => nview.GetZDO().GetFloat(ZDOVars.s_fuel);

        /// <summary>
        /// Writes the starting fuel straight into the networked data, so a test can begin from a
        /// part-filled fire such as 2.4 of 6.
        /// </summary>
        static Fireplace Fire(string name, ItemDrop fuel, float x, float maxFuel = 6f, float fuelNow = 0f)
        {
            Fireplace fire = Place<Fireplace>(name, x);
            fire.m_fuelItem = fuel;
            fire.m_maxFuel = maxFuel;
            fire.m_nview.GetZDO().Set(ZDOVars.s_fuel, fuelNow);
            return fire;
        }

        static Smelter Smelter(string name, ItemDrop fuel, params ItemDrop[] ores)
        {
            Smelter smelter = Place<Smelter>(name, 4f);
            smelter.m_fuelItem = fuel;
            // Conversions keep the order given, which decides the ore chosen for a smelter with an
            // empty queue.
            foreach (ItemDrop ore in ores) smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = ore });
            return smelter;
        }

        [Fact]
        public void The_fire_button_fills_the_torch_and_the_smelter_from_the_chest()
        {
            Reset();
            ItemDrop resin = Item("Resin"), coal = Item("Coal"), ore = Item("CopperOre");
            Container chest = Chest(2f, (resin, 20), (coal, 30), (ore, 15));
            Fireplace torch = Fire("piece_groundtorch", resin, 3f, 6f, 2.4f);
            Smelter smelter = Smelter("smelter", coal, ore);

            // The torch holds 2.4 of 6, so whole units give it 3 resin (5.4; a fourth would pass
            // 6), leaving 17 of 20; the smelter is expected to take 20 coal and 10 ore, leaving 10
            // and 5.
            string screen = Capture(() => Click("🔥"));

            Assert.Contains("🔥 Base abastecida: 1 tochas/fogueiras (3 comb.), 1 fornalhas (20 comb., 10 minérios)", screen);
            Assert.Equal(5.4f, Fuel(torch.m_nview), 3);
            Assert.Equal(20f, smelter.GetFuel());
            Assert.Equal(10, smelter.GetQueueSize());
            Assert.Equal((17, 10, 5), (Count(chest.GetInventory(), resin), Count(chest.GetInventory(), coal), Count(chest.GetInventory(), ore)));
        }

        [Fact]
        public void Torches_are_told_apart_by_name_or_resin_fuel_and_each_call_fills_its_own_kind()
        {
            Player player = Reset();
            ItemDrop resin = Item("Resin"), wood = Item("Wood");
            Chest(2f, (resin, 50), (wood, 50));
            // The wall torch counts as a torch by its name and the fancy fire pit by its resin
            // fuel; the plain wood fire pit is neither.
            Fireplace sconce = Fire("piece_walltorch", wood, 3f), resinFire = Fire("piece_firepit_fancy", resin, 3f), campfire = Fire("fire_pit", wood, 3f);

            Assert.True(BaseAutoFuel.IsTorch(sconce));
            Assert.True(BaseAutoFuel.IsTorch(resinFire));
            Assert.False(BaseAutoFuel.IsTorch(campfire));

            BaseAutoFuel.RefuelTorchesOnly(player);
            Assert.Equal((6f, 6f, 0f), (Fuel(sconce.m_nview), Fuel(resinFire.m_nview), Fuel(campfire.m_nview)));

            // Emptying the sconce again shows that the furnace-and-fire call passes over torches
            // even when they have room.
            sconce.m_nview.GetZDO().Set(ZDOVars.s_fuel, 0f);
            BaseAutoFuel.RefuelFurnacesAndFires(player);
            Assert.Equal((0f, 6f), (Fuel(sconce.m_nview), Fuel(campfire.m_nview)));
        }

        [Fact]
        public void Fireplaces_get_whole_units_and_those_that_cannot_take_fuel_are_left_alone()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Container chest = Chest(2f, (wood, 50));
            Fireplace partial = Fire("fire_pit", wood, 3f, 6f, 2.4f);
            Fireplace noRefill = Fire("fire_pit", wood, 3f), infinite = Fire("fire_pit", wood, 3f), noFuelItem = Fire("fire_pit", null, 3f);
            // x = 400 lies far from the chest, and the fire at 60 sits on a guard stone whose
            // m_localPlayerPermitted is left false, so its access check fails.
            Fireplace far = Fire("fire_pit", wood, 400f), warded = Fire("fire_pit", wood, 60f);
            noRefill.m_canRefill = false;
            infinite.m_infiniteFuel = true;
            Place<PrivateArea>("guard_stone", 60f);

            BaseAutoFuel.RefuelAll(player, false);

            Assert.Equal(5.4f, Fuel(partial.m_nview), 3);
            // Only the partial fire took wood: 3 units, so 50 - 3 = 47 remain.
            Assert.Equal(47, Count(chest.GetInventory(), wood));
            foreach (Fireplace untouched in new[] { noRefill, infinite, noFuelItem, far, warded })
                Assert.Equal(0f, Fuel(untouched.m_nview));
        }

        [Fact]
        public void Ore_follows_the_queue_else_the_first_conversion_found_and_kilns_take_only_wood()
        {
            Player player = Reset();
            ItemDrop coal = Item("Coal"), copper = Item("CopperOre"), iron = Item("IronOre"), wood = Item("Wood"), fineWood = Item("FineWood"), tin = Item("TinOre");
            Chest(2f, (copper, 5), (iron, 5), (wood, 5), (fineWood, 5));
            Smelter queued = Smelter("smelter", coal, copper, iron);
            // The queue already holds one IronOre, so the chest's five iron make it six and the
            // copper is left for the blast furnace.
            queued.m_nview.GetZDO().Set(ZDOVars.s_queued, "IronOre");
            // No chest holds tin, so copper, the first conversion the chests can supply, is
            // expected.
            Smelter empty = Smelter("blastfurnace", coal, tin, copper, iron);
            Smelter kiln = Smelter("charcoal_kiln", wood, fineWood, wood);
            // The kiln lists FineWood and Wood, yet only the five Wood are expected in its queue.
            kiln.m_maxFuel = 0;

            BaseAutoFuel.RefuelAll(player, false);

            Assert.Equal("IronOre,IronOre,IronOre,IronOre,IronOre,IronOre", queued.m_nview.GetZDO().GetString(ZDOVars.s_queued));
            Assert.Equal("CopperOre,CopperOre,CopperOre,CopperOre,CopperOre", empty.m_nview.GetZDO().GetString(ZDOVars.s_queued));
            Assert.Equal("Wood,Wood,Wood,Wood,Wood", kiln.m_nview.GetZDO().GetString(ZDOVars.s_queued));

            Smelter off = Smelter("smelter", coal, tin);
            Place<Container>("chest", 2f).GetInventory().AddItem(tin.m_itemData.Clone());
            QuickStackPlugin.EnableAutoLoadOre.Value = QuickStackPlugin.Toggle.Off;
            // Advances the clock one second before the run with the ore toggle off; the new
            // smelter then gets no tin though a chest holds one.
            EngineLoop.Step(1f);
            BaseAutoFuel.RefuelAll(player, false);
            Assert.Equal(0, off.GetQueueSize());
        }

        [Fact]
        public void The_bag_is_used_after_the_chests_only_when_allowed_and_never_its_hotbar()
        {
            Player player = Reset();
            ItemDrop resin = Item("Resin");
            Container chest = Chest(2f, (resin, 2));
            Inventory bag = player.GetInventory();
            Put(bag, resin, 5, 0, 0);
            Put(bag, resin, 1, 0, 1);
            Fireplace torch = Fire("piece_groundtorch", resin, 3f, 6f);

            BaseAutoFuel.RefuelAll(player, false);
            // By default only the chest's 2 resin arrive and the bag's 6 are kept.
            Assert.Equal(2f, Fuel(torch.m_nview));
            Assert.Equal(6, Count(bag, resin));

            QuickStackPlugin.AutoFuelUsePlayerInventory.Value = QuickStackPlugin.Toggle.On;
            // With the bag allowed the torch takes just one more unit though it has room for 4:
            // the stack of 5 put first stays, the single unit put second is used.
            BaseAutoFuel.RefuelAll(player, false);
            Assert.Equal(3f, Fuel(torch.m_nview));
            Assert.Equal(5, Count(bag, resin));
            Assert.Empty(chest.GetInventory().GetAllItems());
        }

        [Fact]
        public void Toggles_choose_the_devices_and_each_chest_used_is_saved_once()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood");
            Container chest = Chest(2f, (wood, 50));
            Fireplace fire = Fire("fire_pit", wood, 3f);
            CookingStation oven = Place<CookingStation>("piece_oven", 3f);
            oven.m_useFuel = true;
            oven.m_fuelItem = wood;
            // ZDO.Set raises the revision on each write, so a rise of exactly one means the chest
            // was saved once.
            uint revision = chest.m_nview.GetZDO().DataRevision;

            QuickStackPlugin.EnableAutoFuelFireplaces.Value = QuickStackPlugin.Toggle.Off;
            Assert.Contains("1 fornos (10 lenhas)", Capture(() => BaseAutoFuel.RefuelAll(player, false)));
            Assert.Equal((0f, 10f), (Fuel(fire.m_nview), oven.GetFuel()));
            Assert.Equal(revision + 1, chest.m_nview.GetZDO().DataRevision);

            oven.m_nview.GetZDO().Set(ZDOVars.s_fuel, 0f);
            QuickStackPlugin.EnableAutoFuelFireplaces.Value = QuickStackPlugin.Toggle.On;
            // With smelters off the oven stays empty too, while the fire fills to 6.
            QuickStackPlugin.EnableAutoFuelSmelters.Value = QuickStackPlugin.Toggle.Off;
            BaseAutoFuel.RefuelAll(player, false);
            Assert.Equal((6f, 0f), (Fuel(fire.m_nview), oven.GetFuel()));
        }

        [Fact]
        public void With_nothing_to_fill_the_idle_message_shows_unless_silent()
        {
            Player player = Reset();
            // A silent run with nothing to fill prints nothing; the torches-only call has its own
            // idle line.
            Assert.Equal("", Capture(() => BaseAutoFuel.RefuelAll(player, true)));
            Assert.Contains("🔥 Todas as tochas e fornalhas já estão abastecidas!", Capture(() => BaseAutoFuel.RefuelAll(player, false)));
            Assert.Contains("Todas as tochas e arandelas já estão cheias e acesas!", Capture(() => BaseAutoFuel.RefuelTorchesOnly(player)));
        }
    }
}
