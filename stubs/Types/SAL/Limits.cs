// Stand-in for the maker's SAL (scanning abstraction layer) library: a minimum and maximum.
using System.Collections.Generic;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// An inclusive range from Min to Max. The default value has default Min and Max (null for
    /// classes), and still compares without throwing.
    /// </summary>
    public struct Limits<T>
    {
        private readonly T min;
        private readonly T max;

        public Limits(T min, T max)
        {
            this.min = min;
            this.max = max;
        }

        public T Min
        {
            get { return this.min; }
        }

        public T Max
        {
            get { return this.max; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Limits<T>))
            {
                return false;
            }

            Limits<T> other = (Limits<T>)obj;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            return comparer.Equals(this.min, other.min) && comparer.Equals(this.max, other.max);
        }

        public override int GetHashCode()
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            int minHash = this.min == null ? 0 : comparer.GetHashCode(this.min);
            int maxHash = this.max == null ? 0 : comparer.GetHashCode(this.max);
            return (minHash * 397) ^ maxHash;
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", this.min, this.max);
        }
    }
}
