/*
 * Display shape of a package type: its id, code, name and string-valued dimensions, plus an
 * integer Package_Sum and the last modification time.
 */
using System;
using GALREVAN.SWarehouse.Entities.Models;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class PackageTypeViewModel
    {
        public Guid PackageTypeId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public int Package_Sum { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
    }
}
