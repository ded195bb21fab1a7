// Stand-in for the Perseus base library's interfaces.
using System.ComponentModel;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Base.Interfaces
{
    /// <summary>
    /// Up to three working-distance sample points, shown over the viewer; unset points are null.
    /// </summary>
    public interface IWdInterpolationData : INotifyPropertyChanged
    {
        Length? Point1Distance { get; }

        Position? Point1Position { get; }

        Length? Point2Distance { get; }

        Position? Point2Position { get; }

        Length? Point3Distance { get; }

        Position? Point3Position { get; }
    }
}

namespace Rendario.Applications.Perseus.Project
{
    /// <summary>
    /// An open project.
    /// </summary>
    public interface IProject
    {
        string DisplayName { get; }
    }
}
