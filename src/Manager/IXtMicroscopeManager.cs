using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Types;
using Angle = Rendario.Applications.Perseus.Base.Types.Angle;
using Length = Rendario.Types.Length;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// The XT microscope as the plug-in sees it: per-beam settings, their option lists and
    /// limits, and the events that tell when they change on the microscope.
    /// </summary>
    public interface IXtMicroscopeManager : IMicroscopeManager
    {
        ReadOnlyCollection<BeamType> AvailableBeams { get; }

        BeamType CurrentBeamType { get; set; }

        Position CurrentStagePosition { get; }

        /// <summary>
        /// The current beam's field width.
        /// </summary>
        Rendario.Applications.Perseus.Base.Types.Length Hfw { get; }

        bool NavCamAvailable { get; }

        bool PreviewHereWithHfwSupported { get; }

        IList<ScanResolution> GetAvailableResolutions(BeamType beamType);

        IList<ScanResolution> GetAvailableLiveResolutions(BeamType beamType);

        IList<ScanResolutionOption> GetAvailableResolutionOptions(BeamType beamType);

        ScanResolution GetScanResolution(BeamType beamType);

        void SetScanResolution(BeamType beamType, ScanResolution value);

        Dwell GetDwellTime(BeamType beamType);

        void SetDwellTime(BeamType beamType, Dwell value);

        ReadOnlyCollection<Dwell> GetDwellTimeList(BeamType beamType);

        Limits<Dwell> GetDwellTimeLimits(BeamType beamType);

        uint GetNumberOfFrames(BeamType beamType);

        void SetNumberOfFrames(BeamType beamType, uint value);

        IList<uint> GetNumberOfFramesList(BeamType beamType);

        bool GetLineIntegrationSupported(BeamType beamType);

        int GetLineIntegration(BeamType beamType);

        void SetLineIntegration(BeamType beamType, int value);

        Limits<int> GetLineIntegrationLimits(BeamType beamType);

        bool GetScanInterlacingSupported(BeamType beamType);

        int GetScanInterlacing(BeamType beamType);

        void SetScanInterlacing(BeamType beamType, int value);

        Limits<int> GetScanInterlacingLimits(BeamType beamType);

        Limits<Length> GetHfwLimits(BeamType beamType);

        Length GetWorkingDistance(BeamType beamType);

        Limits<Length> GetWorkingDistanceLimits(BeamType beamType);

        Ampere GetBeamCurrent(BeamType beamType);

        Volt GetBeamHighVoltage(BeamType beamType);

        ElectronBeamLensMode? GetLensMode(BeamType beamType);

        Point? GetBeamStigmation(BeamType beamType);

        BeamTiltCorrection GetBeamTiltCorrection(BeamType beamType);

        /// <summary>
        /// The detector quad 0 to 3 of the beam shows, or null when it shows none.
        /// </summary>
        Detector GetDetectorSettings(BeamType beamType, int quadIndex);

        /// <summary>
        /// The stage rotation recorded for the beam, Empty until set.
        /// </summary>
        Angle GetStageRotationCalibrationOffset(BeamType beamType);

        void SetStageRotationCalibrationOffset(BeamType beamType, Angle offset);

        bool GetStageRotationCalibrationAvailable(BeamType beamType);

        /// <summary>
        /// Whether the chamber is as the NavCam's mounting needs it.
        /// </summary>
        bool ProperStateForNavCam();

        /// <summary>
        /// Writes the layer's stored parameters to the microscope.
        /// </summary>
        void ApplyTileSetDefinition(object sender, ITileLayer layer);

        /// <summary>
        /// Stores the microscope's settings in the layer's parameters and grid.
        /// </summary>
        void ApplyMicroscopeSettings(ITileLayer layer);

        event EventHandler CurrentBeamTypeChanged;

        event EventHandler AvailableAxesChanged;

        event EventHandler<EventArgs<bool>> CanRotateStageChanged;

        event EventHandler<BeamPropertyChangedEventArgs<ScanResolution>> ScanResolutionChanged;

        event EventHandler<BeamPropertyChangedEventArgs<Dwell>> DwellTimeChanged;

        event EventHandler<BeamPropertyChangedEventArgs<int>> NumberOfFramesChanged;

        event EventHandler<BeamPropertyChangedEventArgs<int>> LineIntegrationChanged;

        event EventHandler<BeamPropertyChangedEventArgs<int>> ScanInterlacingChanged;

        event EventHandler<LimitsChangeEventArgs<Length>> HfwLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<Length>> WorkingDistanceLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<Dwell>> DwellTimeLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<int>> LineIntegrationLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<int>> ScanInterlacingLimitsChanged;
    }
}
