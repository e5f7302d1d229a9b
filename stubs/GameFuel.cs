// Stand-in for the game's fuelled devices (Fireplace, Smelter, CookingStation): each keeps its fuel,
// and a smelter its queue of ore prefab names, in its networked data, and changes them when its
// registered RPCs are delivered. The fuel they burn over time is left out.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Fireplace : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public float m_maxFuel = 10f;
    public bool m_canRefill = true;
    public bool m_infiniteFuel;
    public EffectList m_fuelAddedEffects = new EffectList();
    public ZNetView m_nview;

    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register<float>("RPC_AddFuelAmount", RPC_AddFuelAmount);
    }

    void RPC_AddFuelAmount(long sender, float amount)
    {
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_fuel, Mathf.Clamp(zdo.GetFloat(ZDOVars.s_fuel) + amount, 0f, m_maxFuel));
    }
}

public class Smelter : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 20;
    public int m_maxOre = 10;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_oreAddedEffects = new EffectList();
    public ZNetView m_nview;

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register<string>("RPC_AddOre", RPC_AddOre);
    }

    public float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
    List<string> Queue() => m_nview.GetZDO().GetString(ZDOVars.s_queued).Split(',').Where(s => s != "").ToList();
    public int GetQueueSize() => Queue().Count;
    public string GetQueuedOre() => Queue().FirstOrDefault() ?? "";

    void RPC_AddFuel(long sender)
    {
        if (GetFuel() + 1f <= m_maxFuel) m_nview.GetZDO().Set(ZDOVars.s_fuel, GetFuel() + 1f);
    }

    /// <summary>Queues one unit of ore, named by its prefab, when the smelter converts it and has room.</summary>
    void RPC_AddOre(long sender, string name)
    {
        if (GetQueueSize() >= m_maxOre || !m_conversion.Any(c => c.m_from.gameObject.name == name)) return;
        m_nview.GetZDO().Set(ZDOVars.s_queued, string.Join(",", Queue().Append(name)));
    }
}

public class CookingStation : MonoBehaviour
{
    public bool m_useFuel;
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 10;
    public EffectList m_fuelAddedEffects = new EffectList();
    public ZNetView m_nview;

    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
    }

    public float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);

    void RPC_AddFuel(long sender)
    {
        if (GetFuel() + 1f <= m_maxFuel) m_nview.GetZDO().Set(ZDOVars.s_fuel, GetFuel() + 1f);
    }
}
