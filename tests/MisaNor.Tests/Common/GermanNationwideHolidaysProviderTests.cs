using System;
using System.Globalization;
using Prinonor.Common.Holidays;
using Xunit;

namespace MisaNor.Tests.Common
{
    public class GermanNationwideHolidaysProviderTests
    {
        // Holiday requests count the days that are not non-business days.
        [Theory]
        [InlineData("2024-03-29 14:30", false, true)]  // Good Friday 2024 (Easter on 31 March), time of day ignored
        [InlineData("2024-05-20", false, true)]        // Whit Monday 2024
        [InlineData("2025-04-21", false, true)]        // Easter Monday 2025 (Easter on 20 April)
        [InlineData("2025-05-29", false, true)]        // Ascension Day 2025
        [InlineData("2025-10-03", false, true)]        // German Unity Day
        [InlineData("2025-06-07", true, false)]        // Saturday
        [InlineData("2025-06-11", false, false)]       // ordinary Wednesday
        [InlineData("2025-06-19", false, false)]       // Corpus Christi: regional only
        [InlineData("2025-01-06", false, false)]       // Epiphany: regional only
        public void ClassifiesDays(string date, bool weekend, bool holiday)
        {
            var provider = new GermanNationwideHolidaysProvider();
            var day = DateTime.Parse(date, CultureInfo.InvariantCulture);

            Assert.Equal(weekend, provider.IsWeekend(day));
            Assert.Equal(holiday, provider.IsHoliday(day));
            Assert.Equal(weekend || holiday, provider.IsNonBusinessDay(day));
        }
    }
}
