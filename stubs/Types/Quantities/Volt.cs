// Stand-in for the maker's Rendario.Common.Quantities library: a voltage in volts, such as a beam's high voltage.
using Rendario.Types;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// An immutable value in volts. Equality uses a relative 1e-9 tolerance.
    /// </summary>
    public class Volt
    {
        private readonly double value;

        public Volt(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// The value in volts.
        /// </summary>
        public double Value
        {
            get { return this.value; }
        }

        public static bool operator ==(Volt left, Volt right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return false;
            }

            return QuantityMath.AreEqual(left.value, right.value);
        }

        public static bool operator !=(Volt left, Volt right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Volt);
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
            return QuantityMath.Format(this.value, null) + " V";
        }
    }
}
