/*
 * Tops up the fuel of nearby fire-burning pieces, and the ore of smelters, from nearby containers
 * and optionally from the player's inventory. Each of the three public entry points gets the
 * container list once and creates one set of touched containers and one RefuelSummary. It then
 * runs one or more of the fireplace, smelter and cooking-station passes, all of which share those
 * objects, and ends with FinalizeRefuel. Each pass gathers candidate pieces, filters them by
 * distance and private-area access, and works out how much is missing. It then pulls that much
 * through TakeItem and sends RPCs to the piece's network view. FinalizeRefuel saves each touched
 * container once and reports the totals in a center-screen message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack
{
    public static class BaseAutoFuel
    {
        /// <summary>
        /// Tries to determine if a fireplace is a torch or wall sconce primitively.
        /// </summary>
        public static bool IsTorch(Fireplace fp)
        {
            if (fp == null || fp.gameObject == null) return false;
            
            // The name is lowered with the invariant culture and matched by substring, so an
            // object named "MyLamp(Clone)" becomes "mylamp(clone)" and counts as a torch through
            // "lamp".
            string lowerName = fp.gameObject.name.ToLowerInvariant();
            if (lowerName.Contains("torch") || lowerName.Contains("sconce") || lowerName.Contains("brazier") || lowerName.Contains("lantern") || lowerName.Contains("lamp") || lowerName.Contains("jackoturnip"))
            {
                return true;
            }
            
            // Check what fuel it accepts. Torches usually accept Resin or Guck, while campfires accept Wood.
            if (fp.m_fuelItem != null && fp.m_fuelItem.m_itemData != null && fp.m_fuelItem.m_itemData.m_shared != null)
            {
                // This runs only when the name test fails: a fireplace whose fuel item's shared
                // name contains "resin" or "guck" is also treated as a torch.
                string fuelName = fp.m_fuelItem.m_itemData.m_shared.m_name.ToLowerInvariant();
                if (fuelName.Contains("resin") || fuelName.Contains("guck"))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Runs only the fireplace pass, filtered to torches, and does not check
        /// EnableAutoFuelFireplaces; silentIfNothing suppresses the idle message when nothing was
        /// fed.
        /// </summary>
        public static void RefuelTorchesOnly(Player player, bool silentIfNothing = false)
        {
            if (player == null || player.transform == null || player.IsDead()) return;

            float range = QuickStackPlugin.AutoFuelRange.Value;
            Vector3 origin = player.transform.position;
            long playerID = player.GetPlayerID();

            // The container list is fetched once and reused by every pass, so fuel taken by an
            // earlier pass is no longer available to later ones.
            List<Container> nearbyContainers = CraftFromContainers.GetNearbyContainers(player);
            // TakeItem adds every container it removes items from to this set, so FinalizeRefuel
            // can save each container once after all passes.
            var modifiedContainers = new HashSet<Container>();
            var summary = new RefuelSummary();

            RefuelFireplaces(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary, torchesOnly: true);

            FinalizeRefuel(player, origin, modifiedContainers, summary, silentIfNothing, "🕯\uFE0F Tochas abastecidas: ", "{0} tochas/arandelas ({1} comb.)", "🕯\uFE0F Todas as tochas e arandelas já estão cheias e acesas!");
        }

        /// <summary>
        /// Feeds fireplaces that are not torches whatever the fireplace toggle says, then smelters
        /// if either smelter toggle is on, then cooking stations only when smelter fuelling is on.
        /// </summary>
        public static void RefuelFurnacesAndFires(Player player, bool silentIfNothing = false)
        {
            if (player == null || player.transform == null || player.IsDead()) return;

            float range = QuickStackPlugin.AutoFuelRange.Value;
            Vector3 origin = player.transform.position;
            long playerID = player.GetPlayerID();

            List<Container> nearbyContainers = CraftFromContainers.GetNearbyContainers(player);
            var modifiedContainers = new HashSet<Container>();
            var summary = new RefuelSummary();

            RefuelFireplaces(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary, excludeTorches: true);
            // Either toggle is enough to enter RefuelSmelters, which reads both toggles again to
            // decide separately between fuel and ore.
            if (QuickStackPlugin.EnableAutoFuelSmelters.Value == QuickStackPlugin.Toggle.On || QuickStackPlugin.EnableAutoLoadOre.Value == QuickStackPlugin.Toggle.On)
            {
                RefuelSmelters(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary);
            }
            if (QuickStackPlugin.EnableAutoFuelSmelters.Value == QuickStackPlugin.Toggle.On) RefuelCookingStations(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary);

            FinalizeRefuel(player, origin, modifiedContainers, summary, silentIfNothing, "🔥 Fornalhas/Fogueiras abastecidas: ", "{0} fogueiras/lareiras ({1} lenhas)", "🔥 Todas as fornalhas e fogueiras já estão abastecidas!");
        }

        /// <summary>
        /// The fireplace pass here is gated by EnableAutoFuelFireplaces and uses no torch filter,
        /// so torches and other fires are both fed.
        /// </summary>
        public static void RefuelAll(Player player, bool silentIfNothing)
        {
            if (player == null || player.transform == null || player.IsDead()) return;

            float range = QuickStackPlugin.AutoFuelRange.Value;
            Vector3 origin = player.transform.position;
            long playerID = player.GetPlayerID();

            List<Container> nearbyContainers = CraftFromContainers.GetNearbyContainers(player);
            var modifiedContainers = new HashSet<Container>();
            var summary = new RefuelSummary();

            // Fireplaces go first, so when they burn the same item as smelters or ovens, they draw
            // on the containers before those do.
            if (QuickStackPlugin.EnableAutoFuelFireplaces.Value == QuickStackPlugin.Toggle.On) RefuelFireplaces(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary);

            if (QuickStackPlugin.EnableAutoFuelSmelters.Value == QuickStackPlugin.Toggle.On || QuickStackPlugin.EnableAutoLoadOre.Value == QuickStackPlugin.Toggle.On)
            {
                RefuelSmelters(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary);
            }

            if (QuickStackPlugin.EnableAutoFuelSmelters.Value == QuickStackPlugin.Toggle.On) RefuelCookingStations(player, origin, range, playerID, nearbyContainers, modifiedContainers, summary);

            FinalizeRefuel(player, origin, modifiedContainers, summary, silentIfNothing, "🔥 Base abastecida: ", "{0} tochas/fogueiras ({1} comb.)", "🔥 Todas as tochas e fornalhas já estão abastecidas!");
        }

        /// <summary>
        /// successPrefix, fireplaceFormat and idleMessage let each entry point word its own message
        /// while sharing the saving and summary logic.
        /// </summary>
        private static void FinalizeRefuel(Player player, Vector3 origin, HashSet<Container> modifiedContainers, RefuelSummary summary, bool silentIfNothing, string successPrefix, string fireplaceFormat, string idleMessage)
        {
            foreach (Container c in modifiedContainers)
            {
                if (c != null && c.GetInventory() != null)
                {
                    // Runs once per container after every pass has finished, rather than after
                    // each removal that TakeItem makes.
                    c.GetInventory().Changed(false, false);
                    c.Save();
                }
            }

            // Activity is judged by the number of pieces fed, not by the amounts added.
            if (summary.AnyActivity)
            {
                var parts = new List<string>();
                // Only groups with a non-zero count appear. For example, 2 fireplaces given 5 fuel
                // with the torch format give "2 tochas/arandelas (5 comb.)", and the parts are
                // joined with ", ".
                if (summary.FireplacesFed > 0)
                    parts.Add(string.Format(fireplaceFormat, summary.FireplacesFed, summary.FuelAddedToFireplaces));

                if (summary.SmeltersFed > 0)
                {
                    string smelterPart = string.Format("{0} fornalhas", summary.SmeltersFed);
                    // A smelter is counted only after fuel or ore was added to it, so when
                    // SmeltersFed is positive at least one of these branches applies.
                    if (summary.FuelAddedToSmelters > 0 && summary.OreAddedToSmelters > 0)
                    {
                        smelterPart += string.Format(" ({0} comb., {1} minérios)", summary.FuelAddedToSmelters, summary.OreAddedToSmelters);
                    }
                    else if (summary.FuelAddedToSmelters > 0)
                    {
                        smelterPart += string.Format(" ({0} comb.)", summary.FuelAddedToSmelters);
                    }
                    else if (summary.OreAddedToSmelters > 0)
                    {
                        smelterPart += string.Format(" ({0} minérios)", summary.OreAddedToSmelters);
                    }
                    parts.Add(smelterPart);
                }

                if (summary.OvensFed > 0)
                    parts.Add(string.Format("{0} fornos ({1} lenhas)", summary.OvensFed, summary.FuelAddedToOvens));

                string msg = successPrefix + string.Join(", ", parts);
                player.Message(MessageHud.MessageType.Center, msg);
                // The item-move effect plays at the player's position, and only when the inventory
                // GUI and its effect list exist.
                if (InventoryGui.instance != null && InventoryGui.instance.m_moveItemEffects != null)
                {
                    InventoryGui.instance.m_moveItemEffects.Create(origin, Quaternion.identity, null, 1f);
                }
            }
            else if (!silentIfNothing)
            {
                player.Message(MessageHud.MessageType.Center, idleMessage);
            }
        }

        /// <summary>
        /// With both flags false every refillable fireplace qualifies, and with both true none do.
        /// </summary>
        private static void RefuelFireplaces(Player player, Vector3 playerPos, float range, long playerID, List<Container> containers, HashSet<Container> modifiedContainers, RefuelSummary summary, bool torchesOnly = false, bool excludeTorches = false)
        {
            // A set is used because the same Fireplace can be found both through Piece.s_allPieces
            // and through the scene search.
            HashSet<Fireplace> allFireplaces = new HashSet<Fireplace>();
            
            if (Piece.s_allPieces != null)
            {
                foreach (var piece in Piece.s_allPieces)
                {
                    if (piece == null || piece.gameObject == null) continue;
                    // The component is looked up on the piece first, then on its children.
                    Fireplace fp = piece.GetComponent<Fireplace>() ?? piece.GetComponentInChildren<Fireplace>();
                    if (fp != null) allFireplaces.Add(fp);
                }
            }
            
            // The scene-wide search also picks up fireplaces that are not registered as pieces.
            // With FindObjectsSortMode.None the results come in no set order, and inactive objects
            // are left out by default.
            Fireplace[] allScene = UnityEngine.Object.FindObjectsByType<Fireplace>(FindObjectsSortMode.None);
            foreach (Fireplace f in allScene)
            {
                if (f != null && f.gameObject != null) allFireplaces.Add(f);
            }

            foreach (Fireplace fp in allFireplaces)
            {
                if (fp == null || fp.transform == null) continue;
                if (Vector3.Distance(playerPos, fp.transform.position) > range) continue;
                // Pieces at positions where PrivateArea.CheckAccess refuses access are skipped.
                if (!PrivateArea.CheckAccess(fp.transform.position, 0f, false, false)) continue;
                
                // Pieces that cannot be refilled, burn forever or have no fuel item are skipped.
                if (!fp.m_canRefill || fp.m_infiniteFuel || fp.m_fuelItem == null) continue;
                if (torchesOnly && !IsTorch(fp)) continue;
                if (excludeTorches && IsTorch(fp)) continue;
                
                ZNetView nview = fp.m_nview;
                if (nview == null || !nview.IsValid()) continue;
                
                // Current fuel is read from the networked ZDO value, not from a local field.
                float currentFuel = nview.GetZDO().GetFloat(ZDOVars.s_fuel);
                // Only whole units fit: with m_maxFuel 10 and current fuel 6.5, the gap of 3.5
                // floors to 3, so the fireplace is never overfilled.
                int needed = Mathf.FloorToInt(fp.m_maxFuel - currentFuel);
                if (needed <= 0) continue;

                string fuelName = fp.m_fuelItem.m_itemData.m_shared.m_name;
                // Items leave the containers before the RPC is sent, and the return value is the
                // number of units actually found, which may be less than needed.
                int totalFuelAdded = TakeItem(containers, player, fuelName, needed, modifiedContainers);
                if (totalFuelAdded > 0)
                {
                    // Ownership of the network view is claimed first if needed, and then the whole
                    // amount goes in one RPC_AddFuelAmount call as a float, unlike smelters and
                    // ovens, which get one RPC per unit.
                    if (!nview.IsOwner())
                    {
                        nview.ClaimOwnership();
                    }
                    nview.InvokeRPC("RPC_AddFuelAmount", (float)totalFuelAdded);
                    fp.m_fuelAddedEffects?.Create(fp.transform.position, fp.transform.rotation, null, 1f);
                    summary.FireplacesFed++;
                    summary.FuelAddedToFireplaces += totalFuelAdded;
                }
            }
        }

        /// <summary>
        /// Uses the same candidate gathering and filters as the fireplace pass, then handles fuel
        /// and ore independently for each smelter; a smelter counts once in SmeltersFed even if it
        /// gets both.
        /// </summary>
        private static void RefuelSmelters(Player player, Vector3 playerPos, float range, long playerID, List<Container> containers, HashSet<Container> modifiedContainers, RefuelSummary summary)
        {
            HashSet<Smelter> allSmelters = new HashSet<Smelter>();
            
            if (Piece.s_allPieces != null)
            {
                foreach (var piece in Piece.s_allPieces)
                {
                    if (piece == null || piece.gameObject == null) continue;
                    Smelter s = piece.GetComponent<Smelter>() ?? piece.GetComponentInChildren<Smelter>();
                    if (s != null) allSmelters.Add(s);
                }
            }
            
            Smelter[] allScene = UnityEngine.Object.FindObjectsByType<Smelter>(FindObjectsSortMode.None);
            foreach (Smelter s in allScene)
            {
                if (s != null && s.gameObject != null) allSmelters.Add(s);
            }

            bool do_fuel = QuickStackPlugin.EnableAutoFuelSmelters.Value == QuickStackPlugin.Toggle.On;
            bool do_ore = QuickStackPlugin.EnableAutoLoadOre.Value == QuickStackPlugin.Toggle.On;

            foreach (var smelter in allSmelters)
            {
                if (smelter == null || smelter.transform == null) continue;
                if (Vector3.Distance(playerPos, smelter.transform.position) > range) continue;
                if (!PrivateArea.CheckAccess(smelter.transform.position, 0f, false, false)) continue;
                
                ZNetView nview = smelter.m_nview;
                if (nview == null || !nview.IsValid()) continue;

                bool smelterModified = false;

                // Fuel
                if (do_fuel && smelter.m_fuelItem != null && smelter.m_maxFuel > 0)
                {
                    // For example, with m_maxFuel 20 and GetFuel returning 12.4, the gap floors to
                    // 7 units requested.
                    float currentFuel = smelter.GetFuel();
                    int needed = Mathf.FloorToInt(smelter.m_maxFuel - currentFuel);
                    if (needed > 0)
                    {
                        string fuelName = smelter.m_fuelItem.m_itemData.m_shared.m_name;
                        int totalFuelAdded = TakeItem(containers, player, fuelName, needed, modifiedContainers);
                        if (totalFuelAdded > 0)
                        {
                            // Each unit of fuel is sent as its own RPC_AddFuel call.
                            for (int i = 0; i < totalFuelAdded; i++)
                            {
                                nview.InvokeRPC("RPC_AddFuel");
                            }
                            // Unlike the other effects in this class, this one is parented to the
                            // smelter's transform.
                            smelter.m_fuelAddedEffects?.Create(smelter.transform.position, smelter.transform.rotation, smelter.transform, 1f);
                            summary.FuelAddedToSmelters += totalFuelAdded;
                            smelterModified = true;
                        }
                    }
                }

                // Ore
                if (do_ore && smelter.m_conversion != null && smelter.m_conversion.Count > 0 && smelter.m_maxOre > 0)
                {
                    int queueSize = smelter.GetQueueSize();
                    // For example, with m_maxOre 10 and 4 items already queued, up to 6 more are
                    // requested.
                    int oreNeeded = smelter.m_maxOre - queueSize;
                    if (oreNeeded > 0)
                    {
                        // If the lowered object name contains "kiln" or "charcoal", only
                        // conversions whose source prefab is named "Wood" are used.
                        string smelterName = smelter.name.ToLower();
                        bool isKilnOrCharcoal = smelterName.Contains("kiln") || smelterName.Contains("charcoal");

                        // With a non-empty queue, only the ore type already queued is topped up.
                        // If the queued prefab name matches no conversion, or fails the kiln rule,
                        // nothing is added.
                        if (queueSize > 0)
                        {
                            string queuedPrefab = smelter.GetQueuedOre();
                            Smelter.ItemConversion queuedConv = smelter.m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name == queuedPrefab);
                            if (queuedConv != null && queuedConv.m_from != null)
                            {
                                if (!isKilnOrCharcoal || queuedConv.m_from.gameObject.name == "Wood")
                                {
                                    string oreName = queuedConv.m_from.m_itemData.m_shared.m_name;
                                    int totalOreAdded = TakeItem(containers, player, oreName, oreNeeded, modifiedContainers);
                                    if (totalOreAdded > 0)
                                    {
                                        for (int i = 0; i < totalOreAdded; i++)
                                        {
                                            // One RPC_AddOre per unit, identified by the source
                                            // prefab's game object name, while TakeItem matched
                                            // items by their shared name.
                                            nview.InvokeRPC("RPC_AddOre", queuedConv.m_from.gameObject.name, false);
                                        }
                                        smelter.m_oreAddedEffects?.Create(smelter.transform.position, smelter.transform.rotation, null, 1f);
                                        summary.OreAddedToSmelters += totalOreAdded;
                                        smelterModified = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With an empty queue, conversions are tried in list order. The first
                            // source with any stock is loaded, and then the loop breaks, so each
                            // smelter gets at most one ore type per call.
                            foreach (var conv in smelter.m_conversion)
                            {
                                if (conv == null || conv.m_from == null) continue;
                                if (isKilnOrCharcoal && conv.m_from.gameObject.name != "Wood") continue;

                                string oreName = conv.m_from.m_itemData.m_shared.m_name;
                                int totalOreAdded = TakeItem(containers, player, oreName, oreNeeded, modifiedContainers);
                                if (totalOreAdded > 0)
                                {
                                    for (int i = 0; i < totalOreAdded; i++)
                                    {
                                        nview.InvokeRPC("RPC_AddOre", conv.m_from.gameObject.name, false);
                                    }
                                    smelter.m_oreAddedEffects?.Create(smelter.transform.position, smelter.transform.rotation, null, 1f);
                                    summary.OreAddedToSmelters += totalOreAdded;
                                    smelterModified = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Counted once, whether fuel, ore or both were added.
                if (smelterModified) summary.SmeltersFed++;
            }
        }

        /// <summary>
        /// Same gathering and filtering as the other passes; only stations that use fuel, have a
        /// fuel item and have a positive maximum are fed.
        /// </summary>
        private static void RefuelCookingStations(Player player, Vector3 playerPos, float range, long playerID, List<Container> containers, HashSet<Container> modifiedContainers, RefuelSummary summary)
        {
            HashSet<CookingStation> allStations = new HashSet<CookingStation>();
            
            if (Piece.s_allPieces != null)
            {
                foreach (var piece in Piece.s_allPieces)
                {
                    if (piece == null || piece.gameObject == null) continue;
                    CookingStation cs = piece.GetComponent<CookingStation>() ?? piece.GetComponentInChildren<CookingStation>();
                    if (cs != null) allStations.Add(cs);
                }
            }
            
            CookingStation[] allScene = UnityEngine.Object.FindObjectsByType<CookingStation>(FindObjectsSortMode.None);
            foreach (CookingStation cs in allScene)
            {
                if (cs != null && cs.gameObject != null) allStations.Add(cs);
            }

            foreach (CookingStation station in allStations)
            {
                if (station == null || station.transform == null) continue;
                if (Vector3.Distance(playerPos, station.transform.position) > range) continue;
                if (!PrivateArea.CheckAccess(station.transform.position, 0f, false, false)) continue;
                
                if (!station.m_useFuel || station.m_fuelItem == null || station.m_maxFuel <= 0) continue;
                
                ZNetView nview = station.m_nview;
                if (nview == null || !nview.IsValid()) continue;

                float currentFuel = station.GetFuel();
                // Missing fuel is floored to whole units as in the other passes, and each unit is
                // then sent as one RPC_AddFuel call.
                int needed = Mathf.FloorToInt(station.m_maxFuel - currentFuel);
                if (needed > 0)
                {
                    string fuelName = station.m_fuelItem.m_itemData.m_shared.m_name;
                    int totalFuelAdded = TakeItem(containers, player, fuelName, needed, modifiedContainers);
                    if (totalFuelAdded > 0)
                    {
                        for (int i = 0; i < totalFuelAdded; i++)
                        {
                            nview.InvokeRPC("RPC_AddFuel");
                        }
                        station.m_fuelAddedEffects?.Create(station.transform.position, station.transform.rotation, null, 1f);
                        summary.OvensFed++;
                        summary.FuelAddedToOvens += totalFuelAdded;
                    }
                }
            }
        }

        /// <summary>
        /// Removes up to maxAmount items whose shared name exactly matches itemSharedName. It
        /// searches containers in list order, then optionally the player's inventory, and returns
        /// the number removed. A non-positive amount or an empty name returns 0 at once.
        /// </summary>
        private static int TakeItem(List<Container> containers, Player player, string itemSharedName, int maxAmount, HashSet<Container> modifiedContainers)
        {
            if (maxAmount <= 0 || string.IsNullOrEmpty(itemSharedName)) return 0;
            int totalAmount = 0;
            foreach (Container container in containers)
            {
                if (container == null) continue;
                Inventory inv = container.GetInventory();
                if (inv == null) continue;
                // The item list is copied before iterating, because RemoveItem changes the
                // inventory while the loop runs.
                var itemsCopy = new List<ItemDrop.ItemData>(inv.GetAllItems());
                foreach (ItemDrop.ItemData item in itemsCopy)
                {
                    if (item == null || item.m_shared.m_name != itemSharedName) continue;
                    // Partial stacks are taken as needed: with maxAmount 5 and stacks of 3 and 4,
                    // the first stack gives 3 and the second gives 2.
                    int amountToMove = Math.Min(item.m_stack, maxAmount - totalAmount);
                    if (amountToMove <= 0) continue;
                    inv.RemoveItem(item, amountToMove);
                    // Only containers are recorded for saving; the player's inventory is never
                    // added to this set.
                    modifiedContainers.Add(container);
                    totalAmount += amountToMove;
                    // Returning as soon as the target is met skips the player-inventory fallback.
                    if (totalAmount >= maxAmount) return totalAmount;
                }
            }

            // Player Inventory Fallback
            if (QuickStackPlugin.AutoFuelUsePlayerInventory.Value == QuickStackPlugin.Toggle.On && totalAmount < maxAmount)
            {
                Inventory inv = player.GetInventory();
                if (inv != null)
                {
                    var itemsCopy = new List<ItemDrop.ItemData>(inv.GetAllItems());
                    foreach (ItemDrop.ItemData item in itemsCopy)
                    {
                        if (item == null || item.m_shared.m_name != itemSharedName) continue;
                        // Items that SmartContainers.ShouldIgnoreItem reports for this inventory
                        // stay with the player.
                        if (SmartContainers.ShouldIgnoreItem(item, inv)) continue;
                        int amountToMove = Math.Min(item.m_stack, maxAmount - totalAmount);
                        if (amountToMove <= 0) continue;
                        inv.RemoveItem(item, amountToMove);
                        totalAmount += amountToMove;
                        if (totalAmount >= maxAmount) break;
                    }
                }
            }

            return totalAmount;
        }
        
        /// <summary>
        /// The "Fed" counters count pieces, and the other counters count item units added;
        /// FinalizeRefuel formats these into its message.
        /// </summary>
        public class RefuelSummary
        {
            public int FireplacesFed = 0;
            public int FuelAddedToFireplaces = 0;
            public int SmeltersFed = 0;
            public int FuelAddedToSmelters = 0;
            public int OreAddedToSmelters = 0;
            public int OvensFed = 0;
            public int FuelAddedToOvens = 0;
            
            /// <summary>
            /// True when at least one piece of any kind received fuel or ore.
            /// </summary>
            public bool AnyActivity => (FireplacesFed + SmeltersFed + OvensFed) > 0;
        }
    }
}
