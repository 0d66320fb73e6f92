/*
 * Article contract keyed by a string id, with a unit, a whole-number delivery unit and an
 * optional, read-only material position number.
 */
using MisaNor.Core.Annotations;
using Prinonor.Common.ObjectModel;

namespace MisaNor.Core.Models.Articles
{
    public interface IArticle : IIdentifiable<string>
    {
        string Description { get; set; }
        string Unit { get; set; }
        int DeliveryUnit { get; set; }
        int? MaterialPositionNumber { get; }
    }
}
