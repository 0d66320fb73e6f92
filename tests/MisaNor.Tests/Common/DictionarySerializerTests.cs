/*
 * Checks that DictionarySerializer writes an object holding a zero-length string array and reads
 * it back as an empty, non-null array.
 */
using Prinonor.Common.MvvmCross.Collections;
using Xunit;

namespace MisaNor.Tests.Common
{
    public class DictionarySerializerTests
    {
        public class Tagged
        {
            public string[] Tags { get; set; }
        }

        [Fact]
        public void AnEmptyArraySurvivesARoundTrip()
        {
            var serializer = new DictionarySerializer();

            var read = serializer.Read<Tagged>(serializer.Write(new Tagged { Tags = new string[0] }));

            Assert.Empty(read.Tags);
        }
    }
}
