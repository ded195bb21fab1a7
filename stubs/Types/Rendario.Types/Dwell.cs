// Stand-in for the maker's Rendario.Types library: dwell times.
using System;

namespace Rendario.Types
{
    /// <summary>
    /// An immutable dwell time: a value in a time unit.
    /// </summary>
    public class Dwell : DecimalQuantity<Dwell, TimeUnit>
    {
        public Dwell(double value, TimeUnit unit)
            : base(value, unit)
        {
        }

        /// <summary>
        /// Parses text as written by ToString, e.g. "500 ns" ("us" for µs). Throws
        /// FormatException when the text is not a number followed by a time unit.
        /// </summary>
        public Dwell(string text)
            : this(Parse(text))
        {
        }

        private Dwell(Dwell parsed)
            : base(parsed.Value, parsed.Unit)
        {
        }

        protected override Dwell Create(double value, TimeUnit unit)
        {
            return new Dwell(value, unit);
        }

        private static Dwell Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            double value;
            string symbol;
            TimeUnit unit = QuantityMath.TrySplit(text, out value, out symbol) ? TimeUnit.FromSymbol(symbol) : null;
            if (unit == null)
            {
                throw new FormatException(string.Format("\"{0}\" is not a dwell time such as \"500 ns\".", text));
            }

            return new Dwell(value, unit);
        }
    }
}
