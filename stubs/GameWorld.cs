// Stand-in for the game's world objects (Player, Container, Piece, crafting stations and recipes,
// wards, tombstones, networked views and their data) and its singletons (ZoneSystem, DLCMan,
// Localization, Chat, MessageHud, DamageText, EffectList). Network state lives in this process: an
// RPC is delivered to the handlers the object registered. Every answer the plugin branches on comes
// from state that the host sets. HUD messages and floating text are printed to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ZDOVars
{
    public static readonly string s_fuel = "fuel";
    public static readonly string s_queued = "queued";
    public static readonly string s_items = "items";
}

/// <summary>An object's networked data: named values, an owner and a revision that each write raises.</summary>
public class ZDO
{
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    public long m_owner;
    public uint DataRevision { get; private set; }

    public float GetFloat(string name, float defaultValue = 0f) => m_values.TryGetValue(name, out object v) ? (float)v : defaultValue;
    public string GetString(string name, string defaultValue = "") => m_values.TryGetValue(name, out object v) ? (string)v : defaultValue;

    public void Set(string name, object value)
    {
        m_values[name] = value;
        DataRevision++;
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>This peer's id; a new object's data is owned by the peer that made it.</summary>
    public static long s_localPeer = 1;

    readonly ZDO m_zdo = new ZDO { m_owner = s_localPeer };
    readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo.m_owner == s_localPeer;
    public void ClaimOwnership() => m_zdo.m_owner = s_localPeer;

    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    /// <summary>Delivers the call to the handler registered under the name, with this peer as sender;
    /// the handler reads as many parameters as it takes.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!m_functions.TryGetValue(method, out Delegate f)) return;
        int count = f.Method.GetParameters().Length - 1;
        f.DynamicInvoke(new object[] { s_localPeer }.Concat(parameters.Take(count)).ToArray());
    }
}

public class Piece : MonoBehaviour
{
    public static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public string m_dlc = "";

    void Awake() => s_allPieces.Add(this);
    void OnDestroy() => s_allPieces.Remove(this);

    /// <summary>The world key under which building this piece costs nothing.</summary>
    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public int m_extraAmountOnlyOneIngredient;
        public bool m_upgraderResource;

        /// <summary>The base amount at quality 1 (or none given); each upgrade level costs m_amountPerLevel more.</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class CraftingStation : MonoBehaviour
{
    static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    public string m_name = "";
    public bool m_upgrader;
    public float m_rangeBuild = 20f;

    void Awake() => s_allStations.Add(this);
    void OnDestroy() => s_allStations.Remove(this);

    public static bool HaveBuildStationInRange(string name, Vector3 point) =>
        s_allStations.Any(s => s.m_name == name && Vector3.Distance(s.transform.position, point) <= s.m_rangeBuild);
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_requireOnlyOneIngredient;

    /// <summary>For a single-ingredient recipe: the first ingredient the local player's bag holds
    /// (else the first listed) and how many of it a craft of this quality takes.</summary>
    public void GetAmount(int quality, out int amount, out ItemDrop.ItemData resourceItem, int craftMultiplier = 1)
    {
        Inventory bag = Player.m_localPlayer.GetInventory();
        Piece.Requirement req = m_resources.Where(r => r.m_resItem).OrderBy(r => bag.ContainsItemByName(r.m_resItem.m_itemData.m_shared.m_name) ? 0 : 1).FirstOrDefault();
        amount = req == null ? 0 : req.GetAmount(quality) * craftMultiplier;
        resourceItem = req?.m_resItem.m_itemData;
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Baú";
    public int m_width = 5;
    public int m_height = 2;
    public ZNetView m_nview;
    /// <summary>A private chest opens only for the player who built it.</summary>
    public bool m_privateChest;
    public long m_creator;

    Inventory m_inventory;
    bool m_inUse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() => m_nview = GetComponent<ZNetView>();

    void OnDestroy() => OnDestroyed();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDestroyed() { }

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, m_width, m_height);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckAccess(long playerID) => !m_privateChest || m_creator == playerID;

    public bool IsInUse() => m_inUse;
    public void SetInUse(bool inUse) => m_inUse = inUse;

    /// <summary>Reloads the contents from the networked data; in this stand-in no other peer writes
    /// them, so the contents in memory are already current.</summary>
    public void Load() { }

    /// <summary>Writes the contents to the networked data.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save() => m_nview?.GetZDO().Set(ZDOVars.s_items, string.Join(";", GetInventory().GetAllItems().Select(i => $"{i.m_shared.m_name}x{i.m_stack}@{i.m_gridPos}")));
}

public class TombStone : MonoBehaviour { }

/// <summary>A ward: inside its radius only permitted players may use things.</summary>
public class PrivateArea : MonoBehaviour
{
    static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;
    public bool m_localPlayerPermitted;

    void Awake() => s_allAreas.Add(this);
    void OnDestroy() => s_allAreas.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) =>
        s_allAreas.All(a => a.m_localPlayerPermitted || Vector3.Distance(a.transform.position, point) > a.m_radius + radius);
}

public enum GlobalKeys { NoBuildCost, NoCraftCost, NoWorkbench }

public class ZoneSystem
{
    public static ZoneSystem instance = new ZoneSystem();
    public readonly HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public class DLCMan
{
    public static DLCMan instance = new DLCMan();
    public readonly HashSet<string> m_installed = new HashSet<string>();

    public bool IsDLCInstalled(string name) => m_installed.Contains(name);
}

/// <summary>Translates tokens such as "$item_wood" with the words the host gives; others stay as written.</summary>
public class Localization
{
    public static Localization instance = new Localization();
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string Localize(string text) => m_words.TryGetValue(text.TrimStart('$'), out string word) ? word : text;
}

public class Chat
{
    public static Chat instance = new Chat();
    public bool m_chatWindowVisible;

    public bool IsChatDialogWindowVisible() => m_chatWindowVisible;
}

public class MessageHud
{
    public enum MessageType { TopLeft, Center }
}

public class DamageText
{
    public static DamageText instance = new DamageText();

    public enum TextType { Heal }

    public void ShowText(TextType type, Vector3 pos, string text, bool player = false) => Console.WriteLine($"[floating text {pos}] {text}");
}

/// <summary>Visual and sound effects; nothing is rendered or played in this stand-in.</summary>
public class EffectList
{
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) => new GameObject[0];
}
