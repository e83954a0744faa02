namespace GALREVAN.SWarehouse.Entities.Enums
{
    /// <summary>
    /// Usage of a stock location. The member names are stored as text in <c>StockLocation.Usage</c>
    /// and go into generated location ids and codes (StockLocationUtils): keep their spelling.
    /// </summary>
    public enum StockLocationUsage
    {
        View = 0,
        Internal = 1,
        WHInventory = 2
    }
}
