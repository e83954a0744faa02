/*
 * Names the records to delete by their Guids in DeleteIds, along with an Origin string.
 */
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    public class DeleteStockInventoryRequestModel
    {

        public string Origin { get; set; }
 
        public Guid[] DeleteIds { get; set; }
    }

    
}
