// Stand-in for the maker's Rendario.Applications.Perseus.Base library: the host's length value.
using System.Globalization;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// A length in meters, or Empty for "no length". Empty (also the default value) is not
    /// zero. Equality uses a relative 1e-9 tolerance; Empty equals only Empty.
    /// </summary>
    public struct Length
    {
        /// <summary>
        /// No length.
        /// </summary>
        public static readonly Length Empty = new Length();

        private readonly double meters;
        private readonly bool hasValue;

        private Length(double meters)
        {
            this.meters = meters;
            this.hasValue = true;
        }

        /// <summary>
        /// The value in meters; NaN for Empty.
        /// </summary>
        public double Meters
        {
            get { return this.hasValue ? this.meters : double.NaN; }
        }

        public static Length FromMeters(double meters)
        {
            return new Length(meters);
        }

        public static bool operator ==(Length left, Length right)
        {
            if (!left.hasValue || !right.hasValue)
            {
                return left.hasValue == right.hasValue;
            }

            return QuantityMath.AreEqual(left.meters, right.meters);
        }

        public static bool operator !=(Length left, Length right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Length && this == (Length)obj;
        }

        public override int GetHashCode()
        {
            return this.hasValue ? QuantityMath.HashOf(this.meters) : -1;
        }

        /// <summary>
        /// "Empty", or the value in meters such as "0.0001 m".
        /// </summary>
        public override string ToString()
        {
            return this.hasValue ? this.meters.ToString(CultureInfo.InvariantCulture) + " m" : "Empty";
        }
    }
}
