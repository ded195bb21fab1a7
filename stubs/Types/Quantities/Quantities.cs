// Stand-in for the maker's Rendario.Common.Quantities library: volts (a beam's high voltage, a
// stigmator's voltage) and amperes (a beam's current).
using Rendario.Types;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// An immutable value in a fixed unit. Values of one kind are equal within a relative 1e-9.
    /// </summary>
    public abstract class Quantity
    {
        private readonly double value;
        private readonly string symbol;

        protected Quantity(double value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Quantity;
            return other != null && other.GetType() == this.GetType() && QuantityMath.AreEqual(this.value, other.value);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.value);
        }

        /// <summary>
        /// The value and unit in the invariant culture, e.g. "5000 V".
        /// </summary>
        public override string ToString()
        {
            return QuantityMath.Format(this.value, null) + " " + this.symbol;
        }
    }

    public class Volt : Quantity
    {
        public Volt(double value)
            : base(value, "V")
        {
        }
    }

    public class Voltage : Quantity
    {
        public Voltage(double value)
            : base(value, "V")
        {
        }
    }

    public class Ampere : Quantity
    {
        public Ampere(double value)
            : base(value, "A")
        {
        }
    }
}
