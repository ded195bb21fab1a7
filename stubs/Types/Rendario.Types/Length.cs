// Stand-in for the maker's Rendario.Types library: lengths and their units.
namespace Rendario.Types
{
    /// <summary>
    /// An immutable length: a value in a linear unit.
    /// </summary>
    public class Length : DecimalQuantity<Length, LinearUnit>
    {
        public Length(double value, LinearUnit unit)
            : base(value, unit)
        {
        }

        /// <summary>
        /// Reads text as written by ToString ("100 µm", "1.5mm"; "um" for µm). A bare number
        /// gives false with the value set and a null unit; other text gives false, NaN and null.
        /// </summary>
        public static bool ParseForValueAndUnit(string text, out double value, out LinearUnit unit)
        {
            string symbol;
            unit = null;
            if (!QuantityMath.TrySplit(text, out value, out symbol) || symbol.Length == 0)
            {
                return false;
            }

            unit = LinearUnit.FromSymbol(symbol);
            if (unit == null)
            {
                value = double.NaN;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scales the length, keeping its unit; null stays null.
        /// </summary>
        public static Length operator *(Length length, double factor)
        {
            if (object.ReferenceEquals(length, null))
            {
                return null;
            }

            return new Length(length.Value * factor, length.Unit);
        }

        /// <summary>
        /// Makes a length in the given unit from a value in meters.
        /// </summary>
        internal static Length FromMeters(double meters, LinearUnit unit)
        {
            return new Length(QuantityMath.ScaleByPowerOfTen(meters, -unit.Exponent), unit);
        }

        protected override Length Create(double value, LinearUnit unit)
        {
            return new Length(value, unit);
        }
    }
}
