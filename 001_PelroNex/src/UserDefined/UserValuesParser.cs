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
			// Any string matching the fixed timestamp format becomes a DateTime whatever the
			// requested type, so a 14-digit string column value would come back as a date.
			if (DateTime.TryParseExact(value, DATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out newvalue))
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
