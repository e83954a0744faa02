/*
 * Response for a stock inventory that inherits every field of the inventory entity, adds its
 * inventory lines and is typed as IMetadataContentObjs.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    /// <summary>
    /// Model StockInventoryResponseModel
    /// </summary>
    public class StockInventoryResponseModel : Entities.StockInventory, IMetadataContentObjs
    {
        public List<Entities.StockInventoryLine> StockInventoryLines { get; set; }
    }
}
