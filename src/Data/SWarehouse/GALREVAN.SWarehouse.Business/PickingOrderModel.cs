/*
 * Pairs one picking with its move lines so they travel as one payload. StockMoveLines stays null
 * until it is assigned.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Business
{
  public class PickingOrderModel
  {
    public StockPickingViewModel StockPicking { get; set; }

    public List<StockMoveLineViewModel> StockMoveLines { get; set; } 
  }
}
