/*
 * Abstract base for imaging view models that hold beam-dependent limits and choices (resolutions,
 * dwell times, horizontal field width, working distance, line integration and scan interlacing)
 * and the min and max values a tiling view binds to. When an IXtMicroscopeManager is present and
 * connected, UpdateBeamSpecificProperties fills these from it for the given beam; otherwise it
 * loads a fixed set of values so the UI can still be exercised. Derived classes supply Rows,
 * Columns and TileHfw, from which the tile and total field width limits are computed, and the base
 * class never calls the update itself. Until the first update, the field initializers supply the
 * limits and the resolution and dwell lists are null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public abstract class XtImagingViewModel : ViewModelBase
    {
        protected readonly IXtMicroscopeManager xtMicroscopeManager;
        protected readonly IServiceFactory serviceFactory;

        /// <summary>
        /// Beams come from the manager when there is one. With none, both electron and ion beams
        /// are listed, and every CanEdit property reports false.
        /// </summary>
        protected XtImagingViewModel(IXtMicroscopeManager microscopeManager, IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;

            // Make microscope manager readonly
            xtMicroscopeManager = microscopeManager;
            if (xtMicroscopeManager != null)
            {
                AvailableBeams = xtMicroscopeManager.AvailableBeams;
            }
            else
            {
                // Most plugins don't need this signal, but temporarily add it here so you can test UI
                AvailableBeams = new List<BeamType>() { BeamType.Electron, BeamType.Ion };
            }

        }

        protected virtual void UpdateBeamSpecificProperties(BeamType beamType)
        {
            // The manager path needs all three: a manager, a live connection and a beam it lists.
            // Any miss, such as a disconnected manager, falls through to the fixed values below.
            if (xtMicroscopeManager != null && xtMicroscopeManager.IsConnected && xtMicroscopeManager.AvailableBeams.Contains(beamType))
            {
                AvailableResolutions = xtMicroscopeManager.GetAvailableResolutionOptions(beamType);

                hfwLimits = xtMicroscopeManager.GetHfwLimits(beamType);
                wdLimits = xtMicroscopeManager.GetWorkingDistanceLimits(beamType);
                dwellTimeLimits = xtMicroscopeManager.GetDwellTimeLimits(beamType);
                DwellTimeList = xtMicroscopeManager.GetDwellTimeList(beamType);

                LineIntegrationSupported = xtMicroscopeManager.GetLineIntegrationSupported(beamType);
                // Limits are re-read only when the feature is supported, so an unsupported beam
                // keeps whatever line integration limits were set before.
                if (LineIntegrationSupported)
                {
                    lineIntegrationLimits = xtMicroscopeManager.GetLineIntegrationLimits(beamType);
                }

                ScanInterlacingSupported = xtMicroscopeManager.GetScanInterlacingSupported(beamType);
                if (ScanInterlacingSupported)
                {
                    scanInterlacingLimits = xtMicroscopeManager.GetScanInterlacingLimits(beamType);
                }
            }
            else
            {
                // Ten fixed resolution choices used when no connected manager serves this beam.
                AvailableResolutions = new List<ScanResolutionOption>
                {
                    new ScanResolutionOption(new ScanResolution(512, 442)), 
                    new ScanResolutionOption(new ScanResolution(1024, 884)),
                    new ScanResolutionOption(new ScanResolution(2048, 1768)), 
                    new ScanResolutionOption(new ScanResolution(4096, 3536)),

                    new ScanResolutionOption(new ScanResolution(768, 512)), 
                    new ScanResolutionOption(new ScanResolution(1536, 1024)), 
                    new ScanResolutionOption(new ScanResolution(3072, 2048)), 
                    new ScanResolutionOption(new ScanResolution(6144, 4096)), 


                    new ScanResolutionOption(new ScanResolution(4096, 4096)), 
                    new ScanResolutionOption(new ScanResolution(8192, 8192)), 
                };
                
                // Nine steps from 300 ns to 1 ms, wrapped read-only so bound views cannot change
                // the list.
                var dwellList = new List<Dwell>
                {
                    new Dwell(300f, TimeUnit.NanoSeconds),
                    new Dwell(1f, TimeUnit.MicroSeconds),
                    new Dwell(3f, TimeUnit.MicroSeconds),
                    new Dwell(10f, TimeUnit.MicroSeconds),
                    new Dwell(30f, TimeUnit.MicroSeconds),
                    new Dwell(100f, TimeUnit.MicroSeconds),
                    new Dwell(300f, TimeUnit.MicroSeconds),
                    new Dwell(500f, TimeUnit.MicroSeconds),
                    new Dwell(1f, TimeUnit.MilliSeconds),
                };
                DwellTimeList = new ReadOnlyCollection<Dwell>(dwellList);
                // These fallback limits replace the field defaults, widening the field width to 10
                // mm and the working distance to 0.5 to 100 mm.
                hfwLimits = new Limits<Length>(
                    new Length(100f, LinearUnit.Nanometers),
                    new Length(10f, LinearUnit.Millimeters));
                wdLimits = new Limits<Length>(
                    new Length(0.5, LinearUnit.Millimeters),
                    new Length(100f, LinearUnit.Millimeters));
                dwellTimeLimits = new Limits<Dwell>(
                    new Dwell(50f, TimeUnit.NanoSeconds),
                    new Dwell(1f, TimeUnit.MilliSeconds));

                LineIntegrationSupported = true;
                lineIntegrationLimits = new Limits<int>(1, 255);

                ScanInterlacingSupported = true;
                scanInterlacingLimits = new Limits<int>(1, 8);
            }
        }

        public IList<ScanResolutionOption> AvailableResolutions
        {
            get { return availableResolutions; }
            // Always raises a change, even for the same list, unlike the equality-checked setters
            // below.
            set
            {
                availableResolutions = value;
                OnPropertyChanged("AvailableResolutions");
            }
        }

        public bool CanEditAvailableBeams
        {
            get { return (xtMicroscopeManager != null); }
        }

        public IList<BeamType> AvailableBeams
        {
            get { return availableBeams; }
            private set
            {
                availableBeams = value;
                OnPropertyChanged("AvailableBeams");
            }
        }

        public bool CanEditScanInterlacingSupported
        {
            get { return (xtMicroscopeManager != null); }
        }

        public bool ScanInterlacingSupported
        {
            get { return scanInterlacingSupported; }
            set
            {
                if (scanInterlacingSupported != value)
                {
                    scanInterlacingSupported = value;
                    OnPropertyChanged("ScanInterlacingSupported");
                }
            }
        }

        public bool CanEditLineIntegrationSupported
        {
            get { return (xtMicroscopeManager != null); }
        }

        public bool LineIntegrationSupported
        {
            get { return lineIntegrationSupported; }
            set
            {
                if (lineIntegrationSupported != value)
                {
                    lineIntegrationSupported = value;
                    OnPropertyChanged("LineIntegrationSupported");
                }
            }
        }

        /// <summary>
        /// Upper bound on Rows times Columns. ColumnsMax and RowsMax divide it by the other
        /// dimension using integer division, so Rows = 3 gives a ColumnsMax of 3333.
        /// </summary>
        public static uint TilesMax { get { return 10000; } }
        public uint ColumnsMin { get { return 1; } }
        public uint ColumnsMax { get { return TilesMax / Rows; } }
        public uint RowsMin { get { return 1; } }
        public uint RowsMax { get { return TilesMax / Columns; } }
        public Percentage OverlapMax { get { return new Percentage(80); } }
        public Percentage OverlapMin { get { return new Percentage(0); } }
        public Length TileHfwMax { get { return hfwLimits.Max; } }
        public Length TileHfwMin { get { return hfwLimits.Min; } }
        /// <summary>
        /// ColumnsMin is 1, so this equals the smallest tile width.
        /// </summary>
        public Length TotalHfwMin { get { return TileHfwMin * ColumnsMin; } }
        public Length TotalHfwMax
        {
            get
            {
                // Total HFW should produce as many tiles as allowed in area.
                int tilesMinSide = (int)Math.Floor(Math.Sqrt(TilesMax / ((double)Rows / Columns)));
                // The side count is the column count of a grid that has the current
                // rows-to-columns ratio and holds TilesMax tiles. For example, with Rows 2 and
                // Columns 4 the ratio is 0.5, 10000 / 0.5 = 20000, and its square root 141.42
                // floors to 141, so the result is 141 tile widths.
                return TileHfw * tilesMinSide;
            }
        }
        public Length WorkingDistanceMax { get { return wdLimits.Max; } }
        public Length WorkingDistanceMin { get { return wdLimits.Min; } }
        public Dwell DwellTimeMax { get { return dwellTimeLimits.Max; } }
        public Dwell DwellTimeMin { get { return dwellTimeLimits.Min; } }
        /// <summary>
        /// The same frame range as the image grab settings: 1 to 256.
        /// </summary>
        public uint NumberOfFramesMin { get { return 1; } }
        public uint NumberOfFramesMax { get { return 256; } }
        /// <summary>
        /// Readable at any time; when line integration is unsupported, these still report the
        /// previous or default range.
        /// </summary>
        public int LineIntegrationMax { get { return lineIntegrationLimits.Max; } }
        public int LineIntegrationMin { get { return lineIntegrationLimits.Min; } }
        public int ScanInterlacingMax { get { return scanInterlacingLimits.Max; } }
        public int ScanInterlacingMin { get { return scanInterlacingLimits.Min; } }

        public abstract uint Rows {get; set;}
        public abstract uint Columns {get; set;}
        public abstract Length TileHfw { get; set; }

        public ReadOnlyCollection<Dwell> DwellTimeList
        {
            get { return dwellTimeList; }
            private set
            {
                if (dwellTimeList != value)
                {
                    dwellTimeList = value;
                    OnPropertyChanged("DwellTimeList");
                }
            }
        }

        /// <summary>
        /// Defaults before the first update: 100 nm to 400 µm, a lower top end than the 10 mm
        /// fallback.
        /// </summary>
        private Limits<Length> hfwLimits = new Limits<Length>(
            new Length(100f, LinearUnit.Nanometers),
            new Length(400f, LinearUnit.Micrometers));

        private Limits<Length> wdLimits = new Limits<Length>(
            new Length(1f, LinearUnit.Millimeters),
            new Length(12f, LinearUnit.Millimeters));

        private Limits<Dwell> dwellTimeLimits = new Limits<Dwell>(
            new Dwell(50f, TimeUnit.NanoSeconds),
            new Dwell(1f, TimeUnit.MilliSeconds));

        IList<ScanResolutionOption> availableResolutions;
        IList<BeamType> availableBeams;
        bool scanInterlacingSupported;
        bool lineIntegrationSupported;
        /// <summary>
        /// Both default to 1 to 255; the fallback path narrows interlacing to 1 to 8.
        /// </summary>
        Limits<int> lineIntegrationLimits = new Limits<int>(1, 255);
        Limits<int> scanInterlacingLimits = new Limits<int>(1, 255);
        private ReadOnlyCollection<Dwell> dwellTimeList;
    }
}
