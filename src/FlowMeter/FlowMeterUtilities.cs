using System;
using System.Globalization;

namespace Calrero.FlowMeter
{
    public static class FlowMeterUtilities
    {
        private static readonly string[] s_units = { "", "k", "M" };

        /// <summary>
        /// At most one decimal and no trailing ".0"; from 1,000 in thousands ("12.3k"), from a
        /// million in millions ("4.5M"). The unit is chosen after rounding, so 999.96 gives "1k".
        /// </summary>
        public static string FormatFlowRate(double value)
        {
            int unit = 0;
            while (unit < s_units.Length - 1 && Math.Abs(Math.Round(value, 1)) >= 1000)
            {
                value /= 1000;
                unit++;
            }
            return Math.Round(value, 1).ToString("0.#", CultureInfo.InvariantCulture) + s_units[unit];
        }
    }
}
