/*
 * Groups stock quant entities under one location. The alias is needed because inside this
 * namespace the bare name StockQuant resolves to the namespace, not the entity.
 */
using System;
using System.Collections.Generic;
using StockQuantEntity = GALREVAN.SWarehouse.Entities.StockQuant;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// Stock quants in one location.
    /// </summary>
    public class StockQuantStatisticsByLocationModel
    {
        public Guid? LocationId { get; set; }
        public string LocationName { get; set; }
        public List<StockQuantEntity> StockQuantStatisticsDetails { get; set; }
    }
}
