/*
 * Pairs a stock inventory's inherited entity fields with its list of lines, and implements
 * IMetadataContentObjs.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Utils.Helper;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Models
{
    public class StockInventoryModel : StockInventory, IMetadataContentObjs
    {
        public List<StockInventoryLine> StockInventoryLines { get; set; }


        public StockInventoryModel()
        {

        }
    }
}
