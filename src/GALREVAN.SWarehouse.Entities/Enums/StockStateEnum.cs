namespace GALREVAN.SWarehouse.Entities.Enums
{
    /// <summary>
    /// State of a stock voucher (picking, inventory) and of its moves and move lines.
    /// Entities store the member name as text in <c>State</c> beside <c>StateObj</c>:
    /// pickings in lower case (StockPickingRepository compares <c>ToString().ToLower()</c>),
    /// moves, move lines and inventories as written here (StockMoveLineRepository compares <c>ToString()</c>).
    /// Created (0) is the state of a voucher saved without one; StockInventoryRepository.DeleteAsync deletes only those.
    /// </summary>
    public enum StockStateEnum
    {
        Created = 0,
        Draft = 1,
        Confirmed = 2,
        Approved = 3,
        PartiallyDone = 4,
        Done = 5,
        Posted = 6
    }
}
