/*
 * Harmony patches that let crafting and building check, pick and consume materials from nearby
 * containers as well as the player's inventory. The bool prefixes return true to let the game's
 * method run, or false to skip it after writing __result where the method has one. The requirement
 * checks and the consume prefix share one rule for which requirements count at the current
 * station. A postfix rewrites the requirement amount labels. The DoCrafting pair records a
 * one-ingredient recipe's total before crafting, so the postfix can consume whatever the game did
 * not take.
 */
using System;
using HarmonyLib;
using UnityEngine;
using TMPro;
using static QuickStack.QuickStackPlugin;

namespace QuickStack {
	[HarmonyPatch]
	public static class CraftFromContainersPatches {
		[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems))]
		[HarmonyPrefix]
		public static bool Player_HaveRequirementItems_Prefix(Player __instance, Recipe piece, bool discover, int qualityLevel, int amount, ref bool __result) {
			// Discovery checks, and any check while the toggle is off, fall through to the game's
			// own method.
			if (discover || QuickStackPlugin.CraftFromContainers.Value != Toggle.On) return true;

			CraftingStation currentCraftingStation = __instance.GetCurrentCraftingStation();
			Piece.Requirement[] resources = piece.m_resources;
			for (int i = 0; i < resources.Length; i++) {
				Piece.Requirement requirement = resources[i];
				// With a station, only requirements whose upgrader flag matches the station's are
				// checked; without one, upgrade-only requirements are skipped. The other two
				// crafting prefixes use the same filter.
				if ((currentCraftingStation && currentCraftingStation.m_upgrader != requirement.m_upgraderResource) || (!currentCraftingStation && requirement.m_upgraderResource)) continue;

				if (requirement.m_resItem) {
					int required = requirement.GetAmount(qualityLevel) * amount;
					int available = 0;

					string itemName = requirement.m_resItem.m_itemData.m_shared.m_name;
					int maxQ = requirement.m_resItem.m_itemData.m_shared.m_maxQuality;
					// available is the largest count at any single quality from 1 to the item's
					// maximum, not a sum: 3 at quality 1 and 5 at quality 2 gives 5.
					for (int q = 1; q <= maxQ; q++) {
						int count = CraftFromContainers.GetTotalItemCount(__instance, itemName, q);
						if (count > available) available = count;
					}

					// For a one-ingredient recipe, the first requirement that is covered answers
					// true; for other recipes, any requirement that falls short answers false.
					if (piece.m_requireOnlyOneIngredient && available >= required) {
						__result = true;
						return false; }
					else if (!piece.m_requireOnlyOneIngredient && available < required) {
						__result = false;
						return false; } } }

			// Reaching here means a one-ingredient recipe had no covered requirement, while a
			// normal recipe had every requirement covered.
			if (piece.m_requireOnlyOneIngredient) {
				__result = false;
				return false; }

			__result = true;
			return false; }

		[HarmonyPatch(typeof(Player), "GetFirstRequiredItem")]
		[HarmonyPrefix]
		public static bool Player_GetFirstRequiredItem_Prefix(Player __instance, Inventory inventory, Recipe recipe, int qualityLevel, ref int amount, ref int extraAmount, int craftMultiplier, ref ItemDrop.ItemData __result) {
			if (QuickStackPlugin.CraftFromContainers.Value != Toggle.On) return true;

			CraftingStation currentCraftingStation = __instance.GetCurrentCraftingStation();

			Piece.Requirement[] resources = recipe.m_resources;
			for (int i = 0; i < resources.Length; i++) {
				Piece.Requirement requirement = resources[i];
				if ((currentCraftingStation && currentCraftingStation.m_upgrader != requirement.m_upgraderResource) || (!currentCraftingStation && requirement.m_upgraderResource)) continue;

				if (requirement.m_resItem) {
					int needed = requirement.GetAmount(qualityLevel) * craftMultiplier;
					string itemName = requirement.m_resItem.m_itemData.m_shared.m_name;
					int maxQ = requirement.m_resItem.m_itemData.m_shared.m_maxQuality;
					// Qualities are tried from 0 upward and the first whose total covers the need
					// wins; the item comes from the passed inventory if it holds one, otherwise
					// from a nearby container.
					for (int q = 0; q <= maxQ; q++) {
						int total = CraftFromContainers.GetTotalItemCount(__instance, itemName, q);
						if (total >= needed) {
							amount = needed;
							extraAmount = requirement.m_extraAmountOnlyOneIngredient;

							ItemDrop.ItemData data = inventory.GetItem(itemName, q);
							if (data == null)
								data = CraftFromContainers.FindItemInNearbyContainers(__instance, itemName, q);

							__result = data;
							return false; } } } }

			// When no requirement is covered, the game's own method decides.
			return true; }

		[HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
		[HarmonyPrefix]
		public static bool Player_ConsumeResources_Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier) {
			if (QuickStackPlugin.CraftFromContainers.Value != Toggle.On) return true;

			CraftingStation currentCraftingStation = __instance.GetCurrentCraftingStation();

			for (int i = 0; i < requirements.Length; i++) {
				Piece.Requirement requirement = requirements[i];
				if ((currentCraftingStation && currentCraftingStation.m_upgrader != requirement.m_upgraderResource) || (!currentCraftingStation && requirement.m_upgraderResource)) continue;

				if (requirement.m_resItem) {
					int toConsume = requirement.GetAmount(qualityLevel) * multiplier;
					if (toConsume <= 0) continue;

					// Removal takes from the player first and then from the nearest containers,
					// filtered by the given item quality.
					CraftFromContainers.ConsumeItemFromPlayerAndContainers(__instance, requirement.m_resItem.m_itemData.m_shared.m_name, toConsume, itemQuality); } }

			// While the toggle is on, the game's own consumption never runs.
			return false; }

		[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), new Type[] { typeof(Piece), typeof(Player.RequirementMode) })]
		[HarmonyPrefix]
		public static bool Player_HaveRequirements_Piece_Prefix(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result) {
			if (BuildFromContainers.Value != Toggle.On) return true;

			// IsKnown checks are left to the game.
			if (mode == Player.RequirementMode.IsKnown) return true;

			if (piece.m_craftingStation) {
				// CanAlmostBuild only needs the station to be known; the other modes need it in
				// build range unless the no-workbench global key is set.
				if (mode == Player.RequirementMode.CanAlmostBuild) {
					if (!__instance.m_knownStations.ContainsKey(piece.m_craftingStation.m_name)) {
						__result = false;
						return false; } }

				else if (!CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, __instance.transform.position) && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench) == false) {
					__result = false;
					return false; } }

			if (piece.m_dlc.Length > 0 && DLCMan.instance.IsDLCInstalled(piece.m_dlc) == false) {
				__result = false;
				return false; }

			// A set free-build key passes the piece without checking materials.
			if (ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey())) {
				__result = true;
				return false; }

			foreach (Piece.Requirement requirement in piece.m_resources) {
				if (requirement.m_resItem && requirement.m_amount > 0) {
					string itemName = requirement.m_resItem.m_itemData.m_shared.m_name;
					if (mode == Player.RequirementMode.CanBuild) {
						// CanBuild needs the full amount counted over all qualities and
						// containers, while CanAlmostBuild only needs at least one item.
						int totalCount = CraftFromContainers.GetTotalItemCount(__instance, itemName, -1);
						if (totalCount < requirement.m_amount) {
							__result = false;
							return false; } }
					else if (mode == Player.RequirementMode.CanAlmostBuild) {
						int totalCount = CraftFromContainers.GetTotalItemCount(__instance, itemName, -1);
						if (totalCount <= 0) {
							__result = false;
							return false; } } } }

			__result = true;
			return false; }

		[HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
		[HarmonyPostfix]
		public static void InventoryGui_SetupRequirement_Postfix(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier, ref bool __result) {
			// Runs only when the game's own setup returned true.
			if (!__result || QuickStackPlugin.CraftFromContainers.Value != Toggle.On || req.m_resItem == null) return;
			int needed = req.GetAmount(quality) * craftMultiplier;
			if (needed <= 0) return;

			string itemName = req.m_resItem.m_itemData.m_shared.m_name;
			int total = CraftFromContainers.GetTotalItemCount(player, itemName, -1);

			var amountText = elementRoot.transform.Find("res_amount")?.GetComponent<TMP_Text>();
			if (amountText != null) {
				// The label counts the player's inventory and nearby containers together, for
				// example 7/10.
				amountText.text = $"{total}/{needed}";
				if (total < needed && ((!craft && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost)) || (craft && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)))) {
					// When short, the label switches between red and white about every 0.31
					// seconds, unless the matching no-cost global key is set.
					amountText.color = Mathf.Sin(Time.time * 10f) > 0f ? Color.red : Color.white; }
				else {
					amountText.color = Color.white; } } }

		[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
		public static class InventoryGui_DoCrafting_Patch {
			/// <summary>
			/// State carried from Prefix to Postfix within one DoCrafting call; a null name means
			/// nothing is pending.
			/// </summary>
			static int _preCraftCount = 0;
			static string _singleReqName = null;
			static int _singleReqNeed = 0;
			static int _singleReqQuality = -1;

			[HarmonyPrefix]
			public static void Prefix(InventoryGui __instance, Player player) {
				if (QuickStackPlugin.CraftFromContainers.Value != Toggle.On || __instance.m_craftRecipe == null)
					return;

				if (__instance.m_craftRecipe.m_requireOnlyOneIngredient) {
					// A new item is made at quality 1, and an upgrade at one above the item's
					// current quality.
					int quality = __instance.m_craftUpgradeItem == null ? 1 : __instance.m_craftUpgradeItem.m_quality + 1;
					int multiplier = __instance.m_multiCrafting ? __instance.m_multiCraftAmount : 1;

					int neededAmount;
					ItemDrop.ItemData resourceItem;
					__instance.m_craftRecipe.GetAmount(quality, out neededAmount, out resourceItem, multiplier);

					// Nothing is recorded when the craft will stop for missing materials, so the
					// postfix takes nothing from an aborted craft.
					if (resourceItem != null && player.HaveRequirementItems(__instance.m_craftRecipe, false, quality, multiplier)) {
						_singleReqName = resourceItem.m_shared.m_name;
						_singleReqNeed = neededAmount;
						_singleReqQuality = resourceItem.m_quality;
						// The count before crafting, bag and nearby chests together, lets the postfix
						// see how much the game already took from either.
						_preCraftCount = CraftFromContainers.GetTotalItemCount(player, _singleReqName, _singleReqQuality);
					}
				}
			}

			[HarmonyPostfix]
			public static void Postfix(InventoryGui __instance, Player player) {
				if (_singleReqName != null) {
					int currentCount = CraftFromContainers.GetTotalItemCount(player, _singleReqName, _singleReqQuality);
					int alreadyTaken = _preCraftCount - currentCount;

					// With need 10 and 4 already taken (from the player, or from chests through the
					// consume prefix), the remaining 6 are drawn from the player and nearby chests.
					int stillNeed = _singleReqNeed - alreadyTaken;
					if (stillNeed > 0) {
						CraftFromContainers.ConsumeItemFromPlayerAndContainers(player, _singleReqName, stillNeed, _singleReqQuality);
					}

					// Cleared so that a later craft which records nothing does not reuse this
					// entry.
					_singleReqName = null;
				}
			}
		}
	}
}
