/*
 * Tests the pluralisation service built for en-GB in both directions: regular words, -y and -x
 * endings, irregular words and words that do not change, plus IsPlural. A de-DE service is
 * expected to fail.
 */
using System;
using System.Globalization;
using System.Linq;
using Prinonor.Common.Strings.Pluralization;
using Xunit;

namespace MisaNor.Tests.Common
{
    public class PluralizationTests
    {
        [Fact]
        public void EnglishServiceInflectsRegularIrregularAndUninflectedWords()
        {
            var service = PluralizationService.CreateService(new CultureInfo("en-GB"));

            Assert.Equal(new[] { "orders", "cities", "boxes", "children", "sheep" },
                new[] { "order", "city", "box", "child", "sheep" }.Select(service.Pluralize));
            Assert.Equal(new[] { "order", "city", "box", "person", "class" },
                new[] { "orders", "cities", "boxes", "people", "class" }.Select(service.Singularize));
            Assert.True(service.IsPlural("mice"));
            Assert.False(service.IsPlural("mouse"));
            // The German request must throw in CreateService itself, before any word is inflected.
            Assert.Throws<NotImplementedException>(() => PluralizationService.CreateService(new CultureInfo("de-DE")));
        }
    }
}
