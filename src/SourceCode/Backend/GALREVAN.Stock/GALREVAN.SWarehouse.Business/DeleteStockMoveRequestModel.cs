/*
 * Lists the stock moves to delete in DeleteIds, with optional production, picking and reference
 * values that give their context.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class DeleteStockMoveRequestModel
    {
        public Guid? ProductionId { get; set; }
        public Guid[] DeleteIds { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
        public Guid? PickingId { get; set; }
    }
}
