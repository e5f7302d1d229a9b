namespace QuickStack
{
    /// <summary>
    /// The groups SmartContainers.GetItemCategory files items into; None means no group, so the
    /// item is matched by its name alone.
    /// </summary>
    public enum ItemCategory
    {
        None,
        Trophies,
        Ammo,
        PotionsAndMead,
        Valuables,
        Wood,
        OresAndMetals,
        SeedsAndCrops,
        MagicAndEitr,
        FoodAndCooking,
        StonesAndBuilding,
        CreatureMaterials
    }
}
