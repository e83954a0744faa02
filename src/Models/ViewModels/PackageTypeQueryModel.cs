/*
 * Paged search filter for package types by code, name and dimensions, with the dimensions held as
 * strings rather than numbers.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class PackageTypeQueryModel : PaginationRequest
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
    }
}
