// Stand-in for the maker's Rendario.Types library: percentages.
namespace Rendario.Types
{
    /// <summary>
    /// An immutable percentage, such as 10 for 10 %. Equality uses a relative 1e-9 tolerance;
    /// ordering with a null operand is false.
    /// </summary>
    public class Percentage
    {
        private readonly double value;

        public Percentage(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// The value in percent: 10 for 10 %.
        /// </summary>
        public double RawValue
        {
            get { return this.value; }
        }

        public static bool operator ==(Percentage left, Percentage right)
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

        public static bool operator !=(Percentage left, Percentage right)
        {
            return !(left == right);
        }

        public static bool operator <(Percentage left, Percentage right)
        {
            return Compare(left, right, -1, -1);
        }

        public static bool operator >(Percentage left, Percentage right)
        {
            return Compare(left, right, 1, 1);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Percentage);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.value);
        }

        /// <summary>
        /// The value and a percent sign in the invariant culture, e.g. "10 %".
        /// </summary>
        public override string ToString()
        {
            return QuantityMath.Format(this.value, null) + " %";
        }

        private static bool Compare(Percentage left, Percentage right, int lowest, int highest)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return false;
            }

            int order = QuantityMath.Compare(left.value, right.value);
            return order >= lowest && order <= highest;
        }
    }
}
