/*
 * Query filter holding three non-nullable Guids, so each defaults to Guid.Empty when not supplied.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class PickingTreeQueryModel
    {
        public Guid locationId { get; set; }
        public Guid ReferenceId { get; set; }
        public Guid objectId { get; set; }
    }
}
