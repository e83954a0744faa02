/*
 * Pairs a stock picking's Guid with its display name, as the result shape for a create operation.
 */
using GALREVAN.Framework.Business.Core;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Business.Models
{
    public class CreateStockResponseModel
    {
        public Guid StockPickingId { get; set; }
        public string StockPickingName { get; set; }
    }
}
