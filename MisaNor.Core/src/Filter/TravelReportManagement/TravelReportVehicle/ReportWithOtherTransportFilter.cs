/*
 * Filters travel reports by transport. One filter keeps reports whose OtherTransportChecked flag
 * is false. Two filters scan each report's Cars for a rented car: one keeps reports with at least
 * one, the other keeps the rest, including those with no car list. None of them defines a per-item
 * overload.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Reports;

namespace MisaNor.Core.Filter.TravelReportManagement.TravelReportVehicle
{
    public class ReportWithOtherTransportFilter : BaseFilter<TravelReport>
    {
        public override string Name => "Berichte mit Mitreise";

        public override List<TravelReport> Filter(List<TravelReport> list)
        {
            // Keeps reports whose OtherTransportChecked flag is false.
            return list.Where(item => !item.OtherTransportChecked).ToList();
        }
    }

    public class ReportWithoutReplacementCarFilter : BaseFilter<TravelReport>
    {
        public override string Name => "Berichte ohne Ersatzfahrzeug";

        public override List<TravelReport> Filter(List<TravelReport> list)
        {
            var reportList = new List<TravelReport>();

            foreach (var travelReport in list)
            {
                // Reports with a null or empty Cars collection never match in this filter.
                if (travelReport.Cars != null && travelReport.Cars.Count > 0)
                {
                    foreach (var travelReportCar in travelReport.Cars)
                    {
                        // The Contains check adds a report once even when it has several rented
                        // cars; two rented cars still give one entry.
                        if (travelReportCar.Car.IsRentedCar && !reportList.Contains(travelReport))
                        {
                            reportList.Add(travelReport);
                        }
                    }
                }
            }

            return reportList;
        }
    }

    public class ReportWithReplacementCarFilter : BaseFilter<TravelReport>
    {
        public override string Name => "Berichte mit Ersatzfahrzeug";

        public override List<TravelReport> Filter(List<TravelReport> list)
        {
            var reportList = new List<TravelReport>();

            foreach (var travelReport in list)
            {
                // Reset for each report and set once any car is rented; later cars cannot clear
                // it.
                var containsRentedCar = false;

                if (travelReport.Cars != null && travelReport.Cars.Count > 0)
                {
                    foreach (var travelReportCar in travelReport.Cars)
                    {
                        if (travelReportCar.Car.IsRentedCar)
                        {
                            containsRentedCar = true;
                        }
                    }

                    // A report is judged only after all its cars are checked, so one rented car
                    // among many excludes it.
                    if (!containsRentedCar && !reportList.Contains(travelReport))
                    {
                        reportList.Add(travelReport);
                    }
                }
                else
                {
                    // A report with no cars has no rented car, so it is kept.
                    reportList.Add(travelReport);
                }
            }

            return reportList;
        }
    }
}
