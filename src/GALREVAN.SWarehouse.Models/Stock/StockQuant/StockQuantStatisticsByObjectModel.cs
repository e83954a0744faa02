/*
 * Groups stock quant entities under one object's id, code and name, holding the entities
 * themselves rather than response models.
 */
using System.Collections.Generic;
using StockQuantEntity = GALREVAN.SWarehouse.Entities.StockQuant;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// Stock quants of one object.
    /// </summary>
    public class StockQuantStatisticsByObjectModel
    {
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectName { get; set; }
        public List<StockQuantEntity> StockQuantStatisticsDetails { get; set; }
    }
}
