// Plain stand-in of the XT microscope (a device, not rebuilt): in-process, it keeps the state of
// each beam, the stage, the chamber and the NavCam, gives back what is set, tells when a value
// changes, and computes the image each quad shows and the NavCam image from its settings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Imaging;
using Rendario.Types;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// The microscope: an electron and an ion beam, a stage, a chamber and a NavCam.
    /// </summary>
    public class XtMicroscope
    {
        private readonly Dictionary<BeamType, XtBeam> beams = new Dictionary<BeamType, XtBeam>();
        private bool isConnected = true;
        private BeamType currentBeam = BeamType.Electron;
        private bool canRotateStage = true;

        public XtMicroscope()
        {
            this.beams.Add(BeamType.Electron, new XtBeam(BeamType.Electron));
            this.beams.Add(BeamType.Ion, new XtBeam(BeamType.Ion));
            this.Beams = new ReadOnlyCollection<BeamType>(new List<BeamType>(this.beams.Keys));
            this.StagePosition = new StagePosition(new Length(0, LinearUnit.Millimeters), new Length(0, LinearUnit.Millimeters), new Length(10, LinearUnit.Millimeters), new Angle(0, AngleUnit.Degrees));
            this.HasNavCam = true;
            this.NavCamFieldWidth = new Length(60, LinearUnit.Millimeters);
        }

        public event EventHandler IsConnectedChanged;

        public event EventHandler CurrentBeamChanged;

        public event EventHandler CanRotateStageChanged;

        public ReadOnlyCollection<BeamType> Beams { get; private set; }

        public bool IsConnected
        {
            get { return this.isConnected; }
            set
            {
                if (this.isConnected != value)
                {
                    this.isConnected = value;
                    Raise(this.IsConnectedChanged, this);
                }
            }
        }

        public BeamType CurrentBeam
        {
            get { return this.currentBeam; }
            set
            {
                if (!this.beams.ContainsKey(value))
                {
                    throw new ArgumentException("The microscope has no " + value + " beam.");
                }
                if (this.currentBeam != value)
                {
                    this.currentBeam = value;
                    Raise(this.CurrentBeamChanged, this);
                }
            }
        }

        public StagePosition StagePosition { get; set; }

        public bool CanRotateStage
        {
            get { return this.canRotateStage; }
            set
            {
                if (this.canRotateStage != value)
                {
                    this.canRotateStage = value;
                    Raise(this.CanRotateStageChanged, this);
                }
            }
        }

        public bool ChamberVented { get; set; }

        public bool HasNavCam { get; set; }

        /// <summary>
        /// The width of stage the NavCam image shows, centred on the stage origin.
        /// </summary>
        public Length NavCamFieldWidth { get; set; }

        public XtBeam GetBeam(BeamType beamType)
        {
            XtBeam beam;
            if (!this.beams.TryGetValue(beamType, out beam))
            {
                throw new ArgumentException("The microscope has no " + beamType + " beam.");
            }
            return beam;
        }

        /// <summary>
        /// The image quad 1 to 4 of the current beam shows, or null when the quad shows nothing
        /// (no detector). A thumbnail has a quarter of the width and height.
        /// </summary>
        public AdornedImage GrabQuadImage(int quad, bool thumbnail)
        {
            XtBeam beam = this.GetBeam(this.currentBeam);
            string detector = beam.GetDetector(quad - 1);
            if (detector == null)
            {
                return null;
            }
            int step = thumbnail ? 4 : 1;
            int width = beam.ScanResolution.Width / step;
            int height = beam.ScanResolution.Height / step;
            double pixelSize = beam.Hfw.RawValue / beam.ScanResolution.Width * step;
            double stageX = this.StagePosition.X.RawValue;
            double stageY = this.StagePosition.Y.RawValue;
            double gain = 0.5 + (Math.Abs(detector.GetHashCode()) % 50) / 100.0;
            const double Period = 20e-6;
            var pixels = new byte[width * height];
            for (int row = 0; row < height; row++)
            {
                double y = stageY + (height / 2.0 - row - 0.5) * pixelSize;
                for (int column = 0; column < width; column++)
                {
                    double x = stageX + (column + 0.5 - width / 2.0) * pixelSize;
                    double pattern = Math.Sin(2 * Math.PI * x / Period) * Math.Cos(2 * Math.PI * y / Period);
                    pixels[row * width + column] = (byte)Math.Max(0, Math.Min(255, 128 + 120 * gain * pattern));
                }
            }
            return new AdornedImage(width, height, pixels);
        }

        /// <summary>
        /// The NavCam's photograph of the sample holder: a bright disc (the holder, 25 mm across)
        /// where the stage has it; a vented chamber is lit.
        /// </summary>
        public AdornedImage GrabNavCamImage()
        {
            if (!this.HasNavCam)
            {
                throw new InvalidOperationException("No NavCam is fitted.");
            }
            const int Width = 320;
            const int Height = 240;
            double pixelSize = this.NavCamFieldWidth.RawValue / Width;
            double holderX = this.StagePosition.X.RawValue;
            double holderY = this.StagePosition.Y.RawValue;
            byte background = (byte)(this.ChamberVented ? 90 : 20);
            var pixels = new byte[Width * Height];
            for (int row = 0; row < Height; row++)
            {
                for (int column = 0; column < Width; column++)
                {
                    double x = (column + 0.5 - Width / 2.0) * pixelSize - holderX;
                    double y = (Height / 2.0 - row - 0.5) * pixelSize - holderY;
                    pixels[row * Width + column] = Math.Sqrt(x * x + y * y) < 0.0125 ? (byte)200 : background;
                }
            }
            return new AdornedImage(Width, Height, pixels);
        }

        private static void Raise(EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// One beam's scan and column settings; each change raises PropertyChanged with its name.
    /// </summary>
    public class XtBeam : INotifyPropertyChanged
    {
        private readonly object sync = new object();
        private readonly string[] detectors = new string[4];
        private ScanResolution scanResolution = new ScanResolution(1024, 884);
        private Dwell dwellTime = new Dwell(1, TimeUnit.MicroSeconds);
        private Limits<Dwell> dwellTimeLimits;
        private int numberOfFrames = 1;
        private int lineIntegration = 1;
        private Limits<int> lineIntegrationLimits;
        private int scanInterlacing = 1;
        private Limits<int> scanInterlacingLimits;
        private Length hfw = new Length(100, LinearUnit.Micrometers);
        private Limits<Length> hfwLimits;
        private Length workingDistance = new Length(4, LinearUnit.Millimeters);
        private Limits<Length> workingDistanceLimits = new Limits<Length>(new Length(1, LinearUnit.Millimeters), new Length(50, LinearUnit.Millimeters));
        private Ampere beamCurrent;
        private Volt highVoltage;
        private ElectronBeamLensMode lensMode = ElectronBeamLensMode.Field;
        private Point stigmation;
        private BeamTiltCorrection tiltCorrection = new BeamTiltCorrection { Enabled = false, TiltCorrectionAngle = new Angle(0, AngleUnit.Degrees), PreTiltCorrectionAngle = new Angle(0, AngleUnit.Degrees) };

        /// <summary>
        /// The electron beam scans with interlacing and a wide field; the ion beam has no
        /// interlacing and a narrower field.
        /// </summary>
        public XtBeam(BeamType beamType)
        {
            this.BeamType = beamType;
            var live = new List<ScanResolution> { new ScanResolution(512, 442), new ScanResolution(1024, 884), new ScanResolution(2048, 1768), new ScanResolution(4096, 3536) };
            var acquisition = new List<ScanResolution>(live) { new ScanResolution(768, 512), new ScanResolution(1536, 1024), new ScanResolution(3072, 2048), new ScanResolution(6144, 4096) };
            this.LiveResolutions = live.AsReadOnly();
            this.AcquisitionResolutions = acquisition.AsReadOnly();
            this.FrameCounts = new List<uint> { 1, 2, 4, 8, 16, 32, 64, 128, 256 }.AsReadOnly();
            if (beamType == BeamType.Electron)
            {
                this.DwellTimes = new List<Dwell> { new Dwell(50, TimeUnit.NanoSeconds), new Dwell(100, TimeUnit.NanoSeconds), new Dwell(300, TimeUnit.NanoSeconds), new Dwell(1, TimeUnit.MicroSeconds), new Dwell(3, TimeUnit.MicroSeconds), new Dwell(10, TimeUnit.MicroSeconds), new Dwell(30, TimeUnit.MicroSeconds), new Dwell(100, TimeUnit.MicroSeconds) }.AsReadOnly();
                this.dwellTimeLimits = new Limits<Dwell>(new Dwell(25, TimeUnit.NanoSeconds), new Dwell(25, TimeUnit.MilliSeconds));
                this.hfwLimits = new Limits<Length>(new Length(100, LinearUnit.Nanometers), new Length(2, LinearUnit.Millimeters));
                this.ScanInterlacingSupported = true;
                this.scanInterlacingLimits = new Limits<int>(1, 8);
                this.lineIntegrationLimits = new Limits<int>(1, 255);
                acquisition.Add(new ScanResolution(4096, 4096));
                this.beamCurrent = new Ampere(1e-10);
                this.highVoltage = new Volt(5000);
                this.detectors[0] = "SE";
                this.detectors[1] = "BSE";
            }
            else
            {
                this.DwellTimes = new List<Dwell> { new Dwell(100, TimeUnit.NanoSeconds), new Dwell(300, TimeUnit.NanoSeconds), new Dwell(1, TimeUnit.MicroSeconds), new Dwell(3, TimeUnit.MicroSeconds), new Dwell(10, TimeUnit.MicroSeconds) }.AsReadOnly();
                this.dwellTimeLimits = new Limits<Dwell>(new Dwell(100, TimeUnit.NanoSeconds), new Dwell(4, TimeUnit.MilliSeconds));
                this.hfwLimits = new Limits<Length>(new Length(5, LinearUnit.Micrometers), new Length(600, LinearUnit.Micrometers));
                this.ScanInterlacingSupported = false;
                this.scanInterlacingLimits = new Limits<int>(1, 1);
                this.lineIntegrationLimits = new Limits<int>(1, 100);
                this.beamCurrent = new Ampere(1e-11);
                this.highVoltage = new Volt(30000);
                this.detectors[0] = "SI";
            }
            this.LineIntegrationSupported = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BeamType BeamType { get; private set; }

        public IList<ScanResolution> LiveResolutions { get; private set; }

        /// <summary>
        /// Resolutions a grab may use; the square one (electron only) is a big snapshot.
        /// </summary>
        public IList<ScanResolution> AcquisitionResolutions { get; private set; }

        public ReadOnlyCollection<Dwell> DwellTimes { get; private set; }

        public IList<uint> FrameCounts { get; private set; }

        public bool LineIntegrationSupported { get; private set; }

        public bool ScanInterlacingSupported { get; private set; }

        public ScanResolution ScanResolution
        {
            get { return this.scanResolution; }
            set { this.Set(ref this.scanResolution, value, "ScanResolution"); }
        }

        public Dwell DwellTime
        {
            get { return this.dwellTime; }
            set { this.Set(ref this.dwellTime, value, "DwellTime"); }
        }

        public Limits<Dwell> DwellTimeLimits
        {
            get { return this.dwellTimeLimits; }
            set { this.Set(ref this.dwellTimeLimits, value, "DwellTimeLimits"); }
        }

        public int NumberOfFrames
        {
            get { return this.numberOfFrames; }
            set { this.Set(ref this.numberOfFrames, value, "NumberOfFrames"); }
        }

        public int LineIntegration
        {
            get { return this.lineIntegration; }
            set { this.Set(ref this.lineIntegration, value, "LineIntegration"); }
        }

        public Limits<int> LineIntegrationLimits
        {
            get { return this.lineIntegrationLimits; }
            set { this.Set(ref this.lineIntegrationLimits, value, "LineIntegrationLimits"); }
        }

        public int ScanInterlacing
        {
            get { return this.scanInterlacing; }
            set { this.Set(ref this.scanInterlacing, value, "ScanInterlacing"); }
        }

        public Limits<int> ScanInterlacingLimits
        {
            get { return this.scanInterlacingLimits; }
            set { this.Set(ref this.scanInterlacingLimits, value, "ScanInterlacingLimits"); }
        }

        public Length Hfw
        {
            get { return this.hfw; }
            set { this.Set(ref this.hfw, value, "Hfw"); }
        }

        public Limits<Length> HfwLimits
        {
            get { return this.hfwLimits; }
            set { this.Set(ref this.hfwLimits, value, "HfwLimits"); }
        }

        public Length WorkingDistance
        {
            get { return this.workingDistance; }
            set { this.Set(ref this.workingDistance, value, "WorkingDistance"); }
        }

        public Limits<Length> WorkingDistanceLimits
        {
            get { return this.workingDistanceLimits; }
            set { this.Set(ref this.workingDistanceLimits, value, "WorkingDistanceLimits"); }
        }

        public Ampere BeamCurrent
        {
            get { return this.beamCurrent; }
            set { this.Set(ref this.beamCurrent, value, "BeamCurrent"); }
        }

        public Volt HighVoltage
        {
            get { return this.highVoltage; }
            set { this.Set(ref this.highVoltage, value, "HighVoltage"); }
        }

        public ElectronBeamLensMode LensMode
        {
            get { return this.lensMode; }
            set { this.Set(ref this.lensMode, value, "LensMode"); }
        }

        public Point Stigmation
        {
            get { return this.stigmation; }
            set { this.Set(ref this.stigmation, value, "Stigmation"); }
        }

        public BeamTiltCorrection TiltCorrection
        {
            get { return this.tiltCorrection; }
            set { this.Set(ref this.tiltCorrection, value, "TiltCorrection"); }
        }

        /// <summary>
        /// The detector quad 0 to 3 shows, or null when the quad shows nothing.
        /// </summary>
        public string GetDetector(int quadIndex)
        {
            lock (this.sync)
            {
                return this.detectors[quadIndex];
            }
        }

        public void SetDetector(int quadIndex, string detector)
        {
            lock (this.sync)
            {
                this.detectors[quadIndex] = detector;
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            lock (this.sync)
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                {
                    return;
                }
                field = value;
            }
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
