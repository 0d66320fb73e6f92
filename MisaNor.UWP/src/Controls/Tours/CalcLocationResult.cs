/*
 * Holds the result of a location calculation: how many locations were calculated and which ones
 * were not.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Common;

namespace MisaNor.UWP.Controls.Tours
{
    class CalcLocationResult
    {
        public int CalculatedCount { get; private set; }
        public List<Location> NotCalculated { get; private set; }

        public CalcLocationResult(int calculatedCount, List<Location> notCalculated)
        {
            CalculatedCount = calculatedCount;
            NotCalculated = notCalculated;
        }
    }
}
