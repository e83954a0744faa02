/*
 * Request shape pairing an origin string with the ids to delete.
 */
using System;
namespace GALREVAN.SWarehouse.Business.Services.Stock.StockInventory.Models
{
    public class DeleteStockInventoryRequestModel
    {
        public string Origin { get; set; }
        public Guid[] DeleteIds { get; set; }
    }
}
