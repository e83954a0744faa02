/*
 * View of the stock move lines for an inventory, with metadata values carried in
 * MetadataContentObjs for IMetadataContentObjs.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    public class StockInventoryViewModel : IMetadataContentObjs
    {
        public List<Entities.StockMoveLine> MoveLineDetail { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
