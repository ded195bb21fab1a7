// Stand-in for the maker's Rendario.Types library: what lengths, dwell times, angles and
// percentages share, comparison by their value in a base unit.
namespace Rendario.Types
{
    /// <summary>
    /// An immutable amount compared by its value in a base unit. Values of one kind are equal
    /// when they are the same amount within a relative 1e-9, whatever their units; ordering with
    /// a null operand is false.
    /// </summary>
    public abstract class ScalarQuantity
    {
        /// <summary>
        /// The value in the base unit (metres, seconds, radians, percent).
        /// </summary>
        public abstract double RawValue { get; }

        public static bool operator ==(ScalarQuantity left, ScalarQuantity right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null) || left.GetType() != right.GetType())
            {
                return false;
            }

            return QuantityMath.AreEqual(left.RawValue, right.RawValue);
        }

        public static bool operator !=(ScalarQuantity left, ScalarQuantity right)
        {
            return !(left == right);
        }

        public static bool operator <(ScalarQuantity left, ScalarQuantity right)
        {
            return Compare(left, right, -1, -1);
        }

        public static bool operator >(ScalarQuantity left, ScalarQuantity right)
        {
            return Compare(left, right, 1, 1);
        }

        public static bool operator <=(ScalarQuantity left, ScalarQuantity right)
        {
            return Compare(left, right, -1, 0);
        }

        public static bool operator >=(ScalarQuantity left, ScalarQuantity right)
        {
            return Compare(left, right, 0, 1);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as ScalarQuantity);
        }

        public override int GetHashCode()
        {
            return QuantityMath.HashOf(this.RawValue);
        }

        private static bool Compare(ScalarQuantity left, ScalarQuantity right, int lowest, int highest)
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
