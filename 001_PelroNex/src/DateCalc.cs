/*
 * Converts between DateTime values and a fixed set of text layouts, finds the start of a week and
 * builds timestamped file names. StringToDate accepts any of the twelve layouts, while
 * DateToString writes only the first one, so its output parses back.
 */
using System;
using System.Globalization;

namespace PelroNex
{
    class DateCalc
    {
        private const DayOfWeek START_OF_WEEK = DayOfWeek.Sunday;

        public static DateTime StartOfWeek(DateTime dt)
        {
            // Counts the days back to the week start. Wednesday gives 3 - 0 = 3, so three days are
            // subtracted. The wrap below only takes effect when the start day is later than
            // Sunday.
            int diff = dt.DayOfWeek - START_OF_WEEK;

            if (diff < 0)
                diff += 7;

            // Date drops the time of day, so the result is midnight of the week's first day.
            return dt.AddDays(-1 * diff).Date;
        }



        private static readonly string[] DATE_FORMATS = { DF1, DF2, DF3, DF4, DF5, DF6, DF7, DF8, DF9, DF10, DF11, DF12 };
        public const string DF1 = "dd/M/yyyy HH:mm:ss.ffff";
        public const string DF2 = "dd-M-yyyy HH:mm:ss.ffff";
        public const string DF3 = "dd/M/yyyy hh:mm:ss.ffff";
        public const string DF4 = "dd-M-yyyy hh:mm:ss.ffff";
        public const string DF5 = "dd/M/yyyy HH:mm:ss.fff";
        public const string DF6 = "d/M/yyyy HH:mm:ss.ffff";
        public const string DF7 = "d-M-yyyy HH:mm:ss.ffff";
        public const string DF8 = "d/M/yyyy hh:mm:ss.ffff";
        public const string DF9 = "d-M-yyyy hh:mm:ss.ffff";
        public const string DF10 = "d/M/yyyy HH:mm:ss.fff";
        public const string DF11 = "yyyy/MM/dd HH:mm:ss.fff";
        public const string DF12 = "MM/dd/yyyy HH:mm:ss";
        public static DateTime StringToDate(string dateString)
        {
            // TryParseExact tries each layout in turn, with whitespace allowed. If none matches, a
            // plain Exception carrying the input text is thrown.
            bool success = DateTime.TryParseExact(dateString, DATE_FORMATS,
              CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime result);
            if (success)
                return result;
            else
                throw new Exception("Could not convert date: " + dateString);
        }

        public static string DateToString(DateTime date)
        {
            return date.ToString(DF1, CultureInfo.InvariantCulture);
        }

        public static string DateFileString(string extension)
        {
            // Uses local time. Dashes and an underscore replace slashes and colons so the text is
            // usable in a file name.
            return $"{DateTime.Now:yyyy-M-dd_HH-mm-ss}" + extension;
        }
    }
}
