/*
 * Returns the id and name of a created stock picking.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class CreateStockResponseModel
    {
        public Guid StockPickingId { get; set; }
        public string StockPickingName { get; set; }
    }
}
