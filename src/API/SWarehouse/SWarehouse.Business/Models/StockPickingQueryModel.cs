/*
 * Paged query shape for stock pickings that inherits paging from PaginationRequest. Every
 * criterion is nullable except GetStockMoves, so criteria the caller does not set stay null.
 */
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Business
{
    public class StockPickingQueryModel : GALREVAN.Framework.Common.PaginationRequest
    {
        public string? VoucherType { get; set; }
        public string? Origin { get; set; }
        public string? Reference { get; set; }
        public string? BusinessType { get; set; }
        public string? Name { get; set; }
        public Guid? ReferenceId { get; set; }
        public DateTime? DateDone { get; set; }
        public Guid? AccountingObjectId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        /// <summary>
        /// StateObj uses the StockStateEnum type rather than a string, unlike VoucherType and
        /// BusinessType.
        /// </summary>
        public StockStateEnum? StateObj { get; set; }
        public Guid? LocationDestId { get; set; }
        public Guid? LocationSrcId { get; set; }
        public Guid? StockMoveObjectId { get; set; }
        public List<Guid>? ListUserId { get; set; }
        /// <summary>
        /// A plain bool, so it is false whenever the caller does not set it.
        /// </summary>
        public bool GetStockMoves { get; set; }
        public List<string>? ACLObjectIds { get; set; }
    }
}
