/*
 * Lists every value of enum type T. A struct that is not an enum is rejected by the
 * SimpleContracts check, typed with ArgumentException, before Enum.GetValues runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prinonor.Common;

namespace MisaNor.Core.Extensions
{
	public static class EnumExtensions
	{
		public static IEnumerable<T> GetValues<T>() where T :struct
		{
			Type enumType = typeof(T);

			SimpleContracts.Requires<ArgumentException>(enumType.GetTypeInfo().IsEnum,
				"The given type T is no enumerable type");

			return Enum.GetValues(enumType).Cast<T>();
		}
	}
}
