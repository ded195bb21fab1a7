// Stand-in for the maker's Rendario.Types library: helpers shared by the quantity types.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rendario.Types
{
    /// <summary>
    /// Tolerant comparison, exact decimal scaling and "value unit" text splitting, shared by the
    /// quantity types.
    /// </summary>
    internal static class QuantityMath
    {
        /// <summary>
        /// Two values whose difference is at most this fraction of the larger one count as equal,
        /// so unit conversion rounding does not break equality.
        /// </summary>
        internal const double RelativeTolerance = 1e-9;

        private static readonly double[] PowersOfTen = CreatePowersOfTen();

        private static readonly Regex NumberAndSymbol = new Regex(
            @"^\s*([+-]?(?:[0-9]+\.?[0-9]*|\.[0-9]+)(?:[eE][+-]?[0-9]+)?)\s*(.*?)\s*$",
            RegexOptions.CultureInvariant);

        internal static bool AreEqual(double a, double b)
        {
            if (double.IsNaN(a) || double.IsNaN(b))
            {
                return double.IsNaN(a) && double.IsNaN(b);
            }

            if (a == b)
            {
                return true;
            }

            return Math.Abs(a - b) <= RelativeTolerance * Math.Max(Math.Abs(a), Math.Abs(b));
        }

        /// <summary>
        /// Orders two values, returning 0 when they are equal within the tolerance.
        /// </summary>
        internal static int Compare(double a, double b)
        {
            return AreEqual(a, b) ? 0 : Math.Sign(a.CompareTo(b));
        }

        /// <summary>
        /// A hash that values equal within the tolerance share: it buckets the magnitude in steps
        /// of 0.1 % whose edges fall away from round numbers.
        /// </summary>
        internal static int HashOf(double value)
        {
            if (value == 0.0)
            {
                return 0;
            }

            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.GetHashCode();
            }

            long bucket = (long)Math.Floor((Math.Log10(Math.Abs(value)) * 1000.0) + 0.5);
            int hash = bucket.GetHashCode();
            return value < 0 ? ~hash : hash;
        }

        /// <summary>
        /// Returns value * 10^exponent, dividing by an exact power of ten for negative exponents
        /// so that, for example, 1000 nm gives exactly the same double as 1 µm.
        /// </summary>
        internal static double ScaleByPowerOfTen(double value, int exponent)
        {
            if (exponent >= 0)
            {
                return value * PowersOfTen[exponent];
            }

            return value / PowersOfTen[-exponent];
        }

        internal static string Format(double value, string format)
        {
            return format == null
                ? value.ToString(CultureInfo.InvariantCulture)
                : value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits text such as "100 µm" into its number and its unit symbol (empty for a bare
        /// number). Returns false, with value NaN and symbol null, when the text does not start
        /// with a number. The Greek mu is read as the micro sign.
        /// </summary>
        internal static bool TrySplit(string text, out double value, out string symbol)
        {
            value = double.NaN;
            symbol = null;
            if (text == null)
            {
                return false;
            }

            Match match = NumberAndSymbol.Match(text);
            double parsed;
            if (!match.Success ||
                !double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                return false;
            }

            value = parsed;
            symbol = match.Groups[2].Value.Replace('\u03BC', '\u00B5');
            return true;
        }

        private static double[] CreatePowersOfTen()
        {
            // Powers of ten up to 1e22 are exact in a double.
            double[] powers = new double[23];
            double power = 1.0;
            for (int i = 0; i < powers.Length; i++)
            {
                powers[i] = power;
                power *= 10.0;
            }

            return powers;
        }
    }
}
