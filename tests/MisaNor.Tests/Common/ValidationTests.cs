/*
 * Checks the e-mail check on well-formed addresses, a domain without a dot, a space, a missing @,
 * empty and null; the placeholder address a customer may be saved with must pass.
 */
using Prinonor.Common;
using Xunit;

namespace MisaNor.Tests.Common
{
    public class ValidationTests
    {
        [Theory]
        [InlineData("max.mustermann@example.de", true)]
        [InlineData("keineEmailadresse@sales.example", true)]  // placeholder a customer may be saved with
        [InlineData("max.mustermann@example", false)]
        [InlineData("max mustermann@example.de", false)]
        [InlineData("max.mustermann.example.de", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void ChecksEmailAddresses(string address, bool valid)
        {
            Assert.Equal(valid, Validation.IsValidEmailAddress(address));
        }
    }
}
