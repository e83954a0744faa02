/*
 * Wraps a batch of StockMoveRequestModel entries submitted together as one inventory adjustment.
 */
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockMove
{
    public class CreateInventoryAdjustmentModel
    {
        public List<StockMoveRequestModel> StockMoves { get; set; }
    }
}
