/*
 * Moves matching items from the local player's inventory into nearby containers the player may
 * open. A shared static set of known containers is kept across calls. Each quick stack prunes
 * destroyed entries from that set, then refills it from built pieces and from a scene-wide lookup.
 * It then filters the set by range and access, orders what is left nearest first, and deposits
 * chest by chest. For each chest it sends items whose shared name the chest already holds, or,
 * with smart grouping on, items of a category the chest already has. Every chest that receives
 * items is saved and highlighted, and a summary message is shown at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack
{
    public static class ContainerDeposit
    {
        /// <summary>
        /// Holds containers by Unity object identity. Entries can go stale when objects are
        /// destroyed, so each quick stack prunes them before use.
        /// </summary>
        internal static readonly HashSet<Container> ActiveContainers = new HashSet<Container>();

        public static void RegisterContainer(Container container)
        {
            // Null is ignored, and a container already in the set is not added again.
            if (container != null && !ActiveContainers.Contains(container))
            {
                ActiveContainers.Add(container);
            }
        }

        public static void UnregisterContainer(Container container)
        {
            if (container != null)
            {
                ActiveContainers.Remove(container);
            }
        }

        public static void QuickStackToNearbyContainers()
        {
            Player? player = Player.m_localPlayer;
            // With no local player, or a dead one, the method returns silently and shows no
            // message.
            if (player == null || player.IsDead()) return;

            Inventory? playerInv = player.GetInventory();
            if (playerInv == null) return;

            // The range is in meters; the config entry limits it to 1–300.
            float range = QuickStackPlugin.QuickStackRange.Value;
            bool protectHotbar = QuickStackPlugin.ProtectHotbar.Value == QuickStackPlugin.Toggle.On;

            Vector3 playerPos = player.transform.position;

            // Clean destroyed containers
            ActiveContainers.RemoveWhere(c => c == null || c.gameObject == null);

            // Retrieve and register Containers from all Pieces
            foreach (Piece piece in Piece.s_allPieces)
            {
                if (piece != null && piece.gameObject != null)
                {
                    // A container on the piece's own object is preferred, and the first one among
                    // its children is the fallback.
                    Container? c = piece.GetComponent<Container>() ?? piece.GetComponentInChildren<Container>();
                    if (c != null && !ActiveContainers.Contains(c))
                    {
                        ActiveContainers.Add(c);
                    }
                }
            }

            // Also query Object registry for ships, attachments, etc.
            foreach (Container c in UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None))
            {
                // The scene-wide lookup also catches containers that are not reached through a
                // piece; the Contains check stops double entries.
                if (c != null && c.gameObject != null && !ActiveContainers.Contains(c))
                {
                    ActiveContainers.Add(c);
                }
            }

            List<Container> searchList = new List<Container>();

            foreach (Container container in ActiveContainers)
            {
                if (container == null || container.transform == null) continue;
                // The comparison is strictly greater, so a container exactly at the range distance
                // is still included.
                if (Vector3.Distance(playerPos, container.transform.position) > range) continue;

                // Protect access (owner/private areas)
                if (!container.CheckAccess(player.GetPlayerID())) continue;
                // This is a ward check at the container's own position with a zero radius, and it
                // shows no flash effect.
                if (!PrivateArea.CheckAccess(container.transform.position, 0f, flash: false, wardCheck: false)) continue;
                if (container.GetComponent<TombStone>() != null) continue;
                // Matched case-insensitively by name prefix, so such objects are skipped even when
                // no TombStone component is found.
                if (container.name.StartsWith("Player_tombstone", StringComparison.OrdinalIgnoreCase)) continue;

                // If container is currently in use by someone else, check if it is our open container
                if (container.IsInUse())
                {
                    // An in-use container is kept only when it is the one this client's GUI has
                    // open. When the GUI instance is null, the comparison is unequal and the
                    // container is skipped.
                    if (InventoryGui.instance?.m_currentContainer != container)
                    {
                        // It is in use by another player
                        continue;
                    }
                }

                if (container.GetInventory() != null)
                {
                    searchList.Add(container);
                }
            }

            if (searchList.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, "Nenhum baú próximo encontrado");
                return;
            }

            // Sort by distance
            searchList.Sort((a, b) =>
            {
                // Distances are recomputed on every comparison. Nearest-first order matters
                // because each chest sees only what earlier chests left in the player inventory.
                float distA = Vector3.Distance(playerPos, a.transform.position);
                float distB = Vector3.Distance(playerPos, b.transform.position);
                return distA.CompareTo(distB);
            });

            int totalDeposited = 0;
            int containersCount = 0;

            foreach (Container container in searchList)
            {
                Inventory? containerInv = container.GetInventory();
                if (containerInv == null) continue;

                if (container.m_nview != null && container.m_nview.IsValid())
                {
                    // The inventory is reloaded from network data before it is read, so the name
                    // set reflects what is stored.
                    container.Load();
                }

                List<ItemDrop.ItemData>? containerItems = containerInv.GetAllItems();
                // Empty chests are skipped. They offer no name to match, so even smart grouping
                // never targets them.
                if (containerItems == null || containerItems.Count == 0) continue;

                // Matching uses the shared name alone, so a different quality or variant still
                // counts as the same item.
                HashSet<string> containerUniqueNames = new HashSet<string>();
                foreach (ItemDrop.ItemData item in containerItems)
                {
                    containerUniqueNames.Add(item.m_shared.m_name);
                }

                // A copy is made because RemoveItem changes the player inventory while this loop
                // runs.
                List<ItemDrop.ItemData> playerItems = new List<ItemDrop.ItemData>(playerInv.GetAllItems());
                int depositedInThisChest = 0;

                foreach (ItemDrop.ItemData item in playerItems)
                {
                    if (SmartContainers.ShouldIgnoreItem(item, playerInv)) continue;

                    bool canDeposit = containerUniqueNames.Contains(item.m_shared.m_name);
                    if (!canDeposit && QuickStackPlugin.EnableSmartGrouping.Value == QuickStackPlugin.Toggle.On)
                    {
                        ItemCategory category = SmartContainers.GetItemCategory(item);
                        if (category != ItemCategory.None)
                        {
                            canDeposit = SmartContainers.ContainerHasCategory(container, category);
                        }
                    }

                    if (canDeposit)
                    {
                        // The stack size is taken before AddItem, because a partial add is
                        // detected by the stack shrinking afterwards.
                        int amount = item.m_stack;
                        if (containerInv.AddItem(item))
                        {
                            playerInv.RemoveItem(item);
                            depositedInThisChest += amount;
                            totalDeposited += amount;
                        }
                        else
                        {
                            // Example: a stack of 50 that is down to 20 after a failed add counts
                            // 30 as deposited. It stays in the player inventory unless it reaches
                            // 0.
                            int actuallyAdded = amount - item.m_stack;
                            if (actuallyAdded > 0)
                            {
                                depositedInThisChest += actuallyAdded;
                                totalDeposited += actuallyAdded;
                                if (item.m_stack <= 0)
                                {
                                    playerInv.RemoveItem(item);
                                }
                            }
                        }
                    }
                }

                // Only chests that actually received items are counted, saved and highlighted.
                if (depositedInThisChest > 0)
                {
                    containersCount++;

                    // Claim ownership of specific container if the current network peer is not the owner
                    if (container.m_nview != null && container.m_nview.IsValid() && !container.m_nview.IsOwner())
                    {
                        // Ownership is requested before Changed and Save, so the write follows
                        // this peer's claim.
                        container.m_nview.ClaimOwnership();
                    }

                    containerInv.Changed(false, false);
                    container.Save();

                    // The highlight receives this chest's own count, not the running total.
                    ContainerHighlight.Trigger(container, depositedInThisChest);
                }
            }

            if (containersCount > 0)
            {
                // The player inventory is marked changed once, after all chests, and not once per
                // item.
                playerInv.Changed(false, false);

                // Nice quick sound effect
                if (InventoryGui.instance != null && InventoryGui.instance.m_moveItemEffects != null)
                {
                    InventoryGui.instance.m_moveItemEffects.Create(player.transform.position, Quaternion.identity);
                }

                player.Message(MessageHud.MessageType.TopLeft, $"Quick Stack: guardou {totalDeposited} itens em {containersCount} baú(s)!");
            }
            else
            {
                // Reached when chests were in range but none took any item.
                player.Message(MessageHud.MessageType.TopLeft, "Quick Stack: nenhum item correspondente para guardar");
            }
        }
    }
}
