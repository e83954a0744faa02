/*
 * Like StockInventoryResponseModel, but it also carries the inventory's StockMoveModel list; any
 * IMetadataContentObjs member comes from StockInventory, since none is declared here.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models
{
    public class StockInventoryResponseModelV2 : StockInventory,IMetadataContentObjs
    {
        public List<StockInventoryLine> StockInventoryLines { get; set; }
        public List<StockMoveModel> StockMoves { get; set; }
    }
}
