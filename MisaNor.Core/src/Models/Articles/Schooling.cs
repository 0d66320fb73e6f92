/*
 * Article type with plain settable properties and no persistence attributes. Beyond the IArticle
 * members, it carries lists of net price discounts, gross prices and recommended retail prices,
 * plus a location.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.CustomerConditions;
using Prinonor.Common.ObjectModel;

namespace MisaNor.Core.Models.Articles
{
    public class Schooling : IArticle
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public int DeliveryUnit { get; set; }
        public int? MaterialPositionNumber { get; set; }
        public List<NetPriceDiscount> NetPrices { get; set; }
        public List<GrossPriceDuration> GrossPrices { get; set; }
        public List<RecommendedRetailPriceDuration> RecommendedRetailPrices { get; set; }
        public Location Location { get; set; }
    }
}
