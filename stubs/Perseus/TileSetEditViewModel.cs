// Stand-in for the Perseus common view-model library's tile set editor base, which a plug-in's
// editor for its own tile layers derives from. It needs WPF (the layer's pixel format).
using System;
using System.ComponentModel;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types.Conversions;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.SAL;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Common.ViewModels
{
    /// <summary>
    /// Bytes still to be written for a tile layer.
    /// </summary>
    public class DiskSpace : ViewModelBase
    {
        private long spaceNeeded;

        public long SpaceNeeded
        {
            get { return this.spaceNeeded; }
            set
            {
                if (this.spaceNeeded != value)
                {
                    this.spaceNeeded = value;
                    this.OnPropertyChanged("SpaceNeeded");
                }
            }
        }
    }

    /// <summary>
    /// Edits one tile layer: its grid, tile size and field width, and whether its acquisition
    /// parameters may be changed. State is recomputed in UpdateState, coalesced through Debounce.
    /// </summary>
    public class TileSetEditViewModel : ViewModelBase, IDisposable
    {
        private readonly IMicroscopeManager microscopeManager;
        private readonly ISystemLockService systemLockService;
        private readonly IJobDirector jobDirector;
        private readonly IDispatcherService dispatcherService;
        private readonly DiskSpace diskSpaceNeeded = new DiskSpace();
        private ITileLayer currentTileLayer;
        private bool canEditAcquisitionParameters;
        private bool tileHfwLocked;
        private bool updatePending;
        private bool disposed;

        /// <summary>
        /// Calls no virtual member, so a derived editor is fully built before its first update.
        /// </summary>
        public TileSetEditViewModel(IServiceFactory serviceFactory, IMicroscopeManager microscopeManager, ITileLayerManager tileLayerManager, ITileLayer tileLayer, ITileLayerLimits tileLayerLimits)
        {
            this.microscopeManager = microscopeManager;
            this.systemLockService = serviceFactory.GetService<ISystemLockService>();
            this.jobDirector = serviceFactory.GetService<IJobDirector>();
            this.dispatcherService = serviceFactory.GetService<IDispatcherService>();
            this.LicenseManager = serviceFactory.GetService<ILicenseManager>();
            this.CurrentTileLayerLimits = tileLayerLimits;

            this.currentTileLayer = tileLayer;
            if (tileLayer != null)
            {
                tileLayer.PropertyChanged += this.CurrentTileLayer_PropertyChanged;
            }
            if (tileLayerLimits != null)
            {
                tileLayerLimits.TileHfwLimitsChanged += this.EventHandlerDebounce;
            }
            if (microscopeManager != null)
            {
                microscopeManager.IsConnectedChanged += this.EventHandlerDebounce;
            }
            this.systemLockService.IsLockedChanged += this.EventHandlerDebounce;
            this.jobDirector.StateChanged += this.EventHandlerDebounce;
        }

        #region Properties

        public ITileLayer CurrentTileLayer
        {
            get { return this.currentTileLayer; }
            set
            {
                if (this.currentTileLayer != value)
                {
                    if (this.currentTileLayer != null)
                    {
                        this.currentTileLayer.PropertyChanged -= this.CurrentTileLayer_PropertyChanged;
                    }
                    this.currentTileLayer = value;
                    if (this.currentTileLayer != null)
                    {
                        this.currentTileLayer.PropertyChanged += this.CurrentTileLayer_PropertyChanged;
                    }
                    this.OnCurrentLayerSet();
                }
            }
        }

        public ITileLayerLimits CurrentTileLayerLimits { get; private set; }

        protected ILicenseManager LicenseManager { get; private set; }

        public bool CanEditAcquisitionParameters
        {
            get { return this.canEditAcquisitionParameters; }
            private set
            {
                if (this.canEditAcquisitionParameters != value)
                {
                    this.canEditAcquisitionParameters = value;
                    this.OnPropertyChanged("CanEditAcquisitionParameters");
                }
            }
        }

        /// <summary>
        /// The tile size in pixels, read from and written to the layer.
        /// </summary>
        public ScanResolution ScanResolution
        {
            get
            {
                return this.currentTileLayer != null ? new ScanResolution(this.currentTileLayer.TilePixelWidth, this.currentTileLayer.TilePixelHeight) : new ScanResolution(0, 0);
            }
            set
            {
                if (this.currentTileLayer != null && !this.ScanResolution.Equals(value))
                {
                    this.currentTileLayer.TilePixelWidth = value.Width;
                    this.currentTileLayer.TilePixelHeight = value.Height;
                    this.OnPropertyChanged("ScanResolution");
                    this.Debounce();
                }
            }
        }

        /// <summary>
        /// The tile's field width, kept within the layer's limits.
        /// </summary>
        public Length TileHfw
        {
            get { return this.currentTileLayer != null ? this.currentTileLayer.TileHfw.ToRendarioType() : null; }
            set
            {
                if (this.currentTileLayer != null && value != null && value != this.TileHfw)
                {
                    if (this.CurrentTileLayerLimits != null)
                    {
                        Length min = this.CurrentTileLayerLimits.TileHfwMin.ToRendarioType();
                        Length max = this.CurrentTileLayerLimits.TileHfwMax.ToRendarioType();
                        if (value < min || value > max)
                        {
                            throw new ValidationException(string.Format("Must be between {0} and {1}", min.ToString("0.####"), max.ToString("0.####")));
                        }
                    }
                    this.currentTileLayer.TileHfw = value.ToBase();
                    this.OnPropertyChanged("TileHfw");
                    this.Debounce();
                }
            }
        }

        public bool TileHFWLocked
        {
            get { return this.tileHfwLocked; }
            protected set
            {
                if (this.tileHfwLocked != value)
                {
                    this.tileHfwLocked = value;
                    this.OnPropertyChanged("TileHFWLocked");
                }
            }
        }

        public DiskSpace DiskSpaceNeeded
        {
            get { return this.diskSpaceNeeded; }
        }

        #endregion

        #region State

        /// <summary>
        /// Parameters are editable on an editable layer with no acquired tile, while the system is
        /// unlocked and no job runs.
        /// </summary>
        protected virtual void UpdateState()
        {
            ITileLayer layer = this.currentTileLayer;
            this.CanEditAcquisitionParameters = layer != null &&
                layer.Permissions.HasFlag(LayerPermission.Editable) &&
                !layer.HasAcquiredTiles &&
                !this.systemLockService.IsLocked &&
                this.jobDirector.State != JobState.Running;
            this.TileHFWLocked = !this.CanEditAcquisitionParameters;
            this.DiskSpaceNeeded.SpaceNeeded = layer != null ? CalculateSpaceNeeded(layer) : 0;
        }

        /// <summary>
        /// Bytes of the tiles not yet acquired, one image per channel.
        /// </summary>
        private static long CalculateSpaceNeeded(ITileLayer layer)
        {
            long tilesLeft = 0;
            foreach (ITile tile in layer.Tiles)
            {
                if (tile != null && !tile.Acquired)
                {
                    tilesLeft++;
                }
            }
            long bytesPerPixel = (layer.PixelFormat.BitsPerPixel + 7) / 8;
            long channels = Math.Max(1, layer.Channels.Count);
            return tilesLeft * layer.TilePixelWidth * layer.TilePixelHeight * bytesPerPixel * channels;
        }

        /// <summary>
        /// Queues one UpdateState on the dispatcher; calls made before it runs share it.
        /// </summary>
        protected void Debounce()
        {
            if (this.updatePending || this.disposed)
            {
                return;
            }
            this.updatePending = true;
            this.dispatcherService.BeginInvoke(new Action(() =>
            {
                this.updatePending = false;
                if (!this.disposed)
                {
                    this.UpdateState();
                }
            }));
        }

        private void EventHandlerDebounce(object sender, EventArgs e)
        {
            this.Debounce();
        }

        private void CurrentTileLayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnCurrentTileLayerPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Announces the base properties again for the new layer.
        /// </summary>
        protected virtual void OnCurrentLayerSet()
        {
            this.OnPropertyChanged("CurrentTileLayer");
            this.OnPropertyChanged("ScanResolution");
            this.OnPropertyChanged("TileHfw");
            this.Debounce();
        }

        protected virtual void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            if (propertyName == "TilePixelWidth" || propertyName == "TilePixelHeight")
            {
                this.OnPropertyChanged("ScanResolution");
            }
            else if (propertyName == "TileHfw")
            {
                this.OnPropertyChanged("TileHfw");
            }
            this.Debounce();
        }

        #endregion

        #region Working distance interpolation

        protected void ShowWDInterpolation(IViewerObjectsService viewerObjectsService, IWdInterpolationData data, ITileLayer layer)
        {
            viewerObjectsService.ShowWdInterpolation(data, layer);
        }

        protected void HideWDInterpolation(IViewerObjectsService viewerObjectsService)
        {
            viewerObjectsService.HideWdInterpolation();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            if (disposing)
            {
                if (this.currentTileLayer != null)
                {
                    this.currentTileLayer.PropertyChanged -= this.CurrentTileLayer_PropertyChanged;
                }
                if (this.CurrentTileLayerLimits != null)
                {
                    this.CurrentTileLayerLimits.TileHfwLimitsChanged -= this.EventHandlerDebounce;
                }
                if (this.microscopeManager != null)
                {
                    this.microscopeManager.IsConnectedChanged -= this.EventHandlerDebounce;
                }
                this.systemLockService.IsLockedChanged -= this.EventHandlerDebounce;
                this.jobDirector.StateChanged -= this.EventHandlerDebounce;
            }
        }

        #endregion
    }
}
