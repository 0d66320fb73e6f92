#region

using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Reports;

#endregion

namespace MisaNor.Core.Filter.MonthlyReportManagement.MonthlyExpenses
{
    /// <summary>
    /// Klasse für Monatsabrechnungsfilter nach Auslagen
    /// </summary>
    public class MonthlyExpensesFilter : BaseFilter<MonthlyReportWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name => "Auslagen: " + ExpensesFrom.ToString() + " € - " +
                                       ExpensesTo.ToString() + " €";
        /// <summary>
        /// Wert von welchem an die Auslagen-Filtereigenschaft aus den Monatsabrechnungsdaten in Betracht gezogen wird.
        /// </summary>
        public decimal ExpensesFrom { get; set; }

        /// <summary>
        /// Wert bis zu welchem die Auslagen-Filtereigenschaft aus den Monatsabrechnungsdaten in Betracht gezogen wird.
        /// </summary>
        public decimal ExpensesTo { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public MonthlyExpensesFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="from">dekadischer Wert, von welchem an Monatsabrechnungen nach Auslagen gefiltert werden</param>
        /// <param name="to">dekadischer Wert, bis zu welchem Monatsabrechnungen nach Auslagen gefiltert werden</param>
        public MonthlyExpensesFilter(decimal from, decimal to)
        {
            // No check orders the bounds, so a swapped pair is kept as given and the filter then
            // matches nothing.
            ExpensesFrom = from;
            ExpensesTo = to;
        }

        /// <summary>
        /// Methode für die Filterung der Monatsabrechnungen
        /// </summary>
        /// <param name="list">die unsortierte Liste der Monatsabrechnungen</param>
        /// <returns>die gefilterte Liste der Monatsabrechnungen</returns>
        public override List<MonthlyReportWrapper> Filter(List<MonthlyReportWrapper> list)
        {
            // Both bounds are inclusive, so a report with expenses of exactly 0 € passes a filter
            // from 0 to 0. If ExpensesFrom is greater than ExpensesTo, no report can pass and the
            // result is empty.
            return list.Where(item => ExpensesFrom <= item.ExpenditureValue && item.ExpenditureValue <= ExpensesTo)
                       .ToList();
        }
    }
}
