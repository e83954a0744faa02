/*
 * Paged query for production lots, adding nothing beyond PaginationRequest's own fields.
 */
namespace GALREVAN.SWarehouse.Business
{
    public class StockProductionLotQueryModel : GALREVAN.Framework.Common.PaginationRequest
    {

    }
}
