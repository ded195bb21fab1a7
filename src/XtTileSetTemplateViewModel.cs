/*
 * Edits a tile-set template, which has two parts: the tile layer holds the grid's rows, columns,
 * overlaps, tile field width and pixel format, and the XT acquisition parameters hold beam,
 * frames, dwell time and scan resolution. Properties read and write straight through to those two
 * objects. Out-of-range values from the base view model's Min/Max limits throw ValidationException
 * before anything is stored. Each paired *Checked property switches an optional setting between
 * null and a default value. The selected resolution option, the parameters' ScanResolution and the
 * tile pixel size are kept in step by the ScanResolutionOption setter, by a handler on the
 * parameters' ScanResolution change, and by a re-match after beam changes or limit changes for the
 * selected beam.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Rendario.Applications.Common;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Base.Types.Conversions;
using Rendario.Applications.Perseus.Common.Manager;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Project;
using Rendario.Applications.SAL;
using Rendario.Common.Quantities;
using Rendario.Common.Metadata;
using Rendario.Logging;
using Rendario.Types;
using Length = Rendario.Types.Length;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;
using System.Windows.Media;
using System.Windows.Input;
using Rendario.Imaging;


namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
   public static class ScanResolutionExt
   {
      /// <summary>
      /// A resolution counts as a big snapshot when it is square: 2048x2048 gives true and
      /// 1536x1024 gives false.
      /// </summary>
      public static bool IsBigSnapshot(this ScanResolution res)
      {
         return res.Width == res.Height;
      }

      /// <summary>
      /// A missing resolution is never a big snapshot.
      /// </summary>
      public static bool IsBigSnapshot(this ScanResolution? res)
      {
         return res.HasValue && res.Value.IsBigSnapshot();
      }
   }


   public class XtTileSetTemplateViewModel : XtImagingViewModel, IPluginDescriptor
   {
      /// <summary>
      /// Both are taken from the template in the constructor, and all edits below are written into
      /// them.
      /// </summary>
      private ITileLayer tileLayer;
      private XtAcquisitionParameters xtAcquisitionParameters;

      /// <summary>
      /// The selected entry of AvailableResolutions, or null when no resolution is set; the stored
      /// value itself is the parameters' ScanResolution.
      /// </summary>
      private ScanResolutionOption scanResolutionOption;

      #region Public Variables and Properties

      #region Dwell Property



      /// <summary>
      /// All CanEdit* flags here require xtMicroscopeManager to be non-null; CanEditNumberOfFrames
      /// and CanEditDwellTime also need their box checked.
      /// </summary>
      public bool CanEditDwellChecked
      {
         get { return xtMicroscopeManager != null; }
      }

      public bool DwellChecked
      {
         get { return DwellTime != null; }
         set
         {
            if (DwellChecked != value)
            {
               if (value)
               {
                  // Turning dwell on seeds 1 µs, which still goes through the DwellTime range
                  // check and throws if it falls outside the limits.
                  DwellTime = new Dwell(1.0, TimeUnit.MicroSeconds);
               }
               else
               {
                  DwellTime = null;
               }

               OnPropertyChanged("DwellChecked");
            }
         }
      }

      #endregion

      #region Frames Property

      public bool CanEditFramesChecked
      {
         get { return xtMicroscopeManager != null; }
      }

      public bool FramesChecked
      {
         get { return NumberOfFrames.HasValue; }
         set
         {
            if (FramesChecked != value)
            {
               if (value)
               {
                  // Turning frames on seeds one frame; if 1 is outside the frame limits the setter
                  // throws and FramesChecked is not raised.
                  NumberOfFrames = 1;
               }
               else
               {
                  NumberOfFrames = null;
               }

               OnPropertyChanged("FramesChecked");
            }
         }
      }

      #endregion

      #region BeamType Property

      public bool CanEditBeamType
      {
         get { return xtMicroscopeManager != null; }
      }

      public BeamType BeamType
      {
         // Falls back to SEMColumn when there are no parameters or no stored beam.
         get { return xtAcquisitionParameters != null && xtAcquisitionParameters.BeamType != null ? xtAcquisitionParameters.BeamType.Value : BeamType.SEMColumn; }
         set
         {
            // Without parameters the assignment is ignored; a real change reruns the
            // beam-dependent refresh before notifying.
            if (xtAcquisitionParameters != null && xtAcquisitionParameters.BeamType != value)
            {
               xtAcquisitionParameters.BeamType = value;
               UpdateBeamSpecificProperties(value);
               OnPropertyChanged("BeamType");
            }
         }
      }

      #endregion

      #region NumberOfFrames Property

      public bool CanEditNumberOfFrames
      {
         get { return FramesChecked && xtMicroscopeManager != null; }
      }

      public uint? NumberOfFrames
      {
         // The parameters store a signed count, which is exposed here as uint.
         get { return xtAcquisitionParameters != null && xtAcquisitionParameters.NumberOfFrames != null ? (uint)xtAcquisitionParameters.NumberOfFrames : (uint?)null; }
         set
         {
            if (xtAcquisitionParameters != null && (xtAcquisitionParameters.NumberOfFrames != value))
            {
               // Null (frames unchecked) skips the range check; an out-of-range value throws
               // before anything is stored.
               if (value != null && (value > NumberOfFramesMax || value < NumberOfFramesMin))
               {
                  throw new ValidationException(string.Format("Must be between {0} and {1}", NumberOfFramesMin, NumberOfFramesMax));
               }
               xtAcquisitionParameters.NumberOfFrames = (int?)value;
               OnPropertyChanged("NumberOfFrames");
               // CanEditNumberOfFrames depends on FramesChecked, which is derived from this value.
               OnPropertyChanged("CanEditNumberOfFrames");
            }
         }
      }

      #endregion

      #region DwellTime Property

      public bool CanEditDwellTime
      {
         get { return DwellChecked && xtMicroscopeManager != null; }
      }

      public Dwell DwellTime
      {
         get { return xtAcquisitionParameters != null ? xtAcquisitionParameters.DwellTime : null; }
         set
         {
            if (xtAcquisitionParameters != null && xtAcquisitionParameters.DwellTime != value)
            {
               // Same pattern as NumberOfFrames: null bypasses the range check, and the limits in
               // the message are shown with up to four decimals.
               if (value != null && (value > DwellTimeMax || value < DwellTimeMin))
               {
                  throw new ValidationException(string.Format("Must be between {0} and {1}", DwellTimeMin.ToString("0.####"), DwellTimeMax.ToString("0.####")));
               }

               xtAcquisitionParameters.DwellTime = value;
               OnPropertyChanged("DwellTime");
               OnPropertyChanged("CanEditDwellTime");
            }
         }
      }

      #endregion


      public ITileLayer TileLayer
      {
         get
         {
            return tileLayer;
         }
      }

      private XtAcquisitionParameters XtAcquisitionParameters
      {
         get
         {
            return xtAcquisitionParameters;
         }
      }


      public bool ResolutionChecked
      {
         get
         {
            return ScanResolutionOption != null;
         }
         set
         {
            if (ResolutionChecked != value )
            {
               if (value)
               {
                  // Checking the box picks the first available resolution, so AvailableResolutions
                  // needs at least one entry.
                  ScanResolutionOption = AvailableResolutions[0];
               }
               else
               {
                  ScanResolutionOption = null;
               }

               OnPropertyChanged("ResolutionChecked");
            }
         }
      }

      public ScanResolutionOption ScanResolutionOption
      {
         get
         {
            return scanResolutionOption;
         }
         set
         {
            if (scanResolutionOption != value)
            {
               // Without parameters nothing is stored, yet both notifications below are still
               // raised.
               if (XtAcquisitionParameters != null)
               {
                  scanResolutionOption = value;
                  if (value != null)
                  {
                     // The chosen resolution also sets the tile pixel size; a 1536x1024 option
                     // gives tiles 1536 wide and 1024 high. Clearing the option leaves the pixel
                     // size unchanged.
                     XtAcquisitionParameters.ScanResolution = value.ScanResolution;
                     TileLayer.TilePixelWidth = value.ScanResolution.Width;
                     TileLayer.TilePixelHeight = value.ScanResolution.Height;
                  }
                  else
                  {
                     XtAcquisitionParameters.ScanResolution = null;
                  }
               }

               OnPropertyChanged("ScanResolutionOption");
               // ResolutionChecked is derived from this option, so it is raised alongside it.
               OnPropertyChanged("ResolutionChecked");
            }
         }
      }



      public bool TileHfwChecked
      {
         get
         {
            return TileHfw != null;
         }
         set
         {
            if (TileHfwChecked != value)
            {
               if (value)
               {
                  // Turning the field width on seeds 100 µm; outside TileHfwMin..TileHfwMax the
                  // setter throws and the box stays unchecked.
                  TileHfw = new Length(100.0, LinearUnit.Micrometers);
               }
               else
               {
                  TileHfw = null;
               }

               OnPropertyChanged("TileHfwChecked");
            }
         }
      }

      public override Length TileHfw
      {
         get
         {
            // The tile layer marks an unset width with BaseLength.Empty, which is exposed as null;
            // other values are converted from the base Length type.
            return TileLayer.TileHfw != BaseLength.Empty ? TileLayer.TileHfw.ToRendarioType() : null;
         }
         set
         {
            if (TileLayer.TileHfw.ToRendarioType() != value)
            {
               if (value != null)
               {
                  if (value > TileHfwMax || value < TileHfwMin)
                  {
                     throw new ValidationException(string.Format("Must be between {0} and {1}", TileHfwMin, TileHfwMax));
                  }
                  TileLayer.TileHfw = value.ToBase();
               }
               else
               {
                  // Null is stored in the tile layer as BaseLength.Empty, not as a null reference.
                  TileLayer.TileHfw = BaseLength.Empty;
               }


               OnPropertyChanged("TileHfw");
            }
         }
      }

      /// <summary>
      /// Gets or sets the Rows Count.
      /// </summary>
      /// <value>
      /// The Rows Count.
      /// </value>
      public override uint Rows
      {
         get { return TileLayer.Rows; }
         set
         {
            if (TileLayer.Rows != value)
            {
               // Only the per-axis bounds are checked here; TilesMax appears only in the message.
               if (value > RowsMax || value < RowsMin)
               {
                  throw new ValidationException(string.Format("Must be between {0} and {1}. Maximum tile count is {2}.", RowsMin, RowsMax, TilesMax));
               }
               TileLayer.Rows = value;
               OnPropertyChanged("Rows");
            }
         }
      }

      /// <summary>
      /// Gets or sets the Columns Count.
      /// </summary>
      /// <value>
      /// The Columns Count.
      /// </value>
      public override uint Columns
      {
         get { return TileLayer.Columns; }
         set
         {
            if (TileLayer.Columns != value)
            {
               if (value > ColumnsMax || value < ColumnsMin)
               {
                  throw new ValidationException(string.Format("Must be between {0} and {1}. Maximum tile count is {2}.", ColumnsMin, ColumnsMax, TilesMax));
               }
               TileLayer.Columns = value;
               OnPropertyChanged("Columns");
            }
         }
      }

      /// <summary>
      /// Gets or sets the HorizontalOverlap.
      /// </summary>
      /// <value>
      /// The HorizontalOverlap.
      /// </value>
      public Percentage OverlapHorizontal
      {
         // The tile layer keeps overlap as a fraction and this property shows it as a percentage:
         // 0.1 reads as 10%, and setting 25% stores 0.25.
         get { return new Percentage(TileLayer.HorizontalOverlap * 100); }
         set
         {
            if (new Percentage(TileLayer.HorizontalOverlap * 100) != value)
            {
               if (value > OverlapMax || value < OverlapMin)
               {
                  throw new ValidationException(string.Format("Must be between {0} and {1}", OverlapMin, OverlapMax));
               }
               TileLayer.HorizontalOverlap = value.RawValue / 100;
               OnPropertyChanged("OverlapHorizontal");
            }
         }
      }

      /// <summary>
      /// Gets or sets the VerticalOverlap.
      /// </summary>
      /// <value>
      /// The VerticalOverlap.
      /// </value>
      public Percentage OverlapVertical
      {
         get { return new Percentage(TileLayer.VerticalOverlap * 100); }
         set
         {
            if (new Percentage(TileLayer.VerticalOverlap * 100) != value)
            {
               if (value > OverlapMax || value < OverlapMin)
               {
                  throw new ValidationException(string.Format("Must be between {0} and {1}", OverlapMin, OverlapMax));
               }
               TileLayer.VerticalOverlap = value.RawValue / 100;
               OnPropertyChanged("OverlapVertical");
            }
         }
      }


      #region ResetCommand Properties

      private ICommand resetCommand;
      public ICommand ResetCommand
      {
         get
         {
            if (resetCommand == null)
            {
               // Created on first read and reused afterwards.
               resetCommand = new RelayCommand(param => ResetTemplate());
            }
            return resetCommand;
         }
      }

      #endregion

      #endregion

      #region Constructors

      public XtTileSetTemplateViewModel(IXtMicroscopeManager xtMicroscopeManager, ITileSetTemplate template, IServiceFactory serviceFactory)
         : base(xtMicroscopeManager, serviceFactory)
      {

         tileLayer = template.TileLayer;
         // The as-cast gives null when the template carries parameters of another type.
         xtAcquisitionParameters = template.PluginParametersObject as XtAcquisitionParameters;


         if (xtMicroscopeManager != null)
         {
            // When the stored beam is missing or not offered by the microscope, it is replaced by
            // the microscope's current beam.
            if (XtAcquisitionParameters.BeamType == null || !xtMicroscopeManager.AvailableBeams.Contains(XtAcquisitionParameters.BeamType.Value))
            {
               XtAcquisitionParameters.BeamType = xtMicroscopeManager.CurrentBeamType;
            }
         }

         if (xtMicroscopeManager != null)
         {
            // Each handler reacts only to limit changes for the selected beam.
            xtMicroscopeManager.WorkingDistanceLimitsChanged += Microscope_WorkingDistanceLimitsChanged;
            xtMicroscopeManager.HfwLimitsChanged += Microscope_HfwLimitsChanged;
            xtMicroscopeManager.DwellTimeLimitsChanged += Microscope_DwellTimeLimitsChanged;
            xtMicroscopeManager.LineIntegrationLimitsChanged += Microscope_LineIntegrationLimitsChanged;
            xtMicroscopeManager.ScanInterlacingLimitsChanged += Microscope_ScanInterlacingLimitsChanged;
         }

         // Aligns the resolution option with the tile pixel size already stored in the template.
         if (XtAcquisitionParameters != null && XtAcquisitionParameters.BeamType != null)
         {
            UpdateBeamSpecificProperties(XtAcquisitionParameters.BeamType.Value);
         }

         TileLayer.PropertyChanged += TileLayer_PropertyChanged;
         // Subscribed last, so the parameter writes made above do not reach
         // XtAcquisitionParameters_PropertyChanged.
         XtAcquisitionParameters.PropertyChanged += XtAcquisitionParameters_PropertyChanged;
      }

      #endregion

      void TileLayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      }

      void XtAcquisitionParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Keeps the option and the tile size in step whenever the parameters report a resolution
         // change, whether it came through ScanResolutionOption or directly.
         if (e.PropertyName == "ScanResolution" && AvailableResolutions != null )
         {
            if (XtAcquisitionParameters.ScanResolution == null)
            {
               // Writing the backing field skips the setter, so the parameters are not written
               // again and no ScanResolutionOption notification is raised.
               scanResolutionOption = null;
            }
            else
            {
               TileLayer.TilePixelHeight = XtAcquisitionParameters.ScanResolution.Value.Height;
               TileLayer.TilePixelWidth = XtAcquisitionParameters.ScanResolution.Value.Width;

               // Matches on width and height; with no matching option the previous option stays
               // selected.
               foreach (ScanResolutionOption option in AvailableResolutions)
               {
                  if (option.ScanResolution.Width == XtAcquisitionParameters.ScanResolution.Value.Width &&
                      option.ScanResolution.Height == XtAcquisitionParameters.ScanResolution.Value.Height)
                  {
                     scanResolutionOption = option;
                     break;
                  }
               }
            }
         }

         // Raised after the tile pixel size above is written, which Use16bitEnabled reads.
         if (e.PropertyName == "ScanResolution")
         {
            OnPropertyChanged("Use16bitEnabled");
            // Square resolutions force 8-bit: 2048x2048 turns Use16bit off, while 1536x1024 or
            // null keeps it as it was; the setter runs and notifies every time.
            Use16bit &= !XtAcquisitionParameters.ScanResolution.IsBigSnapshot();
         }
      }

      private void ResetTemplate()
      {
         // Frames and dwell have no explicit reset below, so the notifications at the end publish
         // whatever Clear left in the parameters.
         XtAcquisitionParameters.Clear();
         // The first available beam becomes the default; the BeamType setter runs its refresh only
         // when this differs from the stored beam.
         BeamType = AvailableBeams[0];
         TileHfwChecked = false;
         Use16bit = false;
         Rows = 10;
         Columns = 10;
         OverlapHorizontal = new Percentage(10.0);
         OverlapVertical = new Percentage(10.0);
         // Unchecking the resolution comes after the beam change, so any option re-matched by
         // UpdateBeamSpecificProperties is cleared again.
         ResolutionChecked = false;
         OnPropertyChanged("FramesChecked");
         OnPropertyChanged("NumberOfFrames");
         OnPropertyChanged("DwellTime");
         OnPropertyChanged("DwellChecked");
      }




      protected override void UpdateBeamSpecificProperties(BeamType beamType)
      {
         base.UpdateBeamSpecificProperties(beamType);

         //update image format
         ScanResolution imageFormat = new ScanResolution((uint)TileLayer.TilePixelWidth, (uint)TileLayer.TilePixelHeight);

         //check that it is set to an available value
         foreach (ScanResolutionOption option in AvailableResolutions)
         {
            // Selecting through the setter rewrites the parameters and tile size with the same
            // values. The loop has no break, so the last equal option wins, and with no match the
            // option is unchanged.
            if (option.ScanResolution.Equals(imageFormat))
            {
               ScanResolutionOption = option;
            }
         }
      }

      #region Microscope Events

      private void Microscope_WorkingDistanceLimitsChanged(object sender, LimitsChangeEventArgs<Length> e)
      {
         // Limit changes for other beams are ignored; the same guard opens each limits handler
         // below before the refresh is rerun for the selected beam.
         if (e.BeamType != BeamType)
         {
            return;
         }
         UpdateBeamSpecificProperties(BeamType);

      }

      private void Microscope_HfwLimitsChanged(object sender, LimitsChangeEventArgs<Length> e)
      {
         if (e.BeamType != BeamType)
         {
            return;
         }
         UpdateBeamSpecificProperties(BeamType);


      }

      private void Microscope_DwellTimeLimitsChanged(object sender, LimitsChangeEventArgs<Dwell> e)
      {
         if (e.BeamType != BeamType)
         {
            return;
         }
         UpdateBeamSpecificProperties(BeamType);

      }

      private void Microscope_LineIntegrationLimitsChanged(object sender, LimitsChangeEventArgs<Int32> e)
      {
         if (e.BeamType != BeamType)
         {
            return;
         }

         UpdateBeamSpecificProperties(BeamType);
      }

      private void Microscope_ScanInterlacingLimitsChanged(object sender, LimitsChangeEventArgs<Int32> e)
      {
         if (e.BeamType != BeamType)
         {
            return;
         }

         UpdateBeamSpecificProperties(BeamType);
      }

      #endregion

      #region IPluginDescriptor Members

      public Guid PluginGuid
      {
         // The identity comes from the shared PluginGuidHolder, not from this instance.
         get { return PluginGuidHolder.Guid; }
      }

      #endregion

      public bool Use16bitEnabled
      {
         get
         {
            ScanResolution imageFormat = new ScanResolution((uint)TileLayer.TilePixelWidth, (uint)TileLayer.TilePixelHeight);
            // 16-bit output is offered only for non-square tiles; a square tile size such as
            // 4096x4096 disables it.
            return !imageFormat.IsBigSnapshot();
         }
      }

      public bool Use16bit
      {
         get
         {
            // Reads the depth of the tile layer's pixel format, so any 16-bit format counts, not
            // only Gray16.
            return TileLayer.PixelFormat.BitsPerPixel == 16;
         }
         set
         {
            // Setting always reassigns the format and notifies, even when the value is unchanged.
            TileLayer.PixelFormat = value ? PixelFormats.Gray16 : PixelFormats.Gray8;
            OnPropertyChanged("Use16bit");
         }
      }
   }
}
