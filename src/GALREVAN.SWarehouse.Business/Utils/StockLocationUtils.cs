/*
 * Builds an unsaved default StockLocation for a warehouse and usage. Id, Name and Code come from
 * the warehouse, and the other fields get fixed defaults. The three-argument overload forwards
 * with no parent.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Business.Utils
{
    public class StockLocationUtils
    {
        public static StockLocation CreateDefaultStockLocation(Guid applicationId, StockWarehouse warehouse, StockLocationUsage usage)
        {
            return CreateDefaultStockLocation(applicationId, warehouse, usage, null);
        }

        public static StockLocation CreateDefaultStockLocation(Guid applicationId, StockWarehouse warehouse, StockLocationUsage usage, Guid? parentId)
        {
            // A null warehouse yields null rather than an exception, so callers must check the
            // result.
            if (warehouse == null)
            {
                return null;
            }

            // Id prefers a stored id: ViewLocationId for View and LotStockId for WHInventory.
            // Otherwise, and for every other usage, it is generated from the warehouse Id plus
            // "-view" or "-" and the usage name. With Code "K1" and Name "Main", WHInventory gives
            // Name "K1-WHInventory" and Code "Main-WHInventory", while View gives Name "K1-view"
            // and Code "ViewLocations-Main".
            return new StockLocation()
            {
                ApplicationId = applicationId,
                Id = usage == StockLocationUsage.View ? warehouse.ViewLocationId.HasValue ? warehouse.ViewLocationId.Value : GuidUtils.GenerateGuidFromString($"{warehouse.Id}-view")
                    : usage == StockLocationUsage.WHInventory ? warehouse.LotStockId.HasValue ? warehouse.LotStockId.Value : GuidUtils.GenerateGuidFromString($"{warehouse.Id}-{usage.ToString()}")
                    : GuidUtils.GenerateGuidFromString($"{warehouse.Id}-{usage.ToString()}"),
                Name = usage == StockLocationUsage.View ? warehouse.Code + "-view" : warehouse.Code + "-" + usage.ToString(),
                Code = usage == StockLocationUsage.View ? "ViewLocations-" + warehouse.Name : warehouse.Name + "-" + usage.ToString(),
                UsageObj = usage,
                IsActive = true,
                PosX = 0,
                PosY = 0,
                PosZ = 0,
                ScrapLocation = false,
                ReturnLocation = false,
                ParentId = parentId
            };
        }
    }
}
