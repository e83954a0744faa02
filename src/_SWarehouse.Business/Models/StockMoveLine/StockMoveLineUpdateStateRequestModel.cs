/*
 * Picks stock move lines by PickingId, MoveId, Reference and ReferenceType for a state change;
 * every field is optional.
 */
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Business.Models.StockMoveLine
{
    public class StockMoveLineUpdateStateRequestModel
    {
        public Guid? PickingId { get; set; }
        public Guid? MoveId { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
    }
}
