/*
 * Carries the inputs for one inventory adjustment as plain settable properties with no checks of
 * their own. Identifiers are non-nullable Guids, so an unset one reads as Guid.Empty rather than
 * null.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class CreateTreeInventoryAdjustmentRequest
    {
        public Guid ObjectId { get; set; }
        public Guid LotId { get; set; }
        public Guid LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public Guid ReferenceDestId { get; set; }
        public string ReferenceDest { get; set; }
        public Guid ParentLocationDestId { get; set; }
        public string ObjectName { get; set; }
        public decimal Quantity { get; set; }
        public string VoucherType { get; set; }
    }
}
