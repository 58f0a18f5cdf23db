/*
 * Parses text into a DateTime, trying the current culture first and then the invariant culture;
 * when both fail, including for null input, it returns the current UTC time instead of throwing.
 */
using System;
using System.Globalization;

namespace ZenneNo
{
    public static class DateTimeHelper
    {
        public static DateTime TryParseDateTime(string dateString)
        {
            if (!DateTime.TryParse(dateString, out DateTime parsedDate))
            {
                if (!DateTime.TryParse(dateString,
                                       CultureInfo.InvariantCulture,
                                       DateTimeStyles.None,
                                       out parsedDate))
                {
                    return DateTime.UtcNow;
                }
            }

            return parsedDate;
        }
    }
}
