/*
 * Moves settings between the XT microscope's per-beam objects and the plug-in. Almost every
 * per-beam getter and setter looks up the beam through Beam(beamType) and reads or writes one of
 * its properties. The only state the manager holds is a map of per-beam stage rotation offsets.
 * The constructor subscribes to the microscope and to each beam, and passes their change
 * notifications on as typed events that carry the beam type. ApplyTileSetDefinition and
 * ApplyMicroscopeSettings work in opposite directions. The first writes a layer's cached
 * XtAcquisitionParameters to a beam. The second copies the current beam back into those parameters
 * and into the layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Base.Types.Conversions;
using Rendario.Applications.Perseus.Common.Manager;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Imaging;
using Rendario.Types;
using Angle = Rendario.Applications.Perseus.Base.Types.Angle;
using Length = Rendario.Types.Length;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// Drives the XT microscope. Changes made on the microscope come back as the events of the
    /// beam they concern.
    /// </summary>
    public class XtMicroscopeManager : IXtMicroscopeManager
    {
        /// <summary>
        /// Holds the beams; all per-beam calls are routed through GetBeam on this object.
        /// </summary>
        private readonly XtMicroscope microscope;
        private readonly XtAppSettings appSettings;
        /// <summary>
        /// Lookup from a tile layer to its acquisition parameters; the two tile-set methods read
        /// and write through it.
        /// </summary>
        private readonly ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache;
        /// <summary>
        /// Kept in memory only. Beams that were never set read as Angle.Empty in
        /// GetStageRotationCalibrationOffset.
        /// </summary>
        private readonly Dictionary<BeamType, Angle> stageRotationCalibrationOffsets = new Dictionary<BeamType, Angle>();

        public XtMicroscopeManager(XtMicroscope microscope, XtAppSettings appSettings, ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache)
        {
            this.microscope = microscope;
            this.appSettings = appSettings;
            this.tileLayerDataCache = tileLayerDataCache;

            // These lambdas raise again with this manager as the sender, so subscribers never see
            // the microscope itself.
            microscope.IsConnectedChanged += (sender, e) => Raise(this.IsConnectedChanged, this);
            microscope.CurrentBeamChanged += (sender, e) => Raise(this.CurrentBeamTypeChanged, this);
            microscope.CanRotateStageChanged += this.Microscope_CanRotateStageChanged;
            // Subscribes only to the beams listed in Beams at construction time; no beam gets a
            // second subscription.
            foreach (BeamType beamType in microscope.Beams)
            {
                microscope.GetBeam(beamType).PropertyChanged += this.Beam_PropertyChanged;
            }
        }

        #region Events

        public event EventHandler IsConnectedChanged;

        public event EventHandler CurrentBeamTypeChanged;

        public event EventHandler AvailableAxesChanged;

        public event EventHandler<EventArgs<bool>> CanRotateStageChanged;

        public event EventHandler<BeamPropertyChangedEventArgs<ScanResolution>> ScanResolutionChanged;

        public event EventHandler<BeamPropertyChangedEventArgs<Dwell>> DwellTimeChanged;

        public event EventHandler<BeamPropertyChangedEventArgs<int>> NumberOfFramesChanged;

        public event EventHandler<BeamPropertyChangedEventArgs<int>> LineIntegrationChanged;

        public event EventHandler<BeamPropertyChangedEventArgs<int>> ScanInterlacingChanged;

        public event EventHandler<LimitsChangeEventArgs<Length>> HfwLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<Length>> WorkingDistanceLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<Dwell>> DwellTimeLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<int>> LineIntegrationLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<int>> ScanInterlacingLimitsChanged;

        private void Microscope_CanRotateStageChanged(object sender, EventArgs e)
        {
            // CanRotateStage is read when the event fires, so the argument is the microscope's
            // value after the change.
            EventHandler<EventArgs<bool>> handler = this.CanRotateStageChanged;
            if (handler != null)
            {
                handler(this, new EventArgs<bool>(this.microscope.CanRotateStage));
            }
            // AvailableAxesChanged is raised after CanRotateStageChanged, so its handlers run once
            // the rotation listeners have seen the new value.
            Raise(this.AvailableAxesChanged, this);
        }

        /// <summary>
        /// Passes a beam's change on as the event of that setting, for that beam.
        /// </summary>
        private void Beam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast holds because Beam_PropertyChanged is attached only to XtBeam objects in
            // the constructor.
            var beam = (XtBeam)sender;
            // Any property name not in this list raises nothing. For example, a change to Hfw or
            // WorkingDistance on a beam is not passed on.
            switch (e.PropertyName)
            {
                case "ScanResolution":
                    // Each event carries the value read from the beam when the event fires, not a
                    // value taken from the incoming arguments.
                    Raise(this.ScanResolutionChanged, this, new BeamPropertyChangedEventArgs<ScanResolution>(beam.BeamType, beam.ScanResolution));
                    break;
                case "DwellTime":
                    Raise(this.DwellTimeChanged, this, new BeamPropertyChangedEventArgs<Dwell>(beam.BeamType, beam.DwellTime));
                    break;
                case "NumberOfFrames":
                    Raise(this.NumberOfFramesChanged, this, new BeamPropertyChangedEventArgs<int>(beam.BeamType, beam.NumberOfFrames));
                    break;
                case "LineIntegration":
                    Raise(this.LineIntegrationChanged, this, new BeamPropertyChangedEventArgs<int>(beam.BeamType, beam.LineIntegration));
                    break;
                case "ScanInterlacing":
                    Raise(this.ScanInterlacingChanged, this, new BeamPropertyChangedEventArgs<int>(beam.BeamType, beam.ScanInterlacing));
                    break;
                case "HfwLimits":
                    Raise(this.HfwLimitsChanged, this, new LimitsChangeEventArgs<Length>(beam.BeamType, beam.HfwLimits));
                    break;
                case "WorkingDistanceLimits":
                    Raise(this.WorkingDistanceLimitsChanged, this, new LimitsChangeEventArgs<Length>(beam.BeamType, beam.WorkingDistanceLimits));
                    break;
                case "DwellTimeLimits":
                    Raise(this.DwellTimeLimitsChanged, this, new LimitsChangeEventArgs<Dwell>(beam.BeamType, beam.DwellTimeLimits));
                    break;
                case "LineIntegrationLimits":
                    Raise(this.LineIntegrationLimitsChanged, this, new LimitsChangeEventArgs<int>(beam.BeamType, beam.LineIntegrationLimits));
                    break;
                case "ScanInterlacingLimits":
                    Raise(this.ScanInterlacingLimitsChanged, this, new LimitsChangeEventArgs<int>(beam.BeamType, beam.ScanInterlacingLimits));
                    break;
            }
        }

        /// <summary>
        /// The handler is passed by value, so the null check and the call both use the same
        /// snapshot of the subscribers.
        /// </summary>
        private static void Raise(EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        private static void Raise<T>(EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        #endregion

        #region Microscope state

        public bool IsConnected
        {
            get { return this.microscope.IsConnected; }
        }

        public ReadOnlyCollection<BeamType> AvailableBeams
        {
            get { return this.microscope.Beams; }
        }

        public BeamType CurrentBeamType
        {
            get { return this.microscope.CurrentBeam; }
            set { this.microscope.CurrentBeam = value; }
        }

        public Position CurrentStagePosition
        {
            // Converts the microscope's stage position to the Base.Types position that the
            // interface returns.
            get { return this.microscope.StagePosition.ToBase(); }
        }

        public Rendario.Applications.Perseus.Base.Types.Length Hfw
        {
            // Read on each access from whichever beam is current, so the value follows
            // CurrentBeamType.
            get { return this.Beam(this.CurrentBeamType).Hfw.ToBase(); }
        }

        public bool NavCamAvailable
        {
            get { return this.microscope.HasNavCam; }
        }

        /// <summary>
        /// The XT microscope sets the field width of a preview itself.
        /// </summary>
        public bool PreviewHereWithHfwSupported
        {
            get { return true; }
        }

        /// <summary>
        /// The NavCam on the chamber door sees the holder only with the chamber vented; the one in
        /// the standard position only with it pumped.
        /// </summary>
        public bool ProperStateForNavCam()
        {
            // With no NavCam or no connection this returns false before the settings are looked
            // at.
            if (!this.microscope.HasNavCam || !this.microscope.IsConnected)
            {
                return false;
            }
            // A null setting counts as false, meaning the standard position. For example, with
            // null and the chamber pumped (not vented), false == false gives true. With true and
            // the chamber pumped, it gives false.
            bool external = this.appSettings.NavCamIsExternal == true;
            return external == this.microscope.ChamberVented;
        }

        #endregion

        #region Per-beam settings

        private XtBeam Beam(BeamType beamType)
        {
            return this.microscope.GetBeam(beamType);
        }

        public IList<ScanResolution> GetAvailableResolutions(BeamType beamType)
        {
            return this.Beam(beamType).AcquisitionResolutions;
        }

        public IList<ScanResolution> GetAvailableLiveResolutions(BeamType beamType)
        {
            return this.Beam(beamType).LiveResolutions;
        }

        /// <summary>
        /// Every resolution any beam can acquire; those this beam cannot are disabled.
        /// </summary>
        public IList<ScanResolutionOption> GetAvailableResolutionOptions(BeamType beamType)
        {
            // The options follow first appearance: beams in microscope order, and resolutions in
            // each beam's order. For example, with electron [A, B] and ion [B, C], asking for ion
            // gives A disabled, then B and C enabled.
            var options = new List<ScanResolutionOption>();
            var seen = new List<ScanResolution>();
            foreach (BeamType type in this.microscope.Beams)
            {
                foreach (ScanResolution resolution in this.Beam(type).AcquisitionResolutions)
                {
                    // The seen list drops duplicates that another beam has already offered, so
                    // each resolution appears once.
                    if (!seen.Contains(resolution))
                    {
                        seen.Add(resolution);
                        options.Add(new ScanResolutionOption(resolution, this.Beam(beamType).AcquisitionResolutions.Contains(resolution)));
                    }
                }
            }
            return options;
        }

        public ScanResolution GetScanResolution(BeamType beamType)
        {
            return this.Beam(beamType).ScanResolution;
        }

        public void SetScanResolution(BeamType beamType, ScanResolution value)
        {
            this.Beam(beamType).ScanResolution = value;
        }

        public Dwell GetDwellTime(BeamType beamType)
        {
            return this.Beam(beamType).DwellTime;
        }

        public void SetDwellTime(BeamType beamType, Dwell value)
        {
            this.Beam(beamType).DwellTime = value;
        }

        public ReadOnlyCollection<Dwell> GetDwellTimeList(BeamType beamType)
        {
            return this.Beam(beamType).DwellTimes;
        }

        public Limits<Dwell> GetDwellTimeLimits(BeamType beamType)
        {
            return this.Beam(beamType).DwellTimeLimits;
        }

        public uint GetNumberOfFrames(BeamType beamType)
        {
            // The cast is unchecked unless checked arithmetic is on, so a negative count would
            // come back as a very large uint.
            return (uint)this.Beam(beamType).NumberOfFrames;
        }

        public void SetNumberOfFrames(BeamType beamType, uint value)
        {
            // In an unchecked context, a value above int.MaxValue becomes a negative frame count
            // on the beam.
            this.Beam(beamType).NumberOfFrames = (int)value;
        }

        public IList<uint> GetNumberOfFramesList(BeamType beamType)
        {
            return this.Beam(beamType).FrameCounts;
        }

        public bool GetLineIntegrationSupported(BeamType beamType)
        {
            return this.Beam(beamType).LineIntegrationSupported;
        }

        public int GetLineIntegration(BeamType beamType)
        {
            return this.Beam(beamType).LineIntegration;
        }

        public void SetLineIntegration(BeamType beamType, int value)
        {
            this.Beam(beamType).LineIntegration = value;
        }

        public Limits<int> GetLineIntegrationLimits(BeamType beamType)
        {
            return this.Beam(beamType).LineIntegrationLimits;
        }

        public bool GetScanInterlacingSupported(BeamType beamType)
        {
            return this.Beam(beamType).ScanInterlacingSupported;
        }

        public int GetScanInterlacing(BeamType beamType)
        {
            return this.Beam(beamType).ScanInterlacing;
        }

        public void SetScanInterlacing(BeamType beamType, int value)
        {
            this.Beam(beamType).ScanInterlacing = value;
        }

        public Limits<int> GetScanInterlacingLimits(BeamType beamType)
        {
            return this.Beam(beamType).ScanInterlacingLimits;
        }

        public Limits<Length> GetHfwLimits(BeamType beamType)
        {
            return this.Beam(beamType).HfwLimits;
        }

        public Length GetWorkingDistance(BeamType beamType)
        {
            return this.Beam(beamType).WorkingDistance;
        }

        public Limits<Length> GetWorkingDistanceLimits(BeamType beamType)
        {
            return this.Beam(beamType).WorkingDistanceLimits;
        }

        public Ampere GetBeamCurrent(BeamType beamType)
        {
            return this.Beam(beamType).BeamCurrent;
        }

        public Volt GetBeamHighVoltage(BeamType beamType)
        {
            return this.Beam(beamType).HighVoltage;
        }

        /// <summary>
        /// Only the electron column has lens modes.
        /// </summary>
        public ElectronBeamLensMode? GetLensMode(BeamType beamType)
        {
            // For any other beam this returns null without reading the beam at all.
            return beamType == BeamType.Electron ? this.Beam(beamType).LensMode : (ElectronBeamLensMode?)null;
        }

        public Point? GetBeamStigmation(BeamType beamType)
        {
            return this.Beam(beamType).Stigmation;
        }

        public BeamTiltCorrection GetBeamTiltCorrection(BeamType beamType)
        {
            return this.Beam(beamType).TiltCorrection;
        }

        public Detector GetDetectorSettings(BeamType beamType, int quadIndex)
        {
            string name = this.Beam(beamType).GetDetector(quadIndex);
            // A quad with no detector name gives null. Otherwise the Detector keeps both the name
            // and the quad index it was read from.
            return name != null ? new Detector(name, quadIndex) : null;
        }

        #endregion

        #region Stage rotation calibration

        public Angle GetStageRotationCalibrationOffset(BeamType beamType)
        {
            Angle offset;
            return this.stageRotationCalibrationOffsets.TryGetValue(beamType, out offset) ? offset : Angle.Empty;
        }

        public void SetStageRotationCalibrationOffset(BeamType beamType, Angle offset)
        {
            // Overwrites any earlier offset. Any beam type is accepted, whether or not the
            // microscope has it.
            this.stageRotationCalibrationOffsets[beamType] = offset;
        }

        /// <summary>
        /// A calibration can be recorded for a beam of this microscope while the stage can rotate.
        /// </summary>
        public bool GetStageRotationCalibrationAvailable(BeamType beamType)
        {
            // Both conditions must hold. A beam of this microscope still reports false while the
            // stage cannot rotate.
            return this.microscope.CanRotateStage && this.microscope.Beams.Contains(beamType);
        }

        #endregion

        #region Images

        /// <summary>
        /// The image quad 1 to 4 shows in the microscope's user interface, or null when the quad
        /// shows none.
        /// </summary>
        public AdornedImage CopyImageFromXTUI(object sender, int quad, bool thumbnail)
        {
            // The quad numbering here runs 1 to 4, while GetDetectorSettings and QuadDefinition
            // use 0 to 3.
            return this.microscope.GrabQuadImage(quad, thumbnail);
        }

        #endregion

        #region Tile sets

        /// <summary>
        /// Sets the layer's beam current and writes its stored values, and its tile size and
        /// field width, to that beam; values not stored are left as the microscope has them.
        /// </summary>
        public void ApplyTileSetDefinition(object sender, ITileLayer layer)
        {
            // Only reads the cache, so a layer whose parameters were never created or stored
            // throws here.
            XtAcquisitionParameters parameters = this.tileLayerDataCache.GetParameters(layer);
            if (parameters == null)
            {
                throw new InvalidOperationException("The layer has no XT acquisition parameters.");
            }
            // A null BeamType in the parameters means the beam that is current now.
            BeamType beamType = parameters.BeamType != null ? parameters.BeamType.Value : this.CurrentBeamType;
            XtBeam beam = this.Beam(beamType);
            // Makes the chosen beam current before any value is written, so the settings go to the
            // beam the microscope will scan with.
            this.CurrentBeamType = beamType;
            // The resolution always comes from the layer's tile pixel size;
            // parameters.ScanResolution is not read here.
            beam.ScanResolution = new ScanResolution(layer.TilePixelWidth, layer.TilePixelHeight);
            // An Empty layer field width leaves the beam's current field width as it is.
            if (layer.TileHfw != Rendario.Applications.Perseus.Base.Types.Length.Empty)
            {
                beam.Hfw = layer.TileHfw.ToRendarioType();
            }
            if (parameters.DwellTime != null)
            {
                beam.DwellTime = parameters.DwellTime;
            }
            if (parameters.NumberOfFrames != null)
            {
                beam.NumberOfFrames = parameters.NumberOfFrames.Value;
            }
            // Applied only when the beam supports it, so a stored value is silently skipped on a
            // beam without line integration.
            if (parameters.LineIntegration != null && beam.LineIntegrationSupported)
            {
                beam.LineIntegration = (int)parameters.LineIntegration.Value;
            }
            if (parameters.ScanInterlacing != null && beam.ScanInterlacingSupported)
            {
                beam.ScanInterlacing = (int)parameters.ScanInterlacing.Value;
            }
            // Any option other than Interpolated, including null, writes the fixed distance
            // whenever one is stored.
            if (parameters.FixedWorkingDistance != null && parameters.WorkingDistanceOption != WorkingDistanceOption.Interpolated)
            {
                beam.WorkingDistance = parameters.FixedWorkingDistance;
            }
            if (parameters.BeamCurrent != null)
            {
                beam.BeamCurrent = parameters.BeamCurrent;
            }
            if (parameters.BeamHighVoltage != null)
            {
                beam.HighVoltage = parameters.BeamHighVoltage;
            }
            // A stored lens mode is used only while the settings allow tile sets to change it.
            if (parameters.LensMode != null && this.appSettings.CanChangeLensMode)
            {
                beam.LensMode = parameters.LensMode.Value;
            }
            if (parameters.BeamStigmation != null)
            {
                beam.Stigmation = parameters.BeamStigmation.Value;
            }
            if (parameters.BeamTiltCorrection != null)
            {
                beam.TiltCorrection = parameters.BeamTiltCorrection;
            }
            // The Enabled flag is not consulted. A disabled quad that has a detector still sets
            // it, and a quad with a null detector keeps the beam's current one.
            foreach (QuadDefinition quad in parameters.Quads)
            {
                if (quad.Detector != null)
                {
                    beam.SetDetector(quad.QuadIndex, quad.Detector.Name);
                }
            }
        }

        /// <summary>
        /// Stores the current beam and its settings in the layer's parameters, and its scan
        /// resolution and field width in the layer's tiles.
        /// </summary>
        public void ApplyMicroscopeSettings(ITileLayer layer)
        {
            // Creates the parameters when the layer has none, so parameters is never null here.
            XtAcquisitionParameters parameters = this.tileLayerDataCache.GetOrCreateParameters(layer);
            BeamType beamType = this.CurrentBeamType;
            XtBeam beam = this.Beam(beamType);
            // Each assignment goes through XtAcquisitionParameters' setters and raises
            // PropertyChanged for every value that differs.
            parameters.AcquisitionType = AcquisitionType.Microscope;
            parameters.BeamType = beamType;
            parameters.ScanResolution = beam.ScanResolution;
            parameters.DwellTime = beam.DwellTime;
            parameters.NumberOfFrames = beam.NumberOfFrames;
            // An unsupported feature is stored as null, which ApplyTileSetDefinition later skips.
            parameters.LineIntegration = beam.LineIntegrationSupported ? (uint?)beam.LineIntegration : null;
            parameters.ScanInterlacing = beam.ScanInterlacingSupported ? (uint?)beam.ScanInterlacing : null;
            parameters.BeamCurrent = beam.BeamCurrent;
            parameters.BeamHighVoltage = beam.HighVoltage;
            // Goes through GetLensMode so that a non-electron beam stores null rather than reading
            // the beam.
            parameters.LensMode = this.GetLensMode(beamType);
            parameters.BeamStigmation = beam.Stigmation;
            // Working distance, field width and quad detectors are not written to the parameters,
            // so they keep whatever values they had before.
            parameters.BeamTiltCorrection = beam.TiltCorrection;
            // These three layer values are what ApplyTileSetDefinition later reads to set the
            // beam's resolution and field width.
            layer.TilePixelWidth = beam.ScanResolution.Width;
            layer.TilePixelHeight = beam.ScanResolution.Height;
            layer.TileHfw = beam.Hfw.ToBase();
        }

        #endregion
    }
}
