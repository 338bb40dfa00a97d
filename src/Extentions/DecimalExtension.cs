using Resto.Front.Api.DojoPaymentPlugin.Properties;
using System;

namespace Resto.Front.Api.DojoPaymentPlugin.Extentions
{
    internal static class DecimalExtension
    {
        /// <summary>
        /// A multiplier of 0 is treated as 1. This stops amounts being zeroed and avoids division
        /// by zero in GetRegularAmount.
        /// </summary>
        private static int AmountMultiplier => (DojoPlugin.Default.AmountMultiplier == 0) ? 1 : DojoPlugin.Default.AmountMultiplier;

        /// <summary>
        /// Convert decimal sum to matched format int for Dojo
        /// </summary>
        /// <param name="sum"></param>
        /// <returns>int value</returns>
        /// <exception cref="OverflowException"></exception>
        public static int GetDojoAmount(this decimal sum)
        {
            // The cast truncates toward zero and throws OverflowException outside int range. With
            // multiplier 100, 12.345 becomes 1234.
            checked
            {
                return (int)(sum * AmountMultiplier);
            }
        }

        /// <summary>
        /// Convert int sum from Dojo format to Regular decimal
        /// </summary>
        /// <param name="sum"></param>
        /// <returns>decimal value</returns>
        public static decimal GetRegularAmount(this int sum)
        {
            return (decimal)sum / AmountMultiplier;
        }
    }
}
