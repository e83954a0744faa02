namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// One stock quant in the statistics by object (AutoMap of the entity).
    /// </summary>
    public class StockQuantStatisticsDetailsModel : StockQuantResponseModel
    {
    }
}
