/*
 * Counts the Header links above a statistic wrapper by following them until one is null. A wrapper
 * without a header has depth 0.
 */
using MisaNor.Core.Wrapper.Statistics;

namespace MisaNor.Core.Extensions.Models.Statistics
{
    public static class StatisticWrapperExtensions
    {
        public static int GetDepth<T>(this StatisticWrapper<T> wrapper)
            where T : class
        {
            var result = 0;
            var header = wrapper.Header;
            while (header != null)
            {
                result++;
                header = header.Header;
            }
            return result;
        }
    }
}
