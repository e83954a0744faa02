/*
 * A StockInventory plus its StockInventoryLine list; any IMetadataContentObjs member comes from
 * StockInventory, as none is declared here.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models
{
    public class StockInventoryResponseModel : StockInventory,IMetadataContentObjs
    {
        public List<StockInventoryLine> StockInventoryLines { get; set; }
    }
}
