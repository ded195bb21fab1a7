// Plain stand-in of the Perseus host's layers: a layer group, plain tile layers and their tiles,
// and the layers manager that creates them. A tile layer uses WPF (its pixel format), so it does
// not load where WPF is missing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;

namespace Rendario.Applications.Perseus.Host
{
    public class LayerGroup : ILayerGroup
    {
        public LayerGroup(string displayName)
        {
            this.Guid = Guid.NewGuid();
            this.DisplayName = displayName;
            this.Permissions = LayerPermission.All;
            this.Children = new List<ILayer>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid { get; private set; }

        public string DisplayName { get; private set; }

        public LayerPermission Permissions { get; private set; }

        public IList<ILayer> Children { get; private set; }
    }

    public class Tile : ITile
    {
        public Tile(Guid tileLayerGuid, int column, int row)
        {
            this.TileLayerGuid = tileLayerGuid;
            this.Column = column;
            this.Row = row;
        }

        public Guid TileLayerGuid { get; private set; }

        public int Column { get; private set; }

        public int Row { get; private set; }

        public bool Queued { get; set; }

        public bool Acquired { get; set; }
    }

    /// <summary>
    /// A tile layer whose tile array follows its rows and columns.
    /// </summary>
    public class TileLayer : ITileLayer
    {
        private uint rows;
        private uint columns;
        private Length tileHfw;
        private double horizontalOverlap;
        private double verticalOverlap;
        private int tilePixelWidth;
        private int tilePixelHeight;
        private PixelFormat pixelFormat = PixelFormats.Gray8;
        private LayerPermission permissions = LayerPermission.All;
        private ITile[,] tiles = new ITile[0, 0];

        public TileLayer(string displayName, Position origin, uint rows, uint columns, Length tileHfw)
        {
            this.Guid = Guid.NewGuid();
            this.DisplayName = displayName;
            this.Origin = origin;
            this.Channels = new List<string>();
            this.horizontalOverlap = 0.1;
            this.verticalOverlap = 0.1;
            this.tilePixelWidth = 1024;
            this.tilePixelHeight = 884;
            this.tileHfw = tileHfw;
            this.rows = rows;
            this.columns = columns;
            this.ResizeTiles();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid { get; private set; }

        public string DisplayName { get; private set; }

        public LayerPermission Permissions
        {
            get { return this.permissions; }
            set { this.Set(ref this.permissions, value, "Permissions"); }
        }

        public Position Origin { get; private set; }

        public uint Rows
        {
            get { return this.rows; }
            set
            {
                if (this.Set(ref this.rows, value, "Rows"))
                {
                    this.ResizeTiles();
                }
            }
        }

        public uint Columns
        {
            get { return this.columns; }
            set
            {
                if (this.Set(ref this.columns, value, "Columns"))
                {
                    this.ResizeTiles();
                }
            }
        }

        public Length TileHfw
        {
            get { return this.tileHfw; }
            set { this.Set(ref this.tileHfw, value, "TileHfw"); }
        }

        /// <summary>
        /// The tile's height on the sample, from its width and pixel aspect.
        /// </summary>
        public Length TileVfw
        {
            get
            {
                if (this.tileHfw == Length.Empty || this.tilePixelWidth == 0)
                {
                    return Length.Empty;
                }
                return Length.FromMeters(this.tileHfw.Meters * this.tilePixelHeight / this.tilePixelWidth);
            }
        }

        public double HorizontalOverlap
        {
            get { return this.horizontalOverlap; }
            set { this.Set(ref this.horizontalOverlap, value, "HorizontalOverlap"); }
        }

        public double VerticalOverlap
        {
            get { return this.verticalOverlap; }
            set { this.Set(ref this.verticalOverlap, value, "VerticalOverlap"); }
        }

        public int TilePixelWidth
        {
            get { return this.tilePixelWidth; }
            set { this.Set(ref this.tilePixelWidth, value, "TilePixelWidth"); }
        }

        public int TilePixelHeight
        {
            get { return this.tilePixelHeight; }
            set { this.Set(ref this.tilePixelHeight, value, "TilePixelHeight"); }
        }

        public PixelFormat PixelFormat
        {
            get { return this.pixelFormat; }
            set { this.Set(ref this.pixelFormat, value, "PixelFormat"); }
        }

        public ITile[,] Tiles
        {
            get { return this.tiles; }
        }

        public IList<string> Channels { get; private set; }

        public bool HasAcquiredTiles
        {
            get
            {
                foreach (ITile tile in this.tiles)
                {
                    if (tile.Acquired)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool AllTilesAreAcquired
        {
            get
            {
                foreach (ITile tile in this.tiles)
                {
                    if (!tile.Acquired)
                    {
                        return false;
                    }
                }
                return this.tiles.Length > 0;
            }
        }

        public bool IsMIPLayer { get; set; }

        private void ResizeTiles()
        {
            var resized = new ITile[this.columns, this.rows];
            for (int column = 0; column < this.columns; column++)
            {
                for (int row = 0; row < this.rows; row++)
                {
                    bool kept = column < this.tiles.GetLength(0) && row < this.tiles.GetLength(1);
                    resized[column, row] = kept ? this.tiles[column, row] : new Tile(this.Guid, column, row);
                }
            }
            this.tiles = resized;
        }

        private bool Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            return true;
        }
    }

    /// <summary>
    /// Creates plain tile layers in groups and works out their data size.
    /// </summary>
    public class LayersManagerService : ILayersManagerService
    {
        private readonly List<ILayerGroup> groups = new List<ILayerGroup>();

        public event EventHandler TileLayerReset;

        public event EventHandler TileLayerResized;

        public ILayerGroup AddGroup(string displayName)
        {
            var group = new LayerGroup(displayName);
            this.groups.Add(group);
            return group;
        }

        public ILayerGroup FindParent(Guid layerGuid)
        {
            foreach (ILayerGroup group in this.groups)
            {
                foreach (ILayer child in group.Children)
                {
                    if (child.Guid == layerGuid)
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        public ITileLayer CreateNewTileLayer(string name, ILayerGroup parent, Position origin, Angle rotation, uint rows, uint columns, Length tileHfw, ITileLayerManager tileLayerManager)
        {
            var layer = new TileLayer(name, origin, rows, columns, tileHfw);
            parent.Children.Add(layer);
            return layer;
        }

        /// <summary>
        /// Bytes of every tile and of the acquired ones, one image per channel.
        /// </summary>
        public void CalculateLayerDataSize(ITileLayer layer, AsyncValue<LayerDataSize> result)
        {
            long bytesPerTile = (long)layer.TilePixelWidth * layer.TilePixelHeight * ((layer.PixelFormat.BitsPerPixel + 7) / 8) * Math.Max(1, layer.Channels.Count);
            long acquired = 0;
            foreach (ITile tile in layer.Tiles)
            {
                if (tile.Acquired)
                {
                    acquired++;
                }
            }
            result.SetValue(new LayerDataSize(layer.Tiles.Length * bytesPerTile, acquired * bytesPerTile));
        }
    }
}
