// Stand-in for the maker's Rendario.Types library: units of time.
namespace Rendario.Types
{
    public class TimeUnit : DecimalUnit
    {
        public static readonly TimeUnit NanoSeconds = new TimeUnit("ns", -9);
        public static readonly TimeUnit MicroSeconds = new TimeUnit("\u00B5s", -6);
        public static readonly TimeUnit MilliSeconds = new TimeUnit("ms", -3);
        public static readonly TimeUnit Seconds = new TimeUnit("s", 0);

        private TimeUnit(string symbol, int exponent)
            : base(symbol, exponent)
        {
        }

        /// <summary>
        /// Finds the unit for a symbol ("us" is accepted for µs); null when none matches.
        /// </summary>
        internal static TimeUnit FromSymbol(string symbol)
        {
            return Find(symbol, NanoSeconds, MicroSeconds, MilliSeconds, Seconds);
        }
    }
}
