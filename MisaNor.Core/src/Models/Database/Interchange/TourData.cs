/*
 * Carries tours and their tour allocations for interchange as two lists, both created empty by the
 * constructor.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Tours;

namespace MisaNor.Core.Models.Database.Interchange
{
    public class TourData
    {
        public List<Tour> Tours { get; set; }
        public List<TourAllocation> TourAllocations { get; set; }

        public TourData()
        {
            Tours = new List<Tour>();
            TourAllocations = new List<TourAllocation>();
        }
    }
}
