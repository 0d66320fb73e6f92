/*
 * Carries product sections, groups, subgroups and products for interchange as four separate lists.
 * The constructor creates each of them empty, so a new instance can be filled without null checks.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Products;

namespace MisaNor.Core.Models.Database.Interchange
{
    public class ProductData
    {
        public List<ProductSection> Sections { get; set; }
        public List<ProductGroup> Groups { get; set; }

        public List<ProductSubGroup> SubGroups { get; set; }
        public List<Product> Products { get; set; }

        public ProductData()
        {
            Sections = new List<ProductSection>();
            Groups = new List<ProductGroup>();
            SubGroups = new List<ProductSubGroup>();
            Products = new List<Product>();
        }
    }
}
