// Stand-in for the maker's Rendario.Applications.Perseus.Base library: the host's angle value.
using System.Globalization;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// An angle in radians, or Empty for "no angle". Empty (also the default value) is not
    /// zero. Equality uses a relative 1e-9 tolerance; Empty equals only Empty.
    /// </summary>
    public struct Angle
    {
        /// <summary>
        /// No angle.
        /// </summary>
        public static readonly Angle Empty = new Angle();

        private readonly double radians;
        private readonly bool hasValue;

        private Angle(double radians)
        {
            this.radians = radians;
            this.hasValue = true;
        }

        /// <summary>
        /// The value in radians; NaN for Empty.
        /// </summary>
        public double Radians
        {
            get { return this.hasValue ? this.radians : double.NaN; }
        }

        public static Angle FromRadians(double radians)
        {
            return new Angle(radians);
        }

        public static bool operator ==(Angle left, Angle right)
        {
            if (!left.hasValue || !right.hasValue)
            {
                return left.hasValue == right.hasValue;
            }

            return QuantityMath.AreEqual(left.radians, right.radians);
        }

        public static bool operator !=(Angle left, Angle right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Angle && this == (Angle)obj;
        }

        public override int GetHashCode()
        {
            return this.hasValue ? QuantityMath.HashOf(this.radians) : -1;
        }

        /// <summary>
        /// "Empty", or the value in radians such as "0.5 rad".
        /// </summary>
        public override string ToString()
        {
            return this.hasValue ? this.radians.ToString(CultureInfo.InvariantCulture) + " rad" : "Empty";
        }
    }
}
