/*
 * Holds the values one tile set or preview is acquired with, along with the small types those
 * values are built from. QuadDefinition and XtAcquisitionParameters both compare a new value with
 * the old one before storing it, so notifications fire only on a real change. Each quad reports
 * through a callback, which the parameters object turns into a single "Quads" notification.
 * CopyFrom copies value by value through the setters, so the target object raises one notification
 * per differing value and keeps its own four quad objects. Clear is CopyFrom from a freshly
 * constructed object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using RENDARIO.Applications.GenericInterface.Version2;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// Microscope is the first value, so a new XtAcquisitionParameters starts with it. It is also
    /// what ApplyMicroscopeSettings stores.
    /// </summary>
    public enum AcquisitionType
    {
        Microscope,
        GDI
    }

    /// <summary>
    /// The order tiles are visited in: snake turns at each row (or column) end, raster restarts.
    /// </summary>
    public enum AcquisitionOrder
    {
        /// <summary>
        /// SNAKE_X is the first value, so it is the order a fresh parameters object starts with.
        /// </summary>
        SNAKE_X,
        SNAKE_Y,
        RASTER_X,
        RASTER_Y
    }

    public enum WorkingDistanceOption
    {
        None,
        Microscope,
        Constant,
        AutoFocus,
        /// <summary>
        /// Interpolated is the only option that stops ApplyTileSetDefinition from writing
        /// FixedWorkingDistance to the beam.
        /// </summary>
        Interpolated
    }

    public enum StigOptions
    {
        None,
        Microscope
    }

    /// <summary>
    /// One of the four quads: whether it is acquired and the detector stored for it.
    /// </summary>
    public class QuadDefinition
    {
        /// <summary>
        /// Called synchronously from both setters without a null check, so it must be non-null.
        /// </summary>
        private readonly Action changed;
        private bool enabled;
        private Detector detector;

        /// <summary>
        /// Calls changed after each real change of Enabled or Detector.
        /// </summary>
        public QuadDefinition(int quadIndex, Action changed)
        {
            this.QuadIndex = quadIndex;
            this.changed = changed;
        }

        public int QuadIndex { get; private set; }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    this.changed();
                }
            }
        }

        public Detector Detector
        {
            get { return this.detector; }
            set
            {
                // object.Equals treats two nulls as equal and otherwise uses the detector's
                // Equals, so assigning an equal detector raises nothing.
                if (!Equals(this.detector, value))
                {
                    this.detector = value;
                    this.changed();
                }
            }
        }
    }

    /// <summary>
    /// The detector interface chosen for an acquisition and the result of its setup.
    /// </summary>
    public class GdiParameters
    {
        public string AssemblyPath { get; set; }

        public string Name { get; set; }

        public Guid ProjectGuid { get; set; }

        public string ProjectName { get; set; }

        public Dictionary<string, object> CustomParameters { get; set; }

        /// <summary>
        /// Null until setup has run.
        /// </summary>
        public ActivityResult? SetupResult { get; set; }

        public bool SetupCompletedSuccessfully
        {
            // A null SetupResult makes the lifted == false, so setup that has not run counts as
            // unsuccessful.
            get { return this.SetupResult == ActivityResult.Success; }
        }

        public GdiParameters Clone()
        {
            // MemberwiseClone already copies the strings, the Guid and SetupResult.
            var copy = (GdiParameters)this.MemberwiseClone();
            // Only the dictionary is replaced. Its values are still shared with the original.
            copy.CustomParameters = this.CustomParameters != null ? new Dictionary<string, object>(this.CustomParameters) : null;
            return copy;
        }
    }

    /// <summary>
    /// Three working-distance sample points and where the stage was for each.
    /// </summary>
    public class WdInterpolationData
    {
        public Length WorkingDistance1 { get; set; }

        public Length WorkingDistance2 { get; set; }

        public Length WorkingDistance3 { get; set; }

        public StagePosition StageLocation1 { get; set; }

        public StagePosition StageLocation2 { get; set; }

        public StagePosition StageLocation3 { get; set; }

        public WdInterpolationData Clone()
        {
            // Copies the six backing fields; nothing they refer to is cloned further.
            return (WdInterpolationData)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// How one tile set (or preview) is acquired. A null value means "not set": the microscope's
    /// own value is used. Each setter raises PropertyChanged with its own name on a real change,
    /// and a quad's Enabled or Detector change raises it as "Quads".
    /// </summary>
    public class XtAcquisitionParameters : INotifyPropertyChanged
    {
        private AcquisitionType acquisitionType;
        private AcquisitionOrder acquisitionOrder;
        private BeamType? beamType;
        private ScanResolution? scanResolution;
        /// <summary>
        /// Dwell, Length, Ampere, Volt and BeamTiltCorrection carry no ?. ApplyTileSetDefinition
        /// tests them against null to mean not set.
        /// </summary>
        private Dwell dwellTime;
        private int? numberOfFrames;
        private uint? lineIntegration;
        private uint? scanInterlacing;
        private Length hfw;
        private WorkingDistanceOption? workingDistanceOption;
        private Length fixedWorkingDistance;
        private WdInterpolationData wdInterpolationData;
        private StigOptions? stigOption;
        private Point? beamStigmation;
        private Ampere beamCurrent;
        private Volt beamHighVoltage;
        private ElectronBeamLensMode? lensMode;
        private BeamTiltCorrection beamTiltCorrection;
        private bool? autoContrastBrightnessEnabled;
        /// <summary>
        /// Starts as an object so that CopyFrom can call Clone on the source even when the source
        /// is freshly constructed, as Clear relies on.
        /// </summary>
        private GdiParameters gdiParameters = new GdiParameters();

        /// <summary>
        /// A fresh object acquires through the microscope with the first quad only.
        /// </summary>
        public XtAcquisitionParameters()
        {
            var quads = new List<QuadDefinition>();
            for (int i = 0; i < 4; i++)
            {
                // Setting Enabled for quad 0 fires the callback during construction, but
                // PropertyChanged has no subscribers yet, so nothing is seen.
                quads.Add(new QuadDefinition(i, () => this.OnPropertyChanged("Quads")) { Enabled = i == 0 });
            }
            // Exactly four quads, indexed 0 to 3. CopyFrom indexes the other object's quads by
            // this count.
            this.Quads = new ReadOnlyCollection<QuadDefinition>(quads);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Typed as IList but backed by a ReadOnlyCollection, so Add or Remove throws
        /// NotSupportedException.
        /// </summary>
        public IList<QuadDefinition> Quads { get; private set; }

        public AcquisitionType AcquisitionType
        {
            get { return this.acquisitionType; }
            set { this.Set(ref this.acquisitionType, value, "AcquisitionType"); }
        }

        public AcquisitionOrder AcquisitionOrder
        {
            get { return this.acquisitionOrder; }
            set { this.Set(ref this.acquisitionOrder, value, "AcquisitionOrder"); }
        }

        public BeamType? BeamType
        {
            get { return this.beamType; }
            set { this.Set(ref this.beamType, value, "BeamType"); }
        }

        public ScanResolution? ScanResolution
        {
            get { return this.scanResolution; }
            set { this.Set(ref this.scanResolution, value, "ScanResolution"); }
        }

        public Dwell DwellTime
        {
            get { return this.dwellTime; }
            set { this.Set(ref this.dwellTime, value, "DwellTime"); }
        }

        public int? NumberOfFrames
        {
            get { return this.numberOfFrames; }
            set { this.Set(ref this.numberOfFrames, value, "NumberOfFrames"); }
        }

        public uint? LineIntegration
        {
            get { return this.lineIntegration; }
            set { this.Set(ref this.lineIntegration, value, "LineIntegration"); }
        }

        public uint? ScanInterlacing
        {
            get { return this.scanInterlacing; }
            set { this.Set(ref this.scanInterlacing, value, "ScanInterlacing"); }
        }

        public Length Hfw
        {
            get { return this.hfw; }
            set { this.Set(ref this.hfw, value, "Hfw"); }
        }

        public WorkingDistanceOption? WorkingDistanceOption
        {
            get { return this.workingDistanceOption; }
            set { this.Set(ref this.workingDistanceOption, value, "WorkingDistanceOption"); }
        }

        public Length FixedWorkingDistance
        {
            get { return this.fixedWorkingDistance; }
            set { this.Set(ref this.fixedWorkingDistance, value, "FixedWorkingDistance"); }
        }

        public WdInterpolationData WdInterpolationData
        {
            get { return this.wdInterpolationData; }
            set { this.Set(ref this.wdInterpolationData, value, "WdInterpolationData"); }
        }

        public StigOptions? StigOption
        {
            get { return this.stigOption; }
            set { this.Set(ref this.stigOption, value, "StigOption"); }
        }

        public Point? BeamStigmation
        {
            get { return this.beamStigmation; }
            set { this.Set(ref this.beamStigmation, value, "BeamStigmation"); }
        }

        public Ampere BeamCurrent
        {
            get { return this.beamCurrent; }
            set { this.Set(ref this.beamCurrent, value, "BeamCurrent"); }
        }

        public Volt BeamHighVoltage
        {
            get { return this.beamHighVoltage; }
            set { this.Set(ref this.beamHighVoltage, value, "BeamHighVoltage"); }
        }

        public ElectronBeamLensMode? LensMode
        {
            get { return this.lensMode; }
            set { this.Set(ref this.lensMode, value, "LensMode"); }
        }

        public BeamTiltCorrection BeamTiltCorrection
        {
            get { return this.beamTiltCorrection; }
            set { this.Set(ref this.beamTiltCorrection, value, "BeamTiltCorrection"); }
        }

        public bool? AutoContrastBrightnessEnabled
        {
            get { return this.autoContrastBrightnessEnabled; }
            set { this.Set(ref this.autoContrastBrightnessEnabled, value, "AutoContrastBrightnessEnabled"); }
        }

        public GdiParameters GdiParameters
        {
            get { return this.gdiParameters; }
            set { this.Set(ref this.gdiParameters, value, "GdiParameters"); }
        }

        /// <summary>
        /// Copies every value; quads, GDI parameters, working-distance data and tilt correction
        /// are copied rather than shared. The quad objects themselves stay, so views bound to
        /// them keep working.
        /// </summary>
        public void CopyFrom(XtAcquisitionParameters other)
        {
            // Each setter raises its notification as it runs, so a listener may observe the object
            // partly copied.
            this.AcquisitionType = other.AcquisitionType;
            this.AcquisitionOrder = other.AcquisitionOrder;
            this.BeamType = other.BeamType;
            this.ScanResolution = other.ScanResolution;
            this.DwellTime = other.DwellTime;
            this.NumberOfFrames = other.NumberOfFrames;
            this.LineIntegration = other.LineIntegration;
            this.ScanInterlacing = other.ScanInterlacing;
            this.Hfw = other.Hfw;
            this.WorkingDistanceOption = other.WorkingDistanceOption;
            this.FixedWorkingDistance = other.FixedWorkingDistance;
            // The clone is a new reference, and WdInterpolationData compares by reference. So
            // whenever the source has data, WdInterpolationData is raised even if the values
            // match.
            this.WdInterpolationData = other.WdInterpolationData != null ? other.WdInterpolationData.Clone() : null;
            this.StigOption = other.StigOption;
            this.BeamStigmation = other.BeamStigmation;
            this.BeamCurrent = other.BeamCurrent;
            this.BeamHighVoltage = other.BeamHighVoltage;
            this.LensMode = other.LensMode;
            // A new object holding the three copied values, so the two parameter sets never share
            // one tilt correction.
            this.BeamTiltCorrection = other.BeamTiltCorrection != null ? new BeamTiltCorrection
            {
                Enabled = other.BeamTiltCorrection.Enabled,
                TiltCorrectionAngle = other.BeamTiltCorrection.TiltCorrectionAngle,
                PreTiltCorrectionAngle = other.BeamTiltCorrection.PreTiltCorrectionAngle
            } : null;
            this.AutoContrastBrightnessEnabled = other.AutoContrastBrightnessEnabled;
            // GdiParameters compares by reference and Clone always returns a new object, so this
            // always raises "GdiParameters". The source's GdiParameters must be non-null.
            this.GdiParameters = other.GdiParameters.Clone();
            // Values are copied onto the existing quad objects. Each differing Enabled or Detector
            // raises "Quads", so one copy can raise it up to eight times.
            for (int i = 0; i < this.Quads.Count; i++)
            {
                this.Quads[i].Enabled = other.Quads[i].Enabled;
                this.Quads[i].Detector = other.Quads[i].Detector;
            }
        }

        /// <summary>
        /// Gives back a fresh object's values.
        /// </summary>
        public void Clear()
        {
            // Afterwards quad 0 is enabled, quads 1 to 3 are disabled and every nullable value is
            // null. GdiParameters becomes a new empty object.
            this.CopyFrom(new XtAcquisitionParameters());
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The default comparer compares the values of nullable types. For classes without an
            // Equals override, such as the two shown here, it compares references.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same subscriber list, even
            // if the last handler unsubscribes in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
