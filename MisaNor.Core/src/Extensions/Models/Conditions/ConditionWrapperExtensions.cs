/*
 * Counts the Header links above a condition wrapper by following them until one is null. A wrapper
 * without a header has depth 0.
 */
using MisaNor.Core.Wrapper.Conditions;

namespace MisaNor.Core.Extensions.Models.Conditions
{
    public static class ConditionWrapperExtensions
    {
        public static int GetDepth<T>(this ConditionWrapper<T> wrapper)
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
