namespace QuickStack
{
    /// <summary>
    /// The bag's usable grid is the game's base player grid of 8 by 4; a cell outside it belongs to
    /// an extra slot that another mod may add, and its item is left where it is.
    /// </summary>
    public static class PlayerInventoryHelper
    {
        private const int BaseWidth = 8;
        private const int BaseHeight = 4;

        public static int GetPlayerInventoryWidth(Inventory inventory)
        {
            return System.Math.Min(BaseWidth, inventory.GetWidth());
        }

        public static int GetPlayerInventoryHeight(Inventory inventory)
        {
            return System.Math.Min(BaseHeight, inventory.GetHeight());
        }

        public static bool IsExtraSlot(ItemDrop.ItemData item, Inventory inventory)
        {
            return item.m_gridPos.x >= GetPlayerInventoryWidth(inventory) || item.m_gridPos.y >= GetPlayerInventoryHeight(inventory);
        }
    }
}
