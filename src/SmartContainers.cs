/*
 * Sorts a player's items into nearby chests. GetItemCategory buckets an item by its type flags and
 * by substring tests on its internal, drop-prefab and localized names. FindTargetContainerForItem
 * first picks a chest that already holds the same item name, then, with smart grouping on, one
 * holding an item of the same category. RouteItemFromPlayer and RouteAllMatchingFromPlayer move
 * stacks into the chosen chest, claim network ownership, save it, mark inventories changed,
 * highlight the chest and post a message. Harmony prefixes on InventoryGui apply this to
 * shift-clicks and drops from the player grid, to the stack-all button and to closing an empty
 * chest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuickStack
{
    public static class SmartContainers
    {
        /// <summary>
        /// Runs the category tests in a fixed order and returns the first that matches, so an item
        /// fitting several buckets gets the earliest one. For example, an item whose name contains
        /// both "trophy" and "arrow" is Trophies, and any item with m_value above zero is Valuables
        /// before the wood, ore and food tests are reached. A null item or null shared data gives
        /// None.
        /// </summary>
        public static ItemCategory GetItemCategory(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
                return ItemCategory.None;

            // All three names are lowercased with the invariant culture so the lowercase literals
            // below match regardless of the source casing or the machine's locale.
            string name = item.m_shared.m_name.ToLowerInvariant();
            // Without a drop prefab the prefab-name tests have no name to match, so only the
            // internal and localized names decide.
            string prefabName = item.m_dropPrefab != null ? item.m_dropPrefab.name.ToLowerInvariant() : "";
            // The localized name is matched against Portuguese words, in both accented and
            // unaccented spellings, alongside the English internal names.
            string localized = (Localization.instance != null) ? Localization.instance.Localize(item.m_shared.m_name).ToLowerInvariant() : "";

            ItemDrop.ItemData.ItemType t = item.m_shared.m_itemType;
            // The Trophy item type alone is enough, so a trophy whose name lacks the word still
            // lands here.
            if (t == ItemDrop.ItemData.ItemType.Trophy ||
                name.Contains("trophy") ||
                prefabName.Contains("trophy") ||
                localized.Contains("troféu") ||
                localized.Contains("trofeu"))
                return ItemCategory.Trophies;

            // Both ammo item types count, so AmmoNonEquipable stacks are grouped with equipable
            // ammo.
            if (t == ItemDrop.ItemData.ItemType.Ammo ||
                t == ItemDrop.ItemData.ItemType.AmmoNonEquipable ||
                name.Contains("arrow") || prefabName.Contains("arrow") ||
                name.Contains("bolt") || prefabName.Contains("bolt") ||
                localized.Contains("flecha") || localized.Contains("virote"))
                return ItemCategory.Ammo;

            // Besides drink flags and name words, any item with a consume status effect and no
            // food value counts as a potion. This catches consumables whose names match none of
            // the words listed.
            if (item.m_shared.m_isDrink ||
                name.Contains("mead") || prefabName.Contains("mead") || localized.Contains("hidromel") ||
                name.Contains("potion") || prefabName.Contains("potion") || localized.Contains("poção") || localized.Contains("pocao") ||
                name.Contains("elixir") || name.Contains("barleywine") || name.Contains("brew") || name.Contains("tonic") ||
                (item.m_shared.m_consumeStatusEffect != null && item.m_shared.m_food <= 0))
                return ItemCategory.PotionsAndMead;

            // A positive m_value on its own makes an item Valuables, whatever else its name says.
            if (item.m_shared.m_value > 0 ||
                name.Contains("coins") || prefabName.Contains("coins") || localized.Contains("moeda") ||
                name.Contains("ruby") || prefabName.Contains("ruby") || localized.Contains("rubi") ||
                name.Contains("amber") || prefabName.Contains("amber") || localized.Contains("âmbar") || localized.Contains("ambar") ||
                name.Contains("necklace") ||
                name.Contains("thunderstone") ||
                name.Contains("bloodstone") || prefabName.Contains("bloodstone") ||
                name.Contains("iolite") || prefabName.Contains("iolite") ||
                name.Contains("jade") || prefabName.Contains("jade"))
                return ItemCategory.Valuables;

            // "coal" is tested only on the prefab name, while "charcoal" is tested on the internal
            // name.
            if (name.Contains("wood") || prefabName.Contains("wood") || localized.Contains("madeira") ||
                name.Contains("roundlog") || prefabName.Contains("roundlog") ||
                name.Contains("elderbark") || name.Contains("ancientbark") || localized.Contains("casca") ||
                name.Contains("ashwood") || prefabName.Contains("ashwood") ||
                name.Contains("frostwood") || prefabName.Contains("frostwood") ||
                name.Contains("icewood") || prefabName.Contains("icewood") ||
                name.Contains("glacierwood") || prefabName.Contains("glacierwood") ||
                name.Contains("charcoal") || prefabName.Contains("coal") || localized.Contains("carvão") || localized.Contains("carvao"))
                return ItemCategory.Wood;

            // Plain substring tests on short words such as "ore", "tin" and "iron" also match
            // longer names that contain them (except "core", left to the eitr check), and this
            // check runs before the seed, food and stone checks.
            if ((name.Contains("ore") && !name.Contains("core")) || (prefabName.Contains("ore") && !prefabName.Contains("core")) || localized.Contains("minério") || localized.Contains("minerio") ||
                name.Contains("scrap") || prefabName.Contains("scrap") || localized.Contains("sucata") ||
                name.Contains("copper") || prefabName.Contains("copper") || localized.Contains("cobre") ||
                name.Contains("tin") || prefabName.Contains("tin") || localized.Contains("estanho") ||
                name.Contains("bronze") || prefabName.Contains("bronze") ||
                name.Contains("iron") || prefabName.Contains("iron") || localized.Contains("ferro") ||
                name.Contains("silver") || prefabName.Contains("silver") || localized.Contains("prata") ||
                name.Contains("blackmetal") || prefabName.Contains("blackmetal") ||
                name.Contains("flametal") || prefabName.Contains("flametal") ||
                name.Contains("frometal") || prefabName.Contains("frometal") ||
                name.Contains("frostmetal") || prefabName.Contains("frostmetal") ||
                name.Contains("titanium") || prefabName.Contains("titanium"))
                return ItemCategory.OresAndMetals;

            // "cone" is a plain substring, so any name containing those letters becomes
            // SeedsAndCrops unless an earlier test already matched it.
            if (name.Contains("seed") || prefabName.Contains("seed") || localized.Contains("semente") ||
                name.Contains("cone") || prefabName.Contains("cone") || localized.Contains("pinha") ||
                name.Contains("acorn") || localized.Contains("bolota") ||
                name.Contains("carrot") || name.Contains("turnip") || name.Contains("onion") ||
                name.Contains("barley") || name.Contains("flax") ||
                name.Contains("magecap") || name.Contains("jotunpuffs") ||
                name.Contains("vineberry") || name.Contains("fiddlehead") ||
                name.Contains("frostfern") || name.Contains("icefern"))
                return ItemCategory.SeedsAndCrops;

            // The "moltencore" and "glaciercore" tests are reachable because the ore test above
            // skips names containing "core".
            if (name.Contains("eitr") || prefabName.Contains("eitr") ||
                name.Contains("sap") || prefabName.Contains("sap") || localized.Contains("seiva") ||
                name.Contains("softtissue") ||
                name.Contains("moltencore") ||
                name.Contains("wisp") ||
                name.Contains("guck") ||
                name.Contains("frostessence") || prefabName.Contains("frostessence") ||
                name.Contains("glaciercore") || prefabName.Contains("glaciercore"))
                return ItemCategory.MagicAndEitr;

            // Any item with a positive food value, or of type Fish, is food even when its name
            // matches none of the words.
            if (item.m_shared.m_food > 0 || t == ItemDrop.ItemData.ItemType.Fish ||
                name.Contains("meat") || prefabName.Contains("meat") || localized.Contains("carne") ||
                name.Contains("fish") || prefabName.Contains("fish") || localized.Contains("peixe") ||
                name.Contains("tail") || localized.Contains("cauda") ||
                name.Contains("mushroom") || localized.Contains("cogumelo") ||
                name.Contains("berry") || localized.Contains("baga") || localized.Contains("amora") ||
                name.Contains("sausage") || localized.Contains("linguiça") || localized.Contains("linguica") ||
                name.Contains("soup") || localized.Contains("sopa") ||
                name.Contains("stew") || localized.Contains("ensopado") ||
                name.Contains("pie") || localized.Contains("torta") ||
                name.Contains("feast") || localized.Contains("banquete") ||
                name.Contains("piddle") || name.Contains("asksvin") || name.Contains("volture") || name.Contains("mammoth") || prefabName.Contains("mammoth") ||
                name.Contains("polar") || prefabName.Contains("polar") || name.Contains("frostberry") || name.Contains("arctic") ||
                name.Contains("seaweed") || name.Contains("cinnamon") || name.Contains("spices") || name.Contains("bread") || name.Contains("flour") || name.Contains("honey") || localized.Contains("mel"))
                return ItemCategory.FoodAndCooking;

            // "tar" is a plain substring, so any name still unclaimed that contains those letters
            // lands in StonesAndBuilding.
            if (name.Contains("stone") || prefabName.Contains("stone") || localized.Contains("pedra") ||
                name.Contains("grausten") || prefabName.Contains("grausten") || localized.Contains("grausten") || localized.Contains("rocha cinzenta") ||
                name.Contains("flint") || localized.Contains("sílex") || localized.Contains("silex") ||
                name.Contains("blackmarble") || localized.Contains("mármore") || localized.Contains("marmore") ||
                name.Contains("tar") || localized.Contains("piche"))
                return ItemCategory.StonesAndBuilding;

            // This is the last bucket, so its broad substrings such as "fur" and "scale" only see
            // items that every earlier test rejected.
            if (name.Contains("hide") || name.Contains("pelt") || localized.Contains("couro") || localized.Contains("pele") ||
                name.Contains("leather") || localized.Contains("fragmento de couro") ||
                name.Contains("resin") || localized.Contains("resina") ||
                name.Contains("bone") || localized.Contains("osso") ||
                name.Contains("chitin") || localized.Contains("quitina") ||
                name.Contains("feather") || localized.Contains("pena") ||
                name.Contains("scale") || localized.Contains("escama") ||
                name.Contains("sinew") || localized.Contains("tendão") || localized.Contains("tendao") ||
                name.Contains("bilebag") || localized.Contains("bile") ||
                name.Contains("freezegland") || prefabName.Contains("freezegland") || localized.Contains("congelamento") ||
                name.Contains("iceshard") || prefabName.Contains("iceshard") ||
                name.Contains("glaciershard") || prefabName.Contains("glaciershard") ||
                name.Contains("tusk") || name.Contains("fur") || localized.Contains("presa") || localized.Contains("pelo"))
                return ItemCategory.CreatureMaterials;

            // Unmatched items return None, and ContainerHasCategory refuses None, so they are only
            // routed by exact name.
            return ItemCategory.None;
        }

        /// <summary>
        /// Returns true as soon as any item in the chest falls into the given category. Because
        /// each item is recategorized on every call, the cost grows with the chest's item count.
        /// Asking about None always returns false.
        /// </summary>
        public static bool ContainerHasCategory(Container container, ItemCategory category)
        {
            if (container == null || category == ItemCategory.None) return false;

            Inventory inv = container.GetInventory();
            if (inv == null) return false;

            foreach (var item in inv.GetAllItems())
            {
                if (GetItemCategory(item) == category)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for items that routing must leave in place: null, equipped, quest items,
        /// items in extra slots, items in the hotbar row (grid y of 0) when ProtectHotbar is on,
        /// and items with a max stack of 1 or less when IgnoreNonStackable is on. Trophies are
        /// exempt from the non-stackable rule.
        /// </summary>
        public static bool ShouldIgnoreItem(ItemDrop.ItemData item, Inventory playerInv)
        {
            if (item == null) return true;
            if (item.m_equipped) return true;
            if (item.m_shared.m_questItem) return true;
            if (PlayerInventoryHelper.IsExtraSlot(item, playerInv)) return true;
            if (QuickStackPlugin.ProtectHotbar.Value == QuickStackPlugin.Toggle.On && item.m_gridPos.y == 0) return true;
            if (QuickStackPlugin.IgnoreNonStackable.Value == QuickStackPlugin.Toggle.On && item.m_shared.m_maxStackSize <= 1 && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy)
                return true;
            return false;
        }

        /// <summary>
        /// Tries candidates in this order and returns the first that can take the whole stack: the
        /// open chest if it already holds the same item name, then other nearby chests holding that
        /// name in list order. With smart grouping on, it then tries the open chest if it holds the
        /// same category, then other nearby chests of that category. A chest with room for only
        /// part of the stack is skipped. Null means no candidate qualified.
        /// </summary>
        public static Container FindTargetContainerForItem(Player player, ItemDrop.ItemData item, Container currentContainer)
        {
            if (player == null || item == null) return null;

            Inventory playerInv = player.GetInventory();
            if (ShouldIgnoreItem(item, playerInv)) return null;

            // The nearby list is fetched once and reused for both the name pass and the category
            // pass.
            List<Container> containers = CraftFromContainers.GetNearbyContainers(player);

            if (currentContainer != null && currentContainer.GetInventory() != null && currentContainer.GetInventory().ContainsItemByName(item.m_shared.m_name))
            {
                if (currentContainer.GetInventory().CanAddItem(item, item.m_stack))
                    return currentContainer;
            }

            foreach (var c in containers)
            {
                // The open chest was already tried before this loop, so it is skipped here.
                if (c == currentContainer) continue;
                Inventory inv = c.GetInventory();
                if (inv != null && inv.ContainsItemByName(item.m_shared.m_name))
                {
                    if (inv.CanAddItem(item, item.m_stack))
                        return c;
                }
            }

            if (QuickStackPlugin.EnableSmartGrouping.Value == QuickStackPlugin.Toggle.On)
            {
                ItemCategory cat = GetItemCategory(item);
                if (cat != ItemCategory.None)
                {
                    if (currentContainer != null && ContainerHasCategory(currentContainer, cat))
                    {
                        if (currentContainer.GetInventory().CanAddItem(item, item.m_stack))
                            return currentContainer;
                    }

                    foreach (var c in containers)
                    {
                        if (c == currentContainer) continue;
                        if (ContainerHasCategory(c, cat))
                        {
                            Inventory inv = c.GetInventory();
                            // ContainerHasCategory only returns true for a chest with a non-null
                            // inventory, so inv is not null here.
                            if (inv.CanAddItem(item, item.m_stack))
                                return c;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Moves one item stack to the chest FindTargetContainerForItem picks and returns true if
        /// any of it moved. It returns false when no target exists or the target is the open chest,
        /// leaving the caller's default behavior to handle the click.
        /// </summary>
        public static bool RouteItemFromPlayer(Player player, ItemDrop.ItemData item, Container currentContainer)
        {
            Container target = FindTargetContainerForItem(player, item, currentContainer);
            if (target == null || target == currentContainer) return false;

            Inventory playerInv = player.GetInventory();
            Inventory targetInv = target.GetInventory();

            int originalStack = item.m_stack;
            // A successful AddItem means the whole item went in, so the player's copy is removed.
            // On failure, a smaller m_stack shows a partial move: the item is removed only if
            // nothing is left, and if the stack is unchanged the method returns false before any
            // save.
            if (targetInv.AddItem(item))
            {
                playerInv.RemoveItem(item);
            }
            else
            {
                if (originalStack - item.m_stack > 0)
                {
                    if (item.m_stack <= 0)
                        playerInv.RemoveItem(item);
                }
                else
                {
                    return false;
                }
            }

            // Ownership is claimed before Save so the chest's new contents are written by this
            // client.
            if (target.m_nview != null && target.m_nview.IsValid() && !target.m_nview.IsOwner())
                target.m_nview.ClaimOwnership();

            targetInv.Changed(false, false);
            target.Save();
            playerInv.Changed(false, false);

            // The moved amount is the drop in m_stack if there is one, otherwise the whole
            // original stack. For example, a stack of 20 that keeps 5 after a partial add reports
            // 15, while a full add that leaves m_stack at 20 reports 20.
            int movedAmount = originalStack - item.m_stack > 0 ? (originalStack - item.m_stack) : originalStack;
            ContainerHighlight.Trigger(target, movedAmount);

            string targetName = target.m_name;
            // A chest with no name gets a fixed fallback label in the message.
            if (string.IsNullOrEmpty(targetName)) targetName = "Baú";
            player.Message(MessageHud.MessageType.TopLeft, string.Format("Roteado para {0}: {1} x{2}", targetName, item.m_shared.m_name, movedAmount));

            return true;
        }

        /// <summary>
        /// Routes every eligible item in the player's inventory, used by the stack-all hook. Each
        /// item is handled the way RouteItemFromPlayer handles one, and the player inventory is
        /// refreshed once at the end.
        /// </summary>
        public static void RouteAllMatchingFromPlayer(Player player, Container currentContainer)
        {
            Inventory playerInv = player.GetInventory();
            // The items are copied into a new list first because RemoveItem changes the player
            // inventory while the loop is still running.
            List<ItemDrop.ItemData> itemsToRoute = new List<ItemDrop.ItemData>(playerInv.GetAllItems());

            int routedCount = 0;
            foreach (var item in itemsToRoute)
            {
                if (ShouldIgnoreItem(item, playerInv)) continue;

                Container target = FindTargetContainerForItem(player, item, currentContainer);
                if (target != null && target != currentContainer)
                {
                    Inventory targetInv = target.GetInventory();
                    int originalStack = item.m_stack;
                    if (targetInv.AddItem(item))
                    {
                        playerInv.RemoveItem(item);
                        // On a full add the whole original stack counts toward the total. On a
                        // partial add only the difference counts, so routedCount totals moved
                        // units, not stacks.
                        routedCount += originalStack;
                    }
                    else
                    {
                        int moved = originalStack - item.m_stack;
                        if (moved > 0)
                        {
                            routedCount += moved;
                            if (item.m_stack <= 0)
                                playerInv.RemoveItem(item);
                        }
                    }

                    // The ownership claim, save and highlight run for every target found, whatever
                    // amount AddItem moved. The highlight is given the original stack size, not
                    // the moved amount.
                    if (target.m_nview != null && target.m_nview.IsValid() && !target.m_nview.IsOwner())
                        target.m_nview.ClaimOwnership();

                    targetInv.Changed(false, false);
                    target.Save();
                    ContainerHighlight.Trigger(target, originalStack);
                }
            }

            // The player inventory is refreshed and the summary message shown only when at least
            // one unit moved.
            if (routedCount > 0)
            {
                playerInv.Changed(false, false);
                player.Message(MessageHud.MessageType.TopLeft, string.Format("Roteamento inteligente: {0} itens distribuídos nos baús da base!", routedCount));
            }
        }
    }

    [HarmonyLib.HarmonyPatch]
    public static class SmartContainersPatches
    {
        /// <summary>
        /// Returning false skips the original OnSelectedItem, and returning true lets it run. The
        /// original keeps control whenever there is no local player, the player is teleporting,
        /// routing is off, either Ctrl key is held, or no chest is open.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        [HarmonyLib.HarmonyPrefix]
        public static bool InventoryGui_OnSelectedItem_Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.IsTeleporting()) return true;

            if (QuickStackPlugin.EnableOpenContainerRouting.Value != QuickStackPlugin.Toggle.On) return true;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) return true;
            if (__instance.m_currentContainer == null) return true;

            // A move-modifier click with nothing being dragged, on an item outside the open
            // chest's grid, is routed to a matching chest. If routing fails, the method continues
            // to the drag check and then returns true, so the original handles the click.
            if (!__instance.m_dragGo && mod == InventoryGrid.Modifier.Move)
            {
                if (item == null || item.m_shared.m_questItem) return true;

                if (grid.GetInventory() != __instance.m_currentContainer.GetInventory())
                {
                    // The item is unequipped before routing; ShouldIgnoreItem rejects any item
                    // whose m_equipped flag is still set.
                    player.RemoveEquipAction(item);
                    player.UnequipItem(item, true);

                    if (SmartContainers.RouteItemFromPlayer(player, item, __instance.m_currentContainer))
                    {
                        if (__instance.m_moveItemEffects != null)
                            __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);
                        return false;
                    }
                }
            }

            // Handles dropping a stack dragged from the player inventory onto the open chest's
            // grid. If another nearby chest matches, the drop goes there instead of into the open
            // chest.
            if (__instance.m_dragGo && grid.GetInventory() == __instance.m_currentContainer.GetInventory() && __instance.m_dragInventory == player.GetInventory() && __instance.m_dragItem != null)
            {
                Container target = SmartContainers.FindTargetContainerForItem(player, __instance.m_dragItem, __instance.m_currentContainer);
                if (target != null && target != __instance.m_currentContainer)
                {
                    Inventory targetInv = target.GetInventory();
                    int amount = __instance.m_dragAmount;
                    // A clone carrying only m_dragAmount is added, so a partial drag moves only
                    // the chosen amount. The source loses that amount only after AddItem succeeds,
                    // and on failure nothing changes and the original drop runs.
                    ItemDrop.ItemData cloned = __instance.m_dragItem.Clone();
                    cloned.m_stack = amount;

                    if (targetInv.AddItem(cloned))
                    {
                        __instance.m_dragInventory.RemoveItem(__instance.m_dragItem, amount);
                        if (target.m_nview != null && target.m_nview.IsValid() && !target.m_nview.IsOwner())
                            target.m_nview.ClaimOwnership();

                        targetInv.Changed(false, false);
                        target.Save();
                        __instance.m_dragInventory.Changed(false, false);

                        ContainerHighlight.Trigger(target, amount);
                        if (__instance.m_moveItemEffects != null)
                            __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);

                        string targetName = target.m_name;
                        if (string.IsNullOrEmpty(targetName)) targetName = "Baú";
                        player.Message(MessageHud.MessageType.TopLeft, string.Format("Roteado para {0}: {1} x{2}", targetName, __instance.m_dragItem.m_shared.m_name, amount));

                        // Clearing the drag item ends the drag, since the original handler, which
                        // would normally finish it, is skipped.
                        __instance.SetupDragItem(null, null, 1);
                        __instance.UpdateCraftingPanel(false);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A void Harmony prefix never skips the original method, so OnStackAll still runs after
        /// the routing pass, on whatever stays in the player inventory.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(InventoryGui), "OnStackAll")]
        [HarmonyLib.HarmonyPrefix]
        public static void InventoryGui_OnStackAll_Prefix(InventoryGui __instance)
        {
            if (QuickStackPlugin.EnableOpenContainerRouting.Value != QuickStackPlugin.Toggle.On) return;
            if (__instance.m_currentContainer == null) return;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsTeleporting()) return;

            SmartContainers.RouteAllMatchingFromPlayer(player, __instance.m_currentContainer);
        }

        [HarmonyLib.HarmonyPatch(typeof(InventoryGui), "CloseContainer")]
        [HarmonyLib.HarmonyPrefix]
        public static void InventoryGui_CloseContainer_Prefix(InventoryGui __instance)
        {
            // A chest left empty is saved with ownership claimed, so its emptied state is kept; this
            // runs before the close, while the chest is still the current one.
            Container c = __instance.m_currentContainer;
            // Only a chest holding zero items is handled here; a chest with items left is not
            // touched by this prefix.
            if (c != null && c.GetInventory() != null && c.GetInventory().GetAllItems().Count == 0)
            {
                if (c.m_nview != null && c.m_nview.IsValid())
                {
                    // Without a valid network view the chest is neither claimed nor saved.
                    if (!c.m_nview.IsOwner()) c.m_nview.ClaimOwnership();
                    c.Save();
                }
            }
        }
    }
}
