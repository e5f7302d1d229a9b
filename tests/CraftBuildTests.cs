/*
 * Tests that crafting and building count and consume materials from the player's bag and from
 * nearby chests, through the crafting GUI and the Player requirement checks. Each test starts from
 * World.Reset, places a workbench and chests at distances along one axis, then drives Gui or
 * Player calls and checks item counts. The helpers build requirements, register a known workbench
 * and read a requirement row's amount label. Several tests flip global keys or plugin toggles
 * partway through, so later assertions depend on the earlier steps.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static QuickStack.Tests.World;
using Mode = Player.RequirementMode;

namespace QuickStack.Tests
{
    public class CraftBuildTests
    {
        /// <summary>
        /// Sets m_amount and m_amountPerLevel to the same value, so one count serves both a first
        /// craft and an upgrade step. With upgrade set, the requirement is marked as an upgrader
        /// resource, and in the upgrade test it is only taken when the station upgrades.
        /// </summary>
        static Piece.Requirement Needs(ItemDrop item, int amount, bool upgrade = false) =>
            new Piece.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = amount, m_upgraderResource = upgrade };

        /// <summary>
        /// Adds the station's name to m_knownStations so the player counts it as known. The
        /// build-check test clears that map to undo this, and places the bench at x = 100 to put it
        /// out of reach.
        /// </summary>
        static CraftingStation Workbench(Player player, float x = 1f)
        {
            CraftingStation station = Place<CraftingStation>("piece_workbench", x);
            station.m_name = "$piece_workbench";
            player.m_knownStations[station.m_name] = 1;
            return station;
        }

        /// <summary>
        /// Reads the "res_amount" label of requirement row index, whose text has the form
        /// have/need, for example "17/10".
        /// </summary>
        static TMP_Text Shown(int index) => Gui.m_recipeRequirementList[index].transform.Find("res_amount").GetComponent<TMP_Text>();

        [Fact]
        public void Crafting_takes_from_the_bag_first_then_the_nearest_chest()
        {
            Player player = Reset();
            player.m_currentStation = Workbench(player);
            ItemDrop wood = Item("Wood"), club = Item("Club", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
            Put(player.GetInventory(), wood, 4, 0, 1);
            // The bag holds 4, the near chest 3 and the far chest 10, so 17 are shown. A craft of
            // 10 takes 4 from the bag, then 3 from the near chest, then 3 from the far chest,
            // which leaves 7 there.
            Container near = Chest(2f, (wood, 3)), far = Chest(5f, (wood, 10));
            // The near chest's ZDO revision must rise by exactly one, so its emptied contents are
            // written once.
            uint saved = near.m_nview.GetZDO().DataRevision;

            Gui.SetRecipe(new Recipe { m_item = club, m_resources = new[] { Needs(wood, 10) } });
            Assert.Equal("17/10", Shown(0).text);
            Gui.OnCraftPressed();

            Assert.Equal(1, Count(player.GetInventory(), club));
            Assert.Equal((0, 0, 7), (Count(player.GetInventory(), wood), Count(near.GetInventory(), wood), Count(far.GetInventory(), wood)));
            Assert.Equal(saved + 1, near.m_nview.GetZDO().DataRevision);
            // The far chest, which gave wood, gets a ContainerHighlight component.
            Assert.NotNull(far.GetComponent<ContainerHighlight>());
        }

        [Fact]
        public void Building_counts_and_takes_materials_from_nearby_chests()
        {
            Player player = Reset();
            ItemDrop stone = Item("Stone");
            Put(player.GetInventory(), stone, 2, 0, 1);
            Container chest = Chest(2f, (stone, 5));
            Piece wall = new GameObject("stone_wall").AddComponent<Piece>();
            wall.m_craftingStation = Workbench(player);
            wall.m_resources = new[] { Needs(stone, 5) };

            // The bag gives its 2 stones first and the chest gives the other 3 of the 5, which
            // leaves 2 in the chest.
            Assert.NotNull(player.PlacePiece(wall, new Vector3(3f, 0f, 0f)));
            Assert.Equal((0, 2), (Count(player.GetInventory(), stone), Count(chest.GetInventory(), stone)));
        }

        [Fact]
        public void A_short_requirement_blinks_unless_crafting_is_free_and_with_the_option_off_only_the_bag_counts()
        {
            Player player = Reset();
            player.m_currentStation = Workbench(player);
            ItemDrop wood = Item("Wood"), club = Item("Club");
            Put(player.GetInventory(), wood, 4, 0, 1);
            Chest(2f, (wood, 3));
            Gui.SetRecipe(new Recipe { m_item = club, m_resources = new[] { Needs(wood, 10) } });

            var seen = new System.Collections.Generic.HashSet<Color>();
            // Twenty steps of 0.05 s cover one second. A short row (4 in the bag + 3 in the chest
            // = 7 of 10) must show both red and white within that time.
            for (int frame = 0; frame < 20; frame++) { EngineLoop.Step(0.05f); seen.Add(Shown(0).color); }
            Assert.Equal("7/10", Shown(0).text);
            Assert.True(seen.SetEquals(new[] { Color.red, Color.white }));

            // With NoCraftCost set, the short row stays white on every frame.
            ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoCraftCost);
            for (int frame = 0; frame < 20; frame++) { EngineLoop.Step(0.05f); Assert.Equal(Color.white, Shown(0).color); }

            // With CraftFromContainers off, only the 4 in the bag count and crafting fails. The
            // step lets the label refresh before it is read.
            QuickStackPlugin.CraftFromContainers.Value = QuickStackPlugin.Toggle.Off;
            EngineLoop.Step();
            Assert.Equal("4/10", Shown(0).text);
            Assert.Contains("$msg_missingrequirement", Capture(Gui.OnCraftPressed));
        }

        [Fact]
        public void Upgrade_requirements_follow_the_station()
        {
            Player player = Reset();
            ItemDrop wood = Item("Wood"), iron = Item("Iron"), sword = Item("Sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
            Chest(2f, (wood, 10), (iron, 10));
            var recipe = new Recipe { m_item = sword, m_resources = new[] { Needs(wood, 4), Needs(iron, 3, upgrade: true) } };
            player.m_currentStation = Workbench(player);

            Gui.SetRecipe(recipe);
            Gui.OnCraftPressed();
            // The first craft takes 4 of the chest's 10 wood. Iron is an upgrade-only resource and
            // stays at 10.
            Assert.Equal((6, 10), (GetChestCount(wood), GetChestCount(iron)));

            // Once the station is an upgrader and an owned sword is passed to SetRecipe, the craft
            // is an upgrade. It takes only the 3 iron (10 → 7), leaves wood at 6 and raises the
            // quality to 2.
            player.m_currentStation.m_upgrader = true;
            ItemDrop.ItemData owned = Put(player.GetInventory(), sword, 1, 5, 2);
            Gui.SetRecipe(recipe, owned);
            EngineLoop.Step(1f);
            Gui.OnCraftPressed();
            Assert.Equal((6, 7, 2), (GetChestCount(wood), GetChestCount(iron), owned.m_quality));
        }

        /// <summary>
        /// The plugin's total (bag plus chests) minus the bag count gives what the chests hold. It
        /// relies on Player.m_localPlayer, which Reset sets.
        /// </summary>
        static int GetChestCount(ItemDrop item) => CraftFromContainers.GetTotalItemCount(Player.m_localPlayer, item.m_itemData.m_shared.m_name) - Count(Player.m_localPlayer.GetInventory(), item);

        [Fact]
        public void A_single_ingredient_recipe_takes_the_rest_from_chests_after_the_bag_and_nothing_when_short()
        {
            Player player = Reset();
            player.m_currentStation = Workbench(player);
            ItemDrop resin = Item("Resin"), torch = Item("Torch");
            Put(player.GetInventory(), resin, 4, 0, 1);
            Container chest = Chest(2f, (resin, 3));

            Gui.SetRecipe(new Recipe { m_item = torch, m_requireOnlyOneIngredient = true, m_resources = new[] { Needs(resin, 10) } });
            // The 4 in the bag and the 3 in the chest make 7 of 10. The craft fails and nothing is
            // taken from either.
            Assert.Contains("$msg_missingrequirement", Capture(Gui.OnCraftPressed));
            Assert.Equal((4, 3), (Count(player.GetInventory(), resin), Count(chest.GetInventory(), resin)));

            Add(chest.GetInventory(), resin, 7);
            // After 7 more go in, the chest holds 10. The craft takes the bag's 4, then 6 from the
            // chest, which leaves 4.
            Gui.OnCraftPressed();

            Assert.Equal((0, 4, 1), (Count(player.GetInventory(), resin), Count(chest.GetInventory(), resin), Count(player.GetInventory(), torch)));
        }

        [Fact]
        public void Build_checks_station_dlc_and_free_build_before_counting()
        {
            Player player = Reset();
            ItemDrop stone = Item("Stone");
            Chest(2f, (stone, 1));
            Piece piece = new GameObject("stone_floor").AddComponent<Piece>();
            piece.m_resources = new[] { Needs(stone, 3) };

            // The chest's single stone short of 3 fails CanBuild but passes CanAlmostBuild.
            // NoBuildCost then lifts the cost check.
            Assert.False(player.HaveRequirements(piece, Mode.CanBuild));
            Assert.True(player.HaveRequirements(piece, Mode.CanAlmostBuild));
            ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoBuildCost);
            Assert.True(player.HaveRequirements(piece, Mode.CanBuild));

            // A workbench at x = 100 is out of reach, so CanBuild fails until NoWorkbench is set.
            piece.m_craftingStation = Workbench(player, 100f);
            Assert.False(player.HaveRequirements(piece, Mode.CanBuild));
            ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoWorkbench);
            Assert.True(player.HaveRequirements(piece, Mode.CanBuild));

            // A DLC name blocks building until DLCMan lists it as installed.
            piece.m_dlc = "beta";
            Assert.False(player.HaveRequirements(piece, Mode.CanBuild));
            DLCMan.instance.m_installed.Add("beta");
            Assert.True(player.HaveRequirements(piece, Mode.CanBuild));

            // Forgetting the workbench makes CanAlmostBuild and IsKnown false.
            player.m_knownStations.Clear();
            Assert.False(player.HaveRequirements(piece, Mode.CanAlmostBuild));
            Assert.False(player.HaveRequirements(piece, Mode.IsKnown));

            // With BuildFromContainers off, CanAlmostBuild stays false even after the workbench is
            // known again.
            QuickStackPlugin.BuildFromContainers.Value = QuickStackPlugin.Toggle.Off;
            player.m_knownStations["$piece_workbench"] = 1;
            Assert.False(player.HaveRequirements(piece, Mode.CanAlmostBuild));
        }
    }
}
