/*
 * Package type with a code, a name and dimensions.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    public class PackageType
    {
        [Key]
        public Guid PackageTypeId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The dimensions are text, not numbers, so the database cannot sort or compare them
        /// numerically.
        /// </summary>
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
