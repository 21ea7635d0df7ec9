using System;
using System.ComponentModel;
using System.Globalization;

namespace PelroNex.UserDefined
{
	internal static class UserValuesParser
	{
		private const string DATEFORMAT = "yyyyMMddHHmmss";

		internal static object StringToDataTableValue(string value, Type type)
		{
			if (string.IsNullOrEmpty(value)) return DBNull.Value;

			DateTime newvalue;
			// Only a DateTime column reads the fixed timestamp format, so a 14-digit value of
			// another type keeps that type.
			if (type == typeof(DateTime) && DateTime.TryParseExact(value, DATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out newvalue))
			{
				return newvalue;
			}

			// Invariant text from the converter may throw for values not matching the type.
			return TypeDescriptor.GetConverter(type).ConvertFrom(value);
		}

		internal static string DataTableValueToString(object value, Type type)
		{
			if (value == null || value == DBNull.Value) return string.Empty;
			
			// Dates are written in the same compact format the parser recognises, so values
			// round-trip.
			if (type == typeof(DateTime)) return ((DateTime) value).ToString(DATEFORMAT);

			return value.ToString();
		}
	}
}
