/*
 * Gathers the containers a player may draw materials from, and counts, finds and removes items
 * across the player's inventory and those containers. GetNearbyContainers keeps one static list
 * and reuses it for 0.5 seconds while the player moves less than 1 unit. On a rebuild it refreshes
 * the shared ContainerDeposit.ActiveContainers set, filters it and sorts it nearest first. The
 * other methods read that list, so consumption drains the player first and then the nearest
 * containers, saving and highlighting each container it touches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack {
	public static class CraftFromContainers {
		private static float _lastScanTime = 0f;
		/// <summary>
		/// An infinite start position makes the first distance infinite, so the first call always
		/// rescans.
		/// </summary>
		private static Vector3 _lastPlayerPos = Vector3.positiveInfinity;
		private static readonly List<Container> _cachedNearbyContainers = new List<Container>();

		public static List<Container> GetNearbyContainers(Player player) {
			if (player == null || player.transform == null)
				return _cachedNearbyContainers;

			float now = Time.time;
			Vector3 pos = player.transform.position;
			const float CacheDuration = 0.5f;
			const float MoveThreshold = 1f;
			float dist = Vector3.Distance(pos, _lastPlayerPos);

			// Both limits must hold to reuse the cache: after 0.3 s and 0.4 units moved the old
			// list is returned, while after 0.3 s and 1.2 units it is rebuilt.
			if (now - _lastScanTime < CacheDuration && dist < MoveThreshold)
				return _cachedNearbyContainers;

			_lastScanTime = now;
			_lastPlayerPos = pos;
			_cachedNearbyContainers.Clear();

			float range = QuickStackPlugin.CraftRange.Value;

			// Destroyed entries are pruned before new ones are added from placed pieces and from a
			// scene-wide search.
			ContainerDeposit.ActiveContainers.RemoveWhere(c => c == null || c.gameObject == null);

			if (Piece.s_allPieces != null) {
				foreach (var piece in Piece.s_allPieces) {
					if (piece == null || piece.gameObject == null) continue;

					var container = piece.GetComponent<Container>() ?? piece.GetComponentInChildren<Container>();
					if (container != null && !ContainerDeposit.ActiveContainers.Contains(container))
						ContainerDeposit.ActiveContainers.Add(container); } }

			var allContainers = UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
			foreach (var container in allContainers)
				if (container != null && container.gameObject != null && !ContainerDeposit.ActiveContainers.Contains(container))
					ContainerDeposit.ActiveContainers.Add(container);

			long playerID = player.GetPlayerID();
			foreach (Container container in ContainerDeposit.ActiveContainers) {
				if (container == null || container.transform == null) continue;

				float containerDistance = Vector3.Distance(pos, container.transform.position);
				if (containerDistance > range) continue;

				if (!container.CheckAccess(playerID)) continue;

				if (!PrivateArea.CheckAccess(container.transform.position, 0f, false, false)) continue;

				if (container.GetComponent<TombStone>() != null) continue;
				// Tombstones are excluded both by component and by a case-insensitive name prefix.
				if (container.name.StartsWith("Player_tombstone", StringComparison.OrdinalIgnoreCase)) continue;

				// A container that is in use is skipped unless it is the one this player's
				// inventory screen has open.
				if (container.IsInUse() && InventoryGui.instance?.m_currentContainer != container) continue;

				Inventory inventory = container.GetInventory();
				if (inventory == null) continue;

				if (container.m_nview != null && container.m_nview.IsValid())
					container.Load();

				_cachedNearbyContainers.Add(container); }

			// Sorting nearest first sets the order in which FindItemInNearbyContainers searches
			// and consumption drains.
			_cachedNearbyContainers.Sort((a, b) => Vector3.Distance(pos, a.transform.position).CompareTo(Vector3.Distance(pos, b.transform.position)));

			return _cachedNearbyContainers; }

		public static int GetTotalItemCount(Player player, string itemName, int quality = -1) {
			// The player's own count is always included, and it is the whole answer when the
			// feature is off.
			int total = player.GetInventory().CountItems(itemName, quality, true);
			if (QuickStackPlugin.CraftFromContainers.Value != QuickStackPlugin.Toggle.On) return total;

			var nearby = GetNearbyContainers(player);
			foreach (var container in nearby)
				if (container.GetInventory() is Inventory inv)
					total += inv.CountItems(itemName, quality, true);

			return total; }

		public static ItemDrop.ItemData FindItemInNearbyContainers(Player player, string itemName, int quality = -1) {
			var nearby = GetNearbyContainers(player);
			// Checks neither the toggle nor the player's inventory; it returns the first match in
			// distance order, or null.
			foreach (var container in nearby)
				if (container.GetInventory() is Inventory inv && inv.GetItem(itemName, quality) is ItemDrop.ItemData item)
					return item;

			return null; }

		public static void ConsumeItemFromPlayerAndContainers(Player player, string itemName, int amount, int quality = -1) {
			if (amount <= 0) return;

			int playerItems = player.GetInventory().CountItems(itemName, quality, true);
			// Needing 10 with 4 in the player's inventory removes those 4 and leaves 6 for the
			// containers.
			int toConsumeFromPlayer = Mathf.Min(playerItems, amount);
			if (toConsumeFromPlayer > 0) {
				player.GetInventory().RemoveItem(itemName, toConsumeFromPlayer, quality, true);
				amount -= toConsumeFromPlayer; }

			if (amount <= 0 || QuickStackPlugin.CraftFromContainers.Value != QuickStackPlugin.Toggle.On) return;

			var containers = GetNearbyContainers(player);
			foreach (var container in containers) {
				if (!(container.GetInventory() is Inventory inv)) continue;

				int count = inv.CountItems(itemName, quality, true);
				if (count <= 0) continue;

				int toConsume = Mathf.Min(count, amount);
				inv.RemoveItem(itemName, toConsume, quality, true);

				amount -= toConsume;
				// Where the network view is valid, ownership is claimed before the change is
				// flagged and saved.
				if (container.m_nview != null && container.m_nview.IsValid() && !container.m_nview.IsOwner())
					container.m_nview.ClaimOwnership();
				inv.Changed(false, false);
				container.Save();

				// The highlight shows only the amount taken from this container.
				ContainerHighlight.Trigger(container, toConsume);
				if (amount <= 0) break; } } } }
