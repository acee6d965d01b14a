using System;
using System.Configuration;
using System.Globalization;

namespace ResearchDB
{
    public static class ResearchImportUtility
    {
        public static string GetConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["ResearchDB"].ConnectionString;
        }

        /// <summary>
        /// The invariant culture keeps parsing independent of the machine's culture.
        /// </summary>
        public static bool TryParseDate(string cell, out DateTime date)
        {
            return DateTime.TryParse(cell, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// Float accepts a sign, a decimal point and an exponent, but no thousands separator.
        /// </summary>
        public static bool TryParseValue(string cell, out double value)
        {
            return double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
