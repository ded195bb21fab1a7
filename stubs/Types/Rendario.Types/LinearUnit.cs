// Stand-in for the maker's Rendario.Types library: units of length.
namespace Rendario.Types
{
    /// <summary>
    /// A unit of length. Only the four static instances exist, so units compare by reference.
    /// </summary>
    public class LinearUnit
    {
        public static readonly LinearUnit Nanometers = new LinearUnit("nm", 1e-9, -9);
        public static readonly LinearUnit Micrometers = new LinearUnit("\u00B5m", 1e-6, -6);
        public static readonly LinearUnit Millimeters = new LinearUnit("mm", 1e-3, -3);
        public static readonly LinearUnit Meters = new LinearUnit("m", 1.0, 0);

        private readonly string symbol;
        private readonly double factorToMeters;
        private readonly int exponent;

        private LinearUnit(string symbol, double factorToMeters, int exponent)
        {
            this.symbol = symbol;
            this.factorToMeters = factorToMeters;
            this.exponent = exponent;
        }

        /// <summary>
        /// The symbol written after a value: "nm", "µm", "mm" or "m".
        /// </summary>
        public string Symbol
        {
            get { return this.symbol; }
        }

        /// <summary>
        /// Meters in one of this unit, e.g. 1e-3 for millimeters.
        /// </summary>
        public double FactorToMeters
        {
            get { return this.factorToMeters; }
        }

        /// <summary>
        /// The power of ten of FactorToMeters, used for exact conversions.
        /// </summary>
        internal int Exponent
        {
            get { return this.exponent; }
        }

        public override string ToString()
        {
            return this.symbol;
        }

        /// <summary>
        /// Finds the unit for a symbol ("um" is accepted for µm); null when none matches.
        /// </summary>
        internal static LinearUnit FromSymbol(string symbol)
        {
            switch (symbol)
            {
                case "nm":
                    return Nanometers;
                case "\u00B5m":
                case "um":
                    return Micrometers;
                case "mm":
                    return Millimeters;
                case "m":
                    return Meters;
                default:
                    return null;
            }
        }
    }
}
