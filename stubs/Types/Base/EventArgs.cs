// Stand-in for the maker's Rendario.Applications.Perseus.Base library: event data of one value.
namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// Event data of a change to one value; the value is not kept, as no caller reads it.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
        }
    }
}
