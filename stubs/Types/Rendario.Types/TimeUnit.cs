// Stand-in for the maker's Rendario.Types library: units of time.
namespace Rendario.Types
{
    /// <summary>
    /// A unit of time. Only the four static instances exist, so units compare by reference.
    /// </summary>
    public class TimeUnit
    {
        public static readonly TimeUnit NanoSeconds = new TimeUnit("ns", 1e-9, -9);
        public static readonly TimeUnit MicroSeconds = new TimeUnit("\u00B5s", 1e-6, -6);
        public static readonly TimeUnit MilliSeconds = new TimeUnit("ms", 1e-3, -3);
        public static readonly TimeUnit Seconds = new TimeUnit("s", 1.0, 0);

        private readonly string symbol;
        private readonly double factorToSeconds;
        private readonly int exponent;

        private TimeUnit(string symbol, double factorToSeconds, int exponent)
        {
            this.symbol = symbol;
            this.factorToSeconds = factorToSeconds;
            this.exponent = exponent;
        }

        /// <summary>
        /// The symbol written after a value: "ns", "µs", "ms" or "s".
        /// </summary>
        public string Symbol
        {
            get { return this.symbol; }
        }

        /// <summary>
        /// Seconds in one of this unit, e.g. 1e-3 for milliseconds.
        /// </summary>
        public double FactorToSeconds
        {
            get { return this.factorToSeconds; }
        }

        /// <summary>
        /// The power of ten of FactorToSeconds, used for exact conversions.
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
        /// Finds the unit for a symbol ("us" is accepted for µs); null when none matches.
        /// </summary>
        internal static TimeUnit FromSymbol(string symbol)
        {
            switch (symbol)
            {
                case "ns":
                    return NanoSeconds;
                case "\u00B5s":
                case "us":
                    return MicroSeconds;
                case "ms":
                    return MilliSeconds;
                case "s":
                    return Seconds;
                default:
                    return null;
            }
        }
    }
}
