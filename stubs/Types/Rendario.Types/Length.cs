// Stand-in for the maker's Rendario.Types library: lengths and their units.
using System;

namespace Rendario.Types
{
    /// <summary>
    /// An immutable length: a value in a unit. Lengths are equal when they are the same distance
    /// within a relative 1e-9, whatever their units; ordering with a null operand is false.
    /// </summary>
    public class Length
    {
        private readonly double value;
        private readonly LinearUnit unit;

        public Length(double value, LinearUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// The value in the length's own unit.
        /// </summary>
        public double Value
        {
            get { return this.value; }
        }

        public LinearUnit Unit
        {
            get { return this.unit; }
        }

        /// <summary>
        /// The value in meters.
        /// </summary>
        public double RawValue
        {
            get { return this.GetValue(LinearUnit.Meters); }
        }

        public double GetValue(LinearUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            return QuantityMath.ScaleByPowerOfTen(this.value, this.unit.Exponent - unit.Exponent);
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

        public static bool operator ==(Length left, Length right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return false;
            }

            return QuantityMath.AreEqual(left.RawValue, right.RawValue);
        }

        public static bool operator !=(Length left, Length right)
        {
            return !(left == right);
        }

        public static bool operator <(Length left, Length right)
        {
            return Compare(left, right, -1, -1);
        }

        public static bool operator >(Length left, Length right)
        {
            return Compare(left, right, 1, 1);
        }

        public static bool operator <=(Length left, Length right)
        {
            return Compare(left, right, -1, 0);
        }

        public static bool operator >=(Length left, Length right)
        {
            return Compare(left, right, 0, 1);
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

            return new Length(length.value * factor, length.unit);
        }

        /// <summary>
        /// Scales the length, keeping its unit; null stays null.
        /// </summary>
        public static Length operator *(double factor, Length length)
        {
            return length * factor;
        }

        /// <summary>
        /// Adds in the left operand's unit; null if either operand is null.
        /// </summary>
        public static Length operator +(Length left, Length right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return null;
            }

            return new Length(left.value + right.GetValue(left.unit), left.unit);
        }

        /// <summary>
        /// Subtracts in the left operand's unit; null if either operand is null.
        /// </summary>
        public static Length operator -(Length left, Length right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return null;
            }

            return new Length(left.value - right.GetValue(left.unit), left.unit);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Length);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.RawValue);
        }

        /// <summary>
        /// The value and unit in the invariant culture, e.g. "100 µm".
        /// </summary>
        public override string ToString()
        {
            return this.ToString(null);
        }

        /// <summary>
        /// The value formatted with a numeric format, then the unit: "0.####" gives "0.05 mm".
        /// </summary>
        public string ToString(string format)
        {
            return QuantityMath.Format(this.value, format) + " " + this.unit.Symbol;
        }

        /// <summary>
        /// Makes a length in the given unit from a value in meters.
        /// </summary>
        internal static Length FromMeters(double meters, LinearUnit unit)
        {
            return new Length(QuantityMath.ScaleByPowerOfTen(meters, -unit.Exponent), unit);
        }

        private static bool Compare(Length left, Length right, int lowest, int highest)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return false;
            }

            int order = QuantityMath.Compare(left.RawValue, right.RawValue);
            return order >= lowest && order <= highest;
        }
    }
}
