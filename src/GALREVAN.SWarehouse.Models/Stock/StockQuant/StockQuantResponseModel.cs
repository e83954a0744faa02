using System;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// Stock quant as returned to callers (AutoMap of the entity).
    /// </summary>
    public class StockQuantResponseModel : StockQuantRequestModel
    {
        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
