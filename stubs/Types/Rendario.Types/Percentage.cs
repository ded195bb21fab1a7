// Stand-in for the maker's Rendario.Types library: percentages.
namespace Rendario.Types
{
    /// <summary>
    /// An immutable percentage, such as 10 for 10 %.
    /// </summary>
    public class Percentage : ScalarQuantity
    {
        private readonly double value;

        public Percentage(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// The value in percent: 10 for 10 %.
        /// </summary>
        public override double RawValue
        {
            get { return this.value; }
        }

        /// <summary>
        /// The value and a percent sign in the invariant culture, e.g. "10 %".
        /// </summary>
        public override string ToString()
        {
            return QuantityMath.Format(this.value, null) + " %";
        }
    }
}
