using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// One registered detector interface (GDI) assembly.
    /// </summary>
    public class GdiEntry
    {
        public string Name { get; set; }

        public string AssemblyPath { get; set; }
    }

    /// <summary>
    /// The plug-in's settings, kept in memory. Each setter raises PropertyChanged only on a real
    /// change.
    /// </summary>
    public class XtAppSettings : INotifyPropertyChanged
    {
        private bool retractDetectorsWhenDone;
        private bool pumpWhenDone;
        private bool microscopeSleepWhenDone;
        private bool turnOffBeamsWhenDone;
        private bool canChangeLensMode;
        private bool? navCamIsExternal;
        private bool workingDistanceUseDegauss;
        private float stageSettleDelay = 1f;
        private TimeSpan criticalTileAcquisitionTime = TimeSpan.FromHours(24);
        private bool displayCriticalAcquisitionTimeWarning = true;

        public XtAppSettings()
        {
            this.GdiEntries = new ObservableCollection<GdiEntry>();
            this.PreviewSettings = new List<XtAcquisitionParameters>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<GdiEntry> GdiEntries { get; private set; }

        /// <summary>
        /// Preview acquisition settings, at most one per beam in use.
        /// </summary>
        public IList<XtAcquisitionParameters> PreviewSettings { get; private set; }

        /// <summary>
        /// Stores a new GDI entry and returns it.
        /// </summary>
        public GdiEntry Add(string assemblyPath, string name)
        {
            var entry = new GdiEntry { AssemblyPath = assemblyPath, Name = name };
            this.GdiEntries.Add(entry);
            return entry;
        }

        public bool RetractDetectorsWhenDone
        {
            get { return this.retractDetectorsWhenDone; }
            set { this.Set(ref this.retractDetectorsWhenDone, value, "RetractDetectorsWhenDone"); }
        }

        public bool PumpWhenDone
        {
            get { return this.pumpWhenDone; }
            set { this.Set(ref this.pumpWhenDone, value, "PumpWhenDone"); }
        }

        public bool MicroscopeSleepWhenDone
        {
            get { return this.microscopeSleepWhenDone; }
            set { this.Set(ref this.microscopeSleepWhenDone, value, "MicroscopeSleepWhenDone"); }
        }

        public bool TurnOffBeamsWhenDone
        {
            get { return this.turnOffBeamsWhenDone; }
            set { this.Set(ref this.turnOffBeamsWhenDone, value, "TurnOffBeamsWhenDone"); }
        }

        /// <summary>
        /// Whether a tile set may switch the electron lens mode.
        /// </summary>
        public bool CanChangeLensMode
        {
            get { return this.canChangeLensMode; }
            set { this.Set(ref this.canChangeLensMode, value, "CanChangeLensMode"); }
        }

        /// <summary>
        /// True when the NavCam is mounted on the chamber door; null until the user has said.
        /// </summary>
        public bool? NavCamIsExternal
        {
            get { return this.navCamIsExternal; }
            set { this.Set(ref this.navCamIsExternal, value, "NavCamIsExternal"); }
        }

        public bool WorkingDistanceUseDegauss
        {
            get { return this.workingDistanceUseDegauss; }
            set { this.Set(ref this.workingDistanceUseDegauss, value, "WorkingDistanceUseDegauss"); }
        }

        /// <summary>
        /// Seconds to wait after each stage move before a tile is scanned.
        /// </summary>
        public float StageSettleDelay
        {
            get { return this.stageSettleDelay; }
            set { this.Set(ref this.stageSettleDelay, value, "StageSettleDelay"); }
        }

        /// <summary>
        /// Acquisitions estimated to take longer than this are flagged as too long.
        /// </summary>
        public TimeSpan CriticalTileAcquisitionTime
        {
            get { return this.criticalTileAcquisitionTime; }
            set { this.Set(ref this.criticalTileAcquisitionTime, value, "CriticalTileAcquisitionTime"); }
        }

        public bool DisplayCriticalAcquisitionTimeWarning
        {
            get { return this.displayCriticalAcquisitionTimeWarning; }
            set { this.Set(ref this.displayCriticalAcquisitionTimeWarning, value, "DisplayCriticalAcquisitionTimeWarning"); }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
