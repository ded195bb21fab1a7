// Stand-in for the maker's Rendario.Common.Quantities library: a voltage in volts, such as a stigmator setting.
using Rendario.Types;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// An immutable value in volts. Equality uses a relative 1e-9 tolerance.
    /// </summary>
    public class Voltage
    {
        private readonly double value;

        public Voltage(double value)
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

        public static bool operator ==(Voltage left, Voltage right)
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

        public static bool operator !=(Voltage left, Voltage right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Voltage);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.value);
        }

        /// <summary>
        /// The value and unit in the invariant culture, e.g. "0.5 V".
        /// </summary>
        public override string ToString()
        {
            return QuantityMath.Format(this.value, null) + " V";
        }
    }
}
