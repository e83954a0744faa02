using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// Done stock move lines of one object, ordered by the date their voucher was done.
    /// </summary>
    public class TracingQuantByObjectModel
    {
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public List<TracingQuantByObjectDetailsModel> TracingQuantByObjectDetails { get; set; }
    }
}
