// Stand-in for the maker's Rendario.Logging library: log levels.
namespace Rendario.Logging
{
    /// <summary>
    /// How serious a log entry is.
    /// </summary>
    public enum Level
    {
        InternalError
    }
}
