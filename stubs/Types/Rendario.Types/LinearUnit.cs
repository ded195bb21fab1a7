// Stand-in for the maker's Rendario.Types library: units of length.
namespace Rendario.Types
{
    public class LinearUnit : DecimalUnit
    {
        public static readonly LinearUnit Nanometers = new LinearUnit("nm", -9);
        public static readonly LinearUnit Micrometers = new LinearUnit("\u00B5m", -6);
        public static readonly LinearUnit Millimeters = new LinearUnit("mm", -3);
        public static readonly LinearUnit Meters = new LinearUnit("m", 0);

        private LinearUnit(string symbol, int exponent)
            : base(symbol, exponent)
        {
        }

        /// <summary>
        /// Finds the unit for a symbol ("um" is accepted for µm); null when none matches.
        /// </summary>
        internal static LinearUnit FromSymbol(string symbol)
        {
            return Find(symbol, Nanometers, Micrometers, Millimeters, Meters);
        }
    }
}
