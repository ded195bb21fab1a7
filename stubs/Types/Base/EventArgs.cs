// Stand-in for the maker's Rendario.Applications.Perseus.Base library: event data of one value.
namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// Event data carrying one value.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        private readonly T value;

        public EventArgs(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return this.value; }
        }
    }
}
