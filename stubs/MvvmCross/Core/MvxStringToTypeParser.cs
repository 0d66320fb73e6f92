// Stand-in for MvvmCross 6 (MvvmCross.Core: IMvxSingletonCache, MvxSingletonCache, MvxStringToTypeParser):
// reads bundle/parameter strings back into typed values.
using System;
using System.Diagnostics;
using System.Globalization;
using MvvmCross.Base;

namespace MvvmCross.Core
{
    public interface IMvxStringToTypeParser
    {
        object ReadValue(string rawValue, Type targetType, string fieldOrParameterName);
    }

    public interface IMvxSingletonCache
    {
        IMvxStringToTypeParser Parser { get; }
    }

    public class MvxSingletonCache : MvxSingleton<IMvxSingletonCache>, IMvxSingletonCache
    {
        private MvxSingletonCache()
        {
        }

        /// <summary>
        /// Creates the cache on first call; later calls return the existing one.
        /// </summary>
        public static IMvxSingletonCache Initialize()
        {
            return Instance ?? new MvxSingletonCache();
        }

        public IMvxStringToTypeParser Parser { get; } = new MvxStringToTypeParser();
    }

    /// <summary>
    /// Handles string, the primitive types, decimal, enums (by name or number, case-insensitive), Guid,
    /// DateTime and their nullable forms, all with the invariant culture. Text that does not parse is
    /// reported and read as the type's default; an unsupported type is reported and read as null.
    /// </summary>
    public class MvxStringToTypeParser : IMvxStringToTypeParser
    {
        public object ReadValue(string rawValue, Type targetType, string fieldOrParameterName)
        {
            Type underlyingType = Nullable.GetUnderlyingType(targetType);
            if (underlyingType != null)
            {
                if (string.IsNullOrEmpty(rawValue))
                {
                    return null;
                }

                targetType = underlyingType;
            }

            if (targetType == typeof(string))
            {
                return rawValue;
            }

            if (!(targetType.IsPrimitive || targetType.IsEnum || targetType == typeof(decimal)
                  || targetType == typeof(Guid) || targetType == typeof(DateTime)))
            {
                Trace.WriteLine($"No string parser for type {targetType.FullName} of {fieldOrParameterName}");
                return null;
            }

            try
            {
                if (targetType.IsEnum)
                {
                    return Enum.Parse(targetType, rawValue, true);
                }

                if (targetType == typeof(Guid))
                {
                    return Guid.Parse(rawValue);
                }

                if (targetType == typeof(DateTime))
                {
                    return DateTime.Parse(rawValue, CultureInfo.InvariantCulture);
                }

                return Convert.ChangeType(rawValue, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                Trace.WriteLine($"Failed to parse {fieldOrParameterName} from '{rawValue}' as {targetType.Name}: {e.Message}");
                return Activator.CreateInstance(targetType);
            }
        }
    }
}
