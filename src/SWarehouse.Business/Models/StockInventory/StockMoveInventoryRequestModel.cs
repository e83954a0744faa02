using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    public class StockMoveInventoryRequestModel
    {
        public List<StockMoveLine> Movelines { get; set; }
    }
}
