/*
 * Paged query filter for packages that adds optional status, mounted-flag, rack attribute and rack
 * criteria to pagination.
 */
using GALREVAN.Framework.Common;
using System;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class PackageQueryModel : PaginationRequest
    {
        public int? Status { get; set; }
        public bool? IsMounted { get; set; }
        public Guid? RackAttributeId { get; set; }
        public Guid? RackId { get; set; }
    }
}
