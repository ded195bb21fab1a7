/*
 * Decides for the host whether a tile layer belongs to this plug-in, whether it may be queued or
 * acquired, and how long acquiring its remaining tiles should take. All of these decisions read
 * the layer's XT acquisition parameters from the layer data cache. A layer counts as served
 * exactly when that cache returns parameters for it. XtTileLayerLimits exposes the microscope's
 * limits for the beam a layer uses, and forwards microscope limit-change events only when they
 * concern that beam. XtUtils rebuilds a layer's channel names from its parameters. Settings such
 * as the stage settle delay are read from the app settings object on every use, so changes to it
 * apply on the next call.
 */
using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types.Conversions;
using Rendario.Applications.Perseus.Common.Manager;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// Serves the tile layers that have XT parameters: says whether they can be queued or
    /// acquired and how long that takes.
    /// </summary>
    public class XtTileLayerManager : ITileLayerManager
    {
        private readonly IXtMicroscopeManager microscopeManager;
        private readonly XtAppSettings appSettings;
        /// <summary>
        /// The cache is the only source of a layer's XT parameters in this class. A null result
        /// from it means the layer is not one this plug-in handles.
        /// </summary>
        private readonly ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache;

        public XtTileLayerManager(IXtMicroscopeManager microscopeManager, XtAppSettings appSettings, ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache)
        {
            this.microscopeManager = microscopeManager;
            this.appSettings = appSettings;
            this.tileLayerDataCache = tileLayerDataCache;
        }

        public TimeSpan CriticalTileAcquisitionTime
        {
            // Read from the settings on each access, so nothing is cached here.
            get { return this.appSettings.CriticalTileAcquisitionTime; }
        }

        public bool DisplayCriticalAcquisitionTimeWarning
        {
            get { return this.appSettings.DisplayCriticalAcquisitionTimeWarning; }
            // Writes through to the settings object, so the choice is kept with the other app
            // settings rather than in this manager.
            set { this.appSettings.DisplayCriticalAcquisitionTimeWarning = value; }
        }

        public bool CanServe(ITileLayer layer)
        {
            // Gives true exactly when the cache returns parameters for the layer, regardless of
            // their content.
            return this.tileLayerDataCache.GetParameters(layer) != null;
        }

        /// <summary>
        /// A layer can be queued when it has XT parameters, tiles left to acquire, a field width
        /// and, for the microscope, a beam this microscope has; for a detector interface, a
        /// completed setup.
        /// </summary>
        public bool CanBeQueued(ITileLayer layer, out string reason)
        {
            // The checks run in a fixed order and only the first failing one sets the reason. For
            // example, a layer with every tile acquired and no field width reports "All tiles are
            // acquired."
            XtAcquisitionParameters parameters = this.tileLayerDataCache.GetParameters(layer);
            reason = null;
            if (parameters == null)
            {
                reason = "The layer has no XT acquisition parameters.";
            }
            else if (layer.AllTilesAreAcquired)
            {
                reason = "All tiles are acquired.";
            }
            else if (layer.TileHfw == Rendario.Applications.Perseus.Base.Types.Length.Empty)
            {
                reason = "The tile field width is not set.";
            }
            else if (parameters.AcquisitionType == AcquisitionType.GDI && !parameters.GdiParameters.SetupCompletedSuccessfully)
            {
                reason = "GDI Setup must be performed.";
            }
            else if (parameters.AcquisitionType == AcquisitionType.Microscope && parameters.BeamType != null && !this.microscopeManager.AvailableBeams.Contains(parameters.BeamType.Value))
            {
                reason = "Beam type is not valid";
            }
            // True exactly when none of the checks set a reason.
            return reason == null;
        }

        /// <summary>
        /// A layer that can be queued can be acquired while the microscope is connected.
        /// </summary>
        public bool CanBeAcquired(ITileLayer layer, out string reason)
        {
            // On failure, the reason from CanBeQueued is passed out unchanged.
            if (!this.CanBeQueued(layer, out reason))
            {
                return false;
            }
            // Connection is checked last, so a layer that cannot be queued reports that reason
            // even while the microscope is disconnected.
            if (!this.microscopeManager.IsConnected)
            {
                reason = "The microscope is not connected.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each tile not yet acquired takes its pixels times dwell, frames and line integration
        /// (the quads scan together), plus the stage settle delay. Unset dwell and frames are
        /// taken from the microscope.
        /// </summary>
        public TimeSpan EstimateAcquisitionTime(ITileLayer layer)
        {
            XtAcquisitionParameters parameters = this.tileLayerDataCache.GetParameters(layer);
            if (parameters == null)
            {
                // A layer without XT parameters gets a zero estimate rather than an error.
                return TimeSpan.Zero;
            }
            // Uses the same beam fallback as the limits class: the stored beam, else the
            // microscope's current beam.
            BeamType beamType = parameters.BeamType != null ? parameters.BeamType.Value : this.microscopeManager.CurrentBeamType;
            Dwell dwell = parameters.DwellTime ?? this.microscopeManager.GetDwellTime(beamType);
            double frames = parameters.NumberOfFrames != null ? parameters.NumberOfFrames.Value : (double)this.microscopeManager.GetNumberOfFrames(beamType);
            // An unset line integration counts as 1, which leaves the product unchanged.
            double lineIntegration = parameters.LineIntegration != null ? parameters.LineIntegration.Value : 1;

            // Only tiles not yet acquired are counted, so a fully acquired layer estimates to
            // zero, settle delays included.
            long tiles = 0;
            foreach (ITile tile in layer.Tiles)
            {
                if (!tile.Acquired)
                {
                    tiles++;
                }
            }
            // Converting before multiplying makes this a double product, so large tile sizes
            // cannot wrap as an integer product could.
            double pixels = (double)layer.TilePixelWidth * layer.TilePixelHeight;
            // The settle delay is added as seconds, once per tile. Example: 1024×1024 pixels at 1
            // µs dwell, 2 frames and line integration 1 gives about 2.097 s. With a 0.5 s delay
            // that is 2.597 s per tile, and 10 remaining tiles give about 25.97 s.
            double secondsPerTile = pixels * dwell.GetValue(TimeUnit.Seconds) * frames * lineIntegration + this.appSettings.StageSettleDelay;
            return TimeSpan.FromSeconds(tiles * secondsPerTile);
        }
    }

    /// <summary>
    /// The limits of one tile layer: those of the microscope for the layer's beam (or the current
    /// beam when the layer has none). Limit changes for that beam are raised again.
    /// </summary>
    public class XtTileLayerLimits : ITileLayerLimits
    {
        /// <summary>
        /// The layer whose beam decides which microscope limits every property below returns.
        /// </summary>
        private readonly ITileLayer layer;
        private readonly IXtMicroscopeManager microscopeManager;
        private readonly ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache;

        public XtTileLayerLimits(ITileLayer layer, IXtMicroscopeManager microscopeManager, ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache)
        {
            this.layer = layer;
            this.microscopeManager = microscopeManager;
            this.tileLayerDataCache = tileLayerDataCache;

            // Each microscope event is forwarded with the beam it names. RaiseFor drops changes
            // that concern any beam other than this layer's.
            microscopeManager.HfwLimitsChanged += (sender, e) => this.RaiseFor(e.BeamType, this.TileHfwLimitsChanged);
            microscopeManager.DwellTimeLimitsChanged += (sender, e) => this.RaiseFor(e.BeamType, this.DwellTimeLimitsChanged);
            microscopeManager.WorkingDistanceLimitsChanged += (sender, e) => this.RaiseFor(e.BeamType, this.WorkingDistanceLimitsChanged);
            microscopeManager.LineIntegrationLimitsChanged += (sender, e) => this.RaiseFor(e.BeamType, this.LineIntegrationLimitsChanged);
            microscopeManager.ScanInterlacingLimitsChanged += (sender, e) => this.RaiseFor(e.BeamType, this.ScanInterlacingLimitsChanged);
        }

        public event EventHandler TileHfwLimitsChanged;

        public event EventHandler DwellTimeLimitsChanged;

        public event EventHandler WorkingDistanceLimitsChanged;

        public event EventHandler LineIntegrationLimitsChanged;

        public event EventHandler ScanInterlacingLimitsChanged;

        /// <summary>
        /// Looked up on every read, so changing the layer's stored beam changes both the limits
        /// returned and the events passed on, with no new instance needed.
        /// </summary>
        private BeamType BeamType
        {
            get
            {
                XtAcquisitionParameters parameters = this.tileLayerDataCache.GetParameters(this.layer);
                return parameters != null && parameters.BeamType != null ? parameters.BeamType.Value : this.microscopeManager.CurrentBeamType;
            }
        }

        public Rendario.Applications.Perseus.Base.Types.Length TileHfwMin
        {
            get { return this.microscopeManager.GetHfwLimits(this.BeamType).Min.ToBase(); }
        }

        public Rendario.Applications.Perseus.Base.Types.Length TileHfwMax
        {
            get { return this.microscopeManager.GetHfwLimits(this.BeamType).Max.ToBase(); }
        }

        public double DwellTimeMinSeconds
        {
            get { return this.microscopeManager.GetDwellTimeLimits(this.BeamType).Min.GetValue(TimeUnit.Seconds); }
        }

        public double DwellTimeMaxSeconds
        {
            get { return this.microscopeManager.GetDwellTimeLimits(this.BeamType).Max.GetValue(TimeUnit.Seconds); }
        }

        public uint NumberOfFramesMin
        {
            // Min and max frames are the first and last entries of the microscope's list. This
            // assumes the list is non-empty and in ascending order.
            get { return this.FramesList[0]; }
        }

        public uint NumberOfFramesMax
        {
            get { return this.FramesList[this.FramesList.Count - 1]; }
        }

        private IList<uint> FramesList
        {
            // Fetched anew on each read, so NumberOfFramesMin and NumberOfFramesMax each query the
            // microscope separately.
            get { return this.microscopeManager.GetNumberOfFramesList(this.BeamType); }
        }

        public bool LineIntegrationSupported
        {
            get { return this.microscopeManager.GetLineIntegrationSupported(this.BeamType); }
        }

        public int LineIntegrationMin
        {
            get { return this.microscopeManager.GetLineIntegrationLimits(this.BeamType).Min; }
        }

        public int LineIntegrationMax
        {
            get { return this.microscopeManager.GetLineIntegrationLimits(this.BeamType).Max; }
        }

        public bool ScanInterlacingSupported
        {
            get { return this.microscopeManager.GetScanInterlacingSupported(this.BeamType); }
        }

        public int ScanInterlacingMin
        {
            get { return this.microscopeManager.GetScanInterlacingLimits(this.BeamType).Min; }
        }

        public int ScanInterlacingMax
        {
            get { return this.microscopeManager.GetScanInterlacingLimits(this.BeamType).Max; }
        }

        public Rendario.Applications.Perseus.Base.Types.Length WorkingDistanceMin
        {
            get { return this.microscopeManager.GetWorkingDistanceLimits(this.BeamType).Min.ToBase(); }
        }

        public Rendario.Applications.Perseus.Base.Types.Length WorkingDistanceMax
        {
            get { return this.microscopeManager.GetWorkingDistanceLimits(this.BeamType).Max.ToBase(); }
        }

        private void RaiseFor(BeamType beamType, EventHandler handler)
        {
            // The beam is resolved when the event arrives, not when this object was built. The
            // null check skips the call when nothing is subscribed to that event.
            if (beamType == this.BeamType && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public static class XtUtils
    {
        /// <summary>
        /// The layer's channels follow the enabled quads (named after their detector when one is
        /// stored); a GDI acquisition has one channel, named after the interface.
        /// </summary>
        public static void RefreshChannels(ITileLayer layer, XtAcquisitionParameters parameters, IXtMicroscopeManager microscopeManager)
        {
            // A null layer or null parameters leave the layer's existing channels untouched.
            if (layer == null || parameters == null)
            {
                return;
            }
            // Names are collected first and the channel list is only replaced afterwards.
            var names = new List<string>();
            if (parameters.AcquisitionType == AcquisitionType.GDI)
            {
                // An interface with no name gets the channel name "GDI".
                names.Add(parameters.GdiParameters.Name ?? "GDI");
            }
            else
            {
                foreach (QuadDefinition quad in parameters.Quads)
                {
                    if (quad.Enabled)
                    {
                        // Disabled quads get no channel. A quad without a detector is named by its
                        // one-based index, so QuadIndex 0 becomes "Quad 1". With no enabled quads,
                        // the layer ends up with no channels.
                        names.Add(quad.Detector != null ? quad.Detector.DisplayName() : string.Format("Quad {0}", quad.QuadIndex + 1));
                    }
                }
            }
            // Clearing and refilling makes the channel order match the quad order.
            layer.Channels.Clear();
            foreach (string name in names)
            {
                layer.Channels.Add(name);
            }
        }
    }
}
