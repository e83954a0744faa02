/*
 * Wraps a list of stock move requests; the list stays null until assigned.
 */
using GALREVAN.SWarehouse.Models;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Services
{
    public class CreateInventoryAdjustmentModel
    {
        public List<StockMoveRequestModel> StockMoves { get; set; }
    }
}
