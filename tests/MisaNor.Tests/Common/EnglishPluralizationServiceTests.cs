using System.Globalization;
using Prinonor.Common.Strings.Pluralization;
using Xunit;

namespace MisaNor.Tests.Common
{
    public class EnglishPluralizationServiceTests
    {
        [Theory]
        [InlineData("order", "orders")]
        [InlineData("box", "boxes")]
        [InlineData("city", "cities")]
        [InlineData("day", "days")]
        [InlineData("child", "children")]
        [InlineData("sheep", "sheep")]
        public void InflectsBothWays(string singular, string plural)
        {
            var service = PluralizationService.CreateService(new CultureInfo("en-US"));

            Assert.Equal(plural, service.Pluralize(singular));
            Assert.Equal(singular, service.Singularize(plural));
            Assert.True(service.IsPlural(plural));
            Assert.True(service.IsSingular(singular));
        }
    }
}
