/*
 * Element of a Package's item list, kept in its JSON text.
 */
#nullable disable
using System;

namespace GALREVAN.SWarehouse.Entities.Models
{
    public class ItemObject
    {
        public Guid RecordId { get; set; }
    }
}
