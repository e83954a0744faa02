/*
 * Request body that holds a list of stock move line entities for an inventory.
 */
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    public class StockMoveInventoryRequestModel
    {
        public List<Entities.StockMoveLine> Movelines { get; set; }
    }
}
