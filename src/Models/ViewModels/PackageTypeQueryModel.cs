using GALREVAN.Framework.Common;

namespace SWarehouse.Business.ViewModels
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
