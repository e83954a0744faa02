// Stand-in for the PIM module's product-variant service (GALREVAN.PIM.Business); reads products from configuration; not the maker's code.
using Microsoft.Extensions.Configuration;

namespace GALREVAN.PIM.Business
{
    /// <summary>A product variant.</summary>
    public class ProductProduct
    {
        public Guid Id { get; set; }
        public Guid? ProductTmplId { get; set; }
    }

    public interface IProductProductService
    {
        /// <summary>The product variant with this id, or null.</summary>
        Task<ProductProduct> FindAsync(Guid applicationId, Guid id);
    }

    /// <summary>Looks products up in the configuration section "PIM:Products" (a list of {Id, ProductTmplId}).</summary>
    public class ProductProductService : IProductProductService
    {
        public const string SectionName = "PIM:Products";

        private readonly IConfiguration _configuration;

        public ProductProductService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<ProductProduct> FindAsync(Guid applicationId, Guid id)
        {
            var products = _configuration.GetSection(SectionName).Get<List<ProductProduct>>() ?? new List<ProductProduct>();
            return Task.FromResult(products.FirstOrDefault(p => p.Id == id));
        }
    }
}
