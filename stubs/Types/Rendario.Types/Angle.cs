// Stand-in for the maker's Rendario.Types library: angles and their units.
using System;

namespace Rendario.Types
{
    /// <summary>
    /// An immutable angle: a value in an angle unit.
    /// </summary>
    public class Angle : ScalarQuantity
    {
        private readonly double value;
        private readonly AngleUnit unit;

        public Angle(double value, AngleUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// The value in radians.
        /// </summary>
        public override double RawValue
        {
            get { return this.GetValue(AngleUnit.Radians); }
        }

        public double GetValue(AngleUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            if (unit == this.unit)
            {
                return this.value;
            }

            return this.value * this.unit.FactorToRadians / unit.FactorToRadians;
        }

        /// <summary>
        /// The value and unit in the invariant culture, e.g. "12.5°" or "0.5 rad".
        /// </summary>
        public override string ToString()
        {
            return this.ToString(null);
        }

        /// <summary>
        /// The value formatted with a numeric format, then the unit.
        /// </summary>
        public string ToString(string format)
        {
            return this.unit.Append(QuantityMath.Format(this.value, format));
        }
    }
}
