/*
 * Optional filter on source and destination reference ids, either of which may be null to leave it
 * unset.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class TreePickingExtendQueryModel
    {
        public Guid? ReferenceSrcId { get; set; }

        public Guid? ReferenceDestId { get; set; }
    }
}
