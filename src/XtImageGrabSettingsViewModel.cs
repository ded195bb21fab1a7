/*
 * Exposes the settings for an image grab (scan resolution, dwell time and frame count) by reading
 * and writing the XtAcquisitionParameters object given to the constructor, so edits land directly
 * in those parameters. The dwell and frame setters check the value against fixed limits and throw
 * ValidationException when it falls outside them, leaving the stored value unchanged. The
 * resolution choices are a fixed list of six sizes built in the constructor. Getters fill in
 * defaults when a value is missing: the first listed resolution is written back into the
 * parameters, while the frame count shows its minimum without storing it.
 */
using System.Collections.Generic;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class XtImageGrabSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor for the properties viewmodel used in the image grab dialog- 
        /// Please make sure that *ALL* of the below calls are constructed using real C# types---
        /// </summary>
        public XtImageGrabSettingsViewModel(XtAcquisitionParameters xtAcquisitionParameters)
        {
            this.xtAcquisitionParameters = xtAcquisitionParameters;
            // Ordered from smallest to largest; index 0 is the default the ScanResolution getter
            // writes when none is stored.
            AvailableResolutions = new List<ScanResolution>
                {
                    new ScanResolution(128, 111),
                    new ScanResolution(256, 221),
                    new ScanResolution(512, 442),
                    new ScanResolution(1024, 884),
                    new ScanResolution(2048, 1768),
                    new ScanResolution(4096, 3536),
                };
        }

        //Read / Write
        public ScanResolution ScanResolution
        {
            get
            {
                // Reading the property has a side effect: an unset resolution becomes 128 x 111 in
                // the parameters, with no change notification.
                if (!xtAcquisitionParameters.ScanResolution.HasValue)
                {
                    xtAcquisitionParameters.ScanResolution = AvailableResolutions[0];
                }

                return xtAcquisitionParameters.ScanResolution.Value;
            }
            set
            {
                // A missing stored value always counts as a change, so the first assignment is
                // saved and announced even if it matches the default.
                if (!xtAcquisitionParameters.ScanResolution.HasValue
                    || !xtAcquisitionParameters.ScanResolution.Value.Equals(value))
                {
                    xtAcquisitionParameters.ScanResolution =value;
                    OnPropertyChanged("ScanResolution");
                }
            }
        }

        //Read / Write!
        public Dwell DwellTime
        {
            get
            {                
                return (xtAcquisitionParameters != null) ? xtAcquisitionParameters.DwellTime : null;
            }
            set
            {
                // Null values, a missing parameters object and the current dwell are all ignored
                // without an error.
                if (value != null &&
                    xtAcquisitionParameters != null &&
                    xtAcquisitionParameters.DwellTime != value)
                {
                    // Both ends are allowed: 50 ns and 1 ms pass, while 40 ns or 2 ms throw before
                    // anything is stored.
                    if (value > DwellMax ||
                        value < DwellMin)
                    {
                        throw new ValidationException(string.Format("Must be between {0} and {1}", DwellMin.ToString("0.####"), DwellMax.ToString("0.####")));
                    }
                    xtAcquisitionParameters.DwellTime = value;
                    OnPropertyChanged("DwellTime");
                }
            }
        }

        //Read / Write!
        public uint NumberOfFrames
        {
            get
            {
                if (xtAcquisitionParameters != null && xtAcquisitionParameters.NumberOfFrames.HasValue)
                {
                    return (uint)xtAcquisitionParameters.NumberOfFrames.Value;
                }
                // Shows the minimum of one frame when none is stored.
                return NumberOfFramesMin;
            }
            set
            {
                // The uint is compared with the stored nullable int, so an empty stored count
                // always differs and the value is then checked and saved.
                if (xtAcquisitionParameters != null &&
                    xtAcquisitionParameters.NumberOfFrames != value)
                {
                    // 0 fails the lower bound and 257 the upper one; 1 and 256 are accepted, and
                    // within that range the cast to int on store cannot overflow.
                    if (value > NumberOfFramesMax ||
                        value < NumberOfFramesMin)
                    {
                        throw new ValidationException(string.Format("Must be between {0} and {1}", NumberOfFramesMin, NumberOfFramesMax));
                    }
                    xtAcquisitionParameters.NumberOfFrames = (int)value;
                    OnPropertyChanged("NumberOfFrames");
                }
            }
        }

        public IList<ScanResolution> AvailableResolutions
        {
            get
            {
                return availableResolutions;
            }
            set
            {
                if (availableResolutions != value)
                {
                    availableResolutions = value;
                    OnPropertyChanged("AvailableResolutions");
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// New Dwell objects are built on each read and compared with the &gt; and &lt; operators
        /// in the DwellTime setter.
        /// </summary>
        public Dwell DwellMin
        {
            get
            {
                return new Dwell(50f, TimeUnit.NanoSeconds);
            }
        }

        public Dwell DwellMax
        {
            get
            {
                return new Dwell(1f, TimeUnit.MilliSeconds);
            }
        }

        public uint NumberOfFramesMin
        {
            get
            {
                return 1;
            }
        }

        public uint NumberOfFramesMax
        {
            get
            {
                return 256;
            }
        }

        private readonly XtAcquisitionParameters xtAcquisitionParameters;
        private IList<ScanResolution> availableResolutions;
        private bool enabled;
    }
}
