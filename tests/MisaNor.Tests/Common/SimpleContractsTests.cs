/*
 * Checks which exception each failed contract helper throws: RequiresNotNull gives
 * ArgumentNullException naming the parameter, plain Requires gives ArgumentException, and generic
 * Requires throws the given type with the text as its message.
 */
using System;
using Prinonor.Common;
using Xunit;

namespace MisaNor.Tests.Common
{
    public class SimpleContractsTests
    {
        [Fact]
        public void FailedContractsThrowTheExpectedExceptions()
        {
            string missing = null;

            Assert.Equal("missing", Assert.Throws<ArgumentNullException>(() => missing.RequiresNotNull(nameof(missing))).ParamName);
            Assert.Throws<ArgumentException>(() => SimpleContracts.Requires(false, "broken"));
            Assert.Equal("locator", Assert.Throws<InvalidOperationException>(
                () => SimpleContracts.Requires<InvalidOperationException>(false, "locator")).Message);
        }
    }
}
