/*
 * Declares an empty query model for production lot lookups that only inherits the members of
 * PaginationRequest.
 */
#region Using Directives

using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using System.Linq.Expressions;

#endregion

namespace GALREVAN.SWarehouse.Business.Stock.StockProductionLot.Models
{
    public class StockProductionLotQueryModel : PaginationRequest
    {
    }
}
