// Stand-in for the maker's Rendario.Types library: dwell times and their units.
using System;

namespace Rendario.Types
{
    /// <summary>
    /// An immutable dwell time: a value in a time unit. Dwells are equal when they are the same
    /// time within a relative 1e-9, whatever their units; ordering with a null operand is false.
    /// </summary>
    public class Dwell
    {
        private readonly double value;
        private readonly TimeUnit unit;

        public Dwell(double value, TimeUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// Parses text as written by ToString, e.g. "500 ns" ("us" for µs). Throws
        /// FormatException when the text is not a number followed by a time unit.
        /// </summary>
        public Dwell(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            double parsed;
            string symbol;
            TimeUnit parsedUnit = null;
            if (QuantityMath.TrySplit(text, out parsed, out symbol))
            {
                parsedUnit = TimeUnit.FromSymbol(symbol);
            }

            if (parsedUnit == null)
            {
                throw new FormatException(string.Format("\"{0}\" is not a dwell time such as \"500 ns\".", text));
            }

            this.value = parsed;
            this.unit = parsedUnit;
        }

        /// <summary>
        /// The value in the dwell's own unit.
        /// </summary>
        public double Value
        {
            get { return this.value; }
        }

        public TimeUnit Unit
        {
            get { return this.unit; }
        }

        /// <summary>
        /// The value in seconds.
        /// </summary>
        public double RawValue
        {
            get { return this.GetValue(TimeUnit.Seconds); }
        }

        public double GetValue(TimeUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            return QuantityMath.ScaleByPowerOfTen(this.value, this.unit.Exponent - unit.Exponent);
        }

        public static bool operator ==(Dwell left, Dwell right)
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

        public static bool operator !=(Dwell left, Dwell right)
        {
            return !(left == right);
        }

        public static bool operator <(Dwell left, Dwell right)
        {
            return Compare(left, right, -1, -1);
        }

        public static bool operator >(Dwell left, Dwell right)
        {
            return Compare(left, right, 1, 1);
        }

        public static bool operator <=(Dwell left, Dwell right)
        {
            return Compare(left, right, -1, 0);
        }

        public static bool operator >=(Dwell left, Dwell right)
        {
            return Compare(left, right, 0, 1);
        }

        /// <summary>
        /// Adds in the left operand's unit; null if either operand is null.
        /// </summary>
        public static Dwell operator +(Dwell left, Dwell right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return null;
            }

            return new Dwell(left.value + right.GetValue(left.unit), left.unit);
        }

        /// <summary>
        /// Subtracts in the left operand's unit; null if either operand is null.
        /// </summary>
        public static Dwell operator -(Dwell left, Dwell right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return null;
            }

            return new Dwell(left.value - right.GetValue(left.unit), left.unit);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Dwell);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.RawValue);
        }

        /// <summary>
        /// The value and unit in the invariant culture, e.g. "500 ns".
        /// </summary>
        public override string ToString()
        {
            return this.ToString(null);
        }

        /// <summary>
        /// The value formatted with a numeric format, then the unit, e.g. "0.5 µs".
        /// </summary>
        public string ToString(string format)
        {
            return QuantityMath.Format(this.value, format) + " " + this.unit.Symbol;
        }

        private static bool Compare(Dwell left, Dwell right, int lowest, int highest)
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
