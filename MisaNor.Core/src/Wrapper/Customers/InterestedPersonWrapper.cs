/*
 * Holds an interested person with a last contact date, a report count and a district flag. Missing
 * values become defaults: a null lastContact is stored as DateTime.MinValue and a null reportCount
 * as 0.
 */
using System;
using MisaNor.Core.Models.Customers;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Customers
{
    public class InterestedPersonWrapper : MvxNotifyPropertyChanged
    {
        public InterestedPerson Person { get; private set; }
        public DateTime LastContact { get; private set; }
        public int ReportCount { get; set; }
        public bool ShowDistrict { get; set; }

        public InterestedPersonWrapper(InterestedPerson person, DateTime? lastContact, int? reportCount, bool showDistrict = false)
        {
            Person = person;
            LastContact = lastContact ?? DateTime.MinValue;
            ReportCount = reportCount ?? 0;
            ShowDistrict = showDistrict;
        }
    }
}
