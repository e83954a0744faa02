/*
 * Names and describes a production lot within an application, with a mark flag and creation and
 * modification stamps; it holds no quantity, product or location of its own.
 */
#nullable disable

using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Production lot.
    /// </summary>
    public class StockProductionLot
    {
        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsMark { get; set; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
