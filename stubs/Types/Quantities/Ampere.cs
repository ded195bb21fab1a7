// Stand-in for the maker's Rendario.Common.Quantities library: a current in amperes, such as a beam current.
using Rendario.Types;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// An immutable value in amperes. Equality uses a relative 1e-9 tolerance.
    /// </summary>
    public class Ampere
    {
        private readonly double value;

        public Ampere(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// The value in amperes.
        /// </summary>
        public double Value
        {
            get { return this.value; }
        }

        public static bool operator ==(Ampere left, Ampere right)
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

        public static bool operator !=(Ampere left, Ampere right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Ampere);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.value);
        }

        /// <summary>
        /// The value and unit in the invariant culture, e.g. "1E-10 A".
        /// </summary>
        public override string ToString()
        {
            return QuantityMath.Format(this.value, null) + " A";
        }
    }
}
