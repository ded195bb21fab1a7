// Stand-in for the maker's Rendario.Types library: what lengths and dwell times share, a value
// in one of a few units that are powers of ten of each other.
using System;

namespace Rendario.Types
{
    /// <summary>
    /// A unit that is a power of ten of its quantity's base unit (metres, seconds). Only the
    /// static instances of each unit class exist, so units compare by reference.
    /// </summary>
    public abstract class DecimalUnit
    {
        private readonly string symbol;
        private readonly int exponent;

        protected DecimalUnit(string symbol, int exponent)
        {
            this.symbol = symbol;
            this.exponent = exponent;
        }

        /// <summary>
        /// The symbol written after a value, e.g. "µm".
        /// </summary>
        public string Symbol
        {
            get { return this.symbol; }
        }

        /// <summary>
        /// The power of ten of the base unit, used for exact conversions.
        /// </summary>
        internal int Exponent
        {
            get { return this.exponent; }
        }

        public override string ToString()
        {
            return this.symbol;
        }

        /// <summary>
        /// The unit among units with the given symbol ("u" is accepted for "µ"); null when
        /// none matches.
        /// </summary>
        protected static TUnit Find<TUnit>(string symbol, params TUnit[] units)
            where TUnit : DecimalUnit
        {
            foreach (TUnit unit in units)
            {
                if (unit.symbol == symbol || unit.symbol.Replace('\u00B5', 'u') == symbol)
                {
                    return unit;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// An immutable value in a decimal unit.
    /// </summary>
    public abstract class DecimalQuantity<TSelf, TUnit> : ScalarQuantity
        where TSelf : DecimalQuantity<TSelf, TUnit>
        where TUnit : DecimalUnit
    {
        private readonly double value;
        private readonly TUnit unit;

        protected DecimalQuantity(double value, TUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// The value in the quantity's own unit.
        /// </summary>
        public double Value
        {
            get { return this.value; }
        }

        public TUnit Unit
        {
            get { return this.unit; }
        }

        /// <summary>
        /// The value in the base unit (metres, seconds).
        /// </summary>
        public override double RawValue
        {
            get { return QuantityMath.ScaleByPowerOfTen(this.value, this.unit.Exponent); }
        }

        public double GetValue(TUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            return QuantityMath.ScaleByPowerOfTen(this.value, this.unit.Exponent - unit.Exponent);
        }

        /// <summary>
        /// Adds in the left operand's unit; null if either operand is null.
        /// </summary>
        public static TSelf operator +(DecimalQuantity<TSelf, TUnit> left, DecimalQuantity<TSelf, TUnit> right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return null;
            }

            return left.Create(left.value + right.GetValue(left.unit), left.unit);
        }

        /// <summary>
        /// Subtracts in the left operand's unit; null if either operand is null.
        /// </summary>
        public static TSelf operator -(DecimalQuantity<TSelf, TUnit> left, DecimalQuantity<TSelf, TUnit> right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return null;
            }

            return left.Create(left.value - right.GetValue(left.unit), left.unit);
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
        /// A new value of the same kind.
        /// </summary>
        protected abstract TSelf Create(double value, TUnit unit);

    }
}
