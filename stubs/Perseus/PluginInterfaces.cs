// Stand-in for the Perseus host's plug-in interfaces: what the host hands a plug-in and what a
// plug-in hands back to it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.Interfaces
{
    /// <summary>
    /// Gives a plug-in the host's services by their interface type.
    /// </summary>
    public interface IServiceFactory
    {
        T GetService<T>() where T : class;
    }

    /// <summary>
    /// Identifies a plug-in to the host.
    /// </summary>
    public interface IPluginDescriptor
    {
        Guid PluginGuid { get; }
    }

    /// <summary>
    /// The part of a microscope manager that the host itself uses.
    /// </summary>
    public interface IMicroscopeManager
    {
        bool IsConnected { get; }

        event EventHandler IsConnectedChanged;
    }

    /// <summary>
    /// What a user may do with a layer.
    /// </summary>
    [Flags]
    public enum LayerPermission
    {
        Visible = 1,
        Editable = 2,
        Deletable = 4,
        All = Visible | Editable | Deletable
    }

    /// <summary>
    /// One layer of a project.
    /// </summary>
    public interface ILayer : INotifyPropertyChanged
    {
        Guid Guid { get; }

        string DisplayName { get; }

        LayerPermission Permissions { get; }
    }

    /// <summary>
    /// A group of layers in the layer tree.
    /// </summary>
    public interface ILayerGroup : ILayer
    {
        IList<ILayer> Children { get; }
    }

    /// <summary>
    /// One tile of a tile layer.
    /// </summary>
    public interface ITile
    {
        Guid TileLayerGuid { get; }

        int Column { get; }

        int Row { get; }

        bool Queued { get; set; }

        bool Acquired { get; }
    }

    /// <summary>
    /// A grid of tiles laid out on the sample. Overlaps are fractions (0.1 is 10 %).
    /// </summary>
    public interface ITileLayer : ILayer
    {
        Position Origin { get; }

        uint Rows { get; set; }

        uint Columns { get; set; }

        Length TileHfw { get; set; }

        Length TileVfw { get; }

        double HorizontalOverlap { get; set; }

        double VerticalOverlap { get; set; }

        int TilePixelWidth { get; set; }

        int TilePixelHeight { get; set; }

        PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Tiles indexed [column, row].
        /// </summary>
        ITile[,] Tiles { get; }

        /// <summary>
        /// Names of the image channels each tile holds.
        /// </summary>
        IList<string> Channels { get; }

        bool HasAcquiredTiles { get; }

        bool AllTilesAreAcquired { get; }

        bool IsMIPLayer { get; }
    }

    /// <summary>
    /// A stored tile set layout with the plug-in's own parameters.
    /// </summary>
    public interface ITileSetTemplate
    {
        ITileLayer TileLayer { get; }

        object PluginParametersObject { get; }
    }

    /// <summary>
    /// The plug-in part that acquires tile layers.
    /// </summary>
    public interface ITileLayerManager
    {
        bool CanServe(ITileLayer layer);

        bool CanBeQueued(ITileLayer layer, out string reason);

        bool CanBeAcquired(ITileLayer layer, out string reason);
    }

    /// <summary>
    /// Limits that apply to one tile layer.
    /// </summary>
    public interface ITileLayerLimits
    {
        Length TileHfwMin { get; }

        Length TileHfwMax { get; }

        event EventHandler TileHfwLimitsChanged;
    }

    /// <summary>
    /// A piece of work for the host's job director.
    /// </summary>
    public interface IJob
    {
        string DisplayName { get; }
    }
}
