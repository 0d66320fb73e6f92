/*
 * Lists the outcomes of a customer contact report. The IdocConverter attribute on each member
 * carries a German label string for it.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Reports
{
    public enum CustomerContactReportType
    {
        [IdocConverter("Auftrag mit Besuch")]
        VisitWithOrder,
        [IdocConverter("Auftrag ohne Besuch")]
        VisitWithoutOrder,
        [IdocConverter("Besuch, nicht angetroffen")]
        CustomerNotFound
    }
}
