/*
 * Builds the default stock location record for a warehouse and a given usage. The first overload
 * forwards to the second with no parent. The second reuses an id already stored on the warehouse
 * when there is one, otherwise it derives one from the warehouse id and usage, and fills fixed
 * defaults.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Models.StockWarehouses;
using S_ERP.SWarehouse.DB.Models;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class StockLocationUtils
    {
        public static StockLocation CreateDefaultStockLocation(Guid applicationId, StockWarehouse warehouse, StockLocationUsage usage)
        {
            // Passing null for parentId leaves ParentId unset on the new location.
            return CreateDefaultStockLocation(applicationId, warehouse, usage, null);
        }

        public static StockLocation CreateDefaultStockLocation(Guid applicationId, StockWarehouse warehouse, StockLocationUsage usage, Guid? parentId)
        {
            // A missing warehouse yields null rather than an exception, so callers must check the
            // result.
            if (warehouse == null)
            {
                return null;
            }

            // For internall, the stored ViewLocationId wins, else "{warehouse.Id}-view" is hashed
            // by GuidUtils. For Inventory, LotStockId wins, else for example
            // "{warehouse.Id}-Inventory". Other usages always use the derived form. Name uses
            // warehouse.Code and Code uses warehouse.Name, so with Code "WH1" and usage internall
            // the Name is "WH1-view".
            return new StockLocation
            {
                ApplicationId = applicationId,
                Id = usage switch
                {
                    StockLocationUsage.internall => warehouse.ViewLocationId.HasValue? warehouse.ViewLocationId.Value: GuidUtils.GenerateGuidFromString($"{warehouse.Id}-view"),
                    StockLocationUsage.Inventory => warehouse.LotStockId.HasValue ? warehouse.LotStockId.Value : GuidUtils.GenerateGuidFromString($"{warehouse.Id}-{usage.ToString()}"),
                    _ => GuidUtils.GenerateGuidFromString($"{warehouse.Id}-{usage.ToString()}"),
                },
                Name = usage == StockLocationUsage.internall ? warehouse.Code + "-view" : warehouse.Code + "-" + usage.ToString(),
                Code = usage == StockLocationUsage.internall ? "ViewLocations-" + warehouse.Name : warehouse.Name + "-" + usage.ToString(),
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
