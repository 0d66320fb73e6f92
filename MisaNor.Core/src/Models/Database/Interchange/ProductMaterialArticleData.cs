/*
 * Pairs product data, material data and articles with a local creation time. It is marked obsolete
 * in favor of InterchangeData, which has the same members plus addresses, customers, tours, users
 * and conditions.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Products;

namespace MisaNor.Core.Models.Database.Interchange
{
    [Obsolete("Use InterchangeData instead")]
    public class ProductMaterialArticleData
    {
        public DateTime Created { get; set; }
        public ProductData ProductData { get; set; }
        public MaterialData MaterialData { get; set; }
        public List<Article> Articles { get; set; }

        /// <summary>
        /// Every member starts as an empty holder or list rather than null.
        /// </summary>
        public ProductMaterialArticleData()
        {
            Created = DateTime.Now;
            ProductData = new ProductData();
            MaterialData = new MaterialData();
            Articles = new List<Article>();
        }
    }
}
