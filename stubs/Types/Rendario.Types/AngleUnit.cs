// Stand-in for the maker's Rendario.Types library: units of angle.
using System;

namespace Rendario.Types
{
    /// <summary>
    /// A unit of angle. Only the two static instances exist, so units compare by reference.
    /// </summary>
    public class AngleUnit
    {
        public static readonly AngleUnit Degrees = new AngleUnit("\u00B0", Math.PI / 180.0, false);
        public static readonly AngleUnit Radians = new AngleUnit("rad", 1.0, true);

        private readonly string symbol;
        private readonly double factorToRadians;
        private readonly bool spaceBeforeSymbol;

        private AngleUnit(string symbol, double factorToRadians, bool spaceBeforeSymbol)
        {
            this.symbol = symbol;
            this.factorToRadians = factorToRadians;
            this.spaceBeforeSymbol = spaceBeforeSymbol;
        }

        /// <summary>
        /// Radians in one of this unit, e.g. pi/180 for degrees.
        /// </summary>
        public double FactorToRadians
        {
            get { return this.factorToRadians; }
        }

        public override string ToString()
        {
            return this.symbol;
        }

        /// <summary>
        /// Appends the symbol to a formatted number: "12.5°", "0.5 rad".
        /// </summary>
        internal string Append(string number)
        {
            return this.spaceBeforeSymbol ? number + " " + this.symbol : number + this.symbol;
        }
    }
}
