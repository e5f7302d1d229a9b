// Stand-in for the game's Player: the local player's bag (8 by 4), identity and state that the host
// sets, and the game's plain requirement checks and resource use for crafting and building, from
// the bag alone. HUD messages are printed to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public long m_playerID;
    public bool m_dead;
    public bool m_teleporting;
    public CraftingStation m_currentStation;
    public Dictionary<string, int> m_knownStations = new Dictionary<string, int>();

    readonly Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { }

    public Inventory GetInventory() => m_inventory;
    public long GetPlayerID() => m_playerID;
    public bool IsDead() => m_dead;
    public bool IsTeleporting() => m_teleporting;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0) => Console.WriteLine($"[HUD {type}] {msg}");

    /// <summary>The stand-in has no queue of timed equip actions, so there is none to drop.</summary>
    public void RemoveEquipAction(ItemDrop.ItemData item) { }
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true) => item.m_equipped = false;

    /// <summary>At an upgrading station only upgrade resources count; elsewhere only the others.</summary>
    bool ForThisStation(Piece.Requirement req) => m_currentStation ? m_currentStation.m_upgrader == req.m_upgraderResource : !req.m_upgraderResource;

    int Count(Piece.Requirement req) => m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        var reqs = piece.m_resources.Where(r => r.m_resItem && ForThisStation(r)).ToList();
        bool Enough(Piece.Requirement r) => Count(r) >= (discover ? 1 : r.GetAmount(qualityLevel) * amount);
        return piece.m_requireOnlyOneIngredient ? reqs.Any(Enough) : reqs.All(Enough);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData GetFirstRequiredItem(Inventory inventory, Recipe recipe, int qualityLevel, out int amount, out int extraAmount, int craftMultiplier)
    {
        foreach (Piece.Requirement req in recipe.m_resources.Where(r => r.m_resItem && ForThisStation(r)))
        {
            amount = req.GetAmount(qualityLevel) * craftMultiplier;
            extraAmount = req.m_extraAmountOnlyOneIngredient;
            if (inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) >= amount)
                return inventory.GetItem(req.m_resItem.m_itemData.m_shared.m_name);
        }
        amount = extraAmount = 0;
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements.Where(r => r.m_resItem && ForThisStation(r)))
            m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * multiplier, itemQuality);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece.m_craftingStation && !m_knownStations.ContainsKey(piece.m_craftingStation.m_name)) return false;
        if (mode == RequirementMode.IsKnown) return true;
        if (mode == RequirementMode.CanBuild && piece.m_craftingStation && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position)) return false;
        return piece.m_resources.Where(r => r.m_resItem).All(r => Count(r) >= (mode == RequirementMode.CanBuild ? r.m_amount : 1));
    }

    /// <summary>Places a copy of the piece at pos when the player has what it needs, then pays for it.</summary>
    public Piece PlacePiece(Piece piece, Vector3 pos)
    {
        if (!HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return null;
        }
        Piece placed = new GameObject(piece.gameObject.name).AddComponent<Piece>();
        placed.transform.position = pos;
        placed.m_name = piece.m_name;
        ConsumeResources(piece.m_resources, 0);
        return placed;
    }
}
