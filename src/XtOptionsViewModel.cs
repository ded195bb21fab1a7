/*
 * Backs a set of XT options, most of them read and written directly on the shared XtAppSettings
 * object, so edits take effect on that object as soon as a setter runs. Navigation camera options
 * are enabled only when the manager reports a navigation camera, and the navigation alignment is
 * cleared through the image data service. The stage alignment is shown in degrees and cleared
 * through the manager for the current beam. StageSettleDelay is range-checked, and its result
 * drives OKEnabled.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Types;
using AngleType=Rendario.Applications.Perseus.Base.Types.Angle;
using TypeExtensions = Rendario.Applications.Perseus.Base.Types.Conversions.TypeExtensions;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  public class XtOptionsViewModel : ViewModelBase
  {
    private readonly IXtMicroscopeManager xtMicroscopeManager;
    private readonly XtAppSettings xtAppSettings;
    private readonly IImageDataService imageDataService;
    private bool navCamIsExternalEnabled;
    private bool navCamIsExternal;
    private RelayCommand clearStageAlignmentValueCommand;
    private ICommand clearNavCamAlignmentCommand;
    private bool clearNavCamAlignmentEnabled;
    private bool okEnabled;

    public XtOptionsViewModel(IXtMicroscopeManager xtMicroscopeManager, XtAppSettings xtAppSettings, IServiceFactory factory)
    {
      this.xtMicroscopeManager = xtMicroscopeManager;
      this.xtAppSettings = xtAppSettings;
      imageDataService = factory.GetService<IImageDataService>();

      // The manager may be null, which leaves navigation camera options disabled and shows no
      // stage alignment.
      var isEnabled = false;
      if (xtMicroscopeManager != null)
      {
        isEnabled = xtMicroscopeManager.NavCamAvailable;
      }

      NavCamIsExternalEnabled = isEnabled;

      if (isEnabled)
      {
        if (xtAppSettings.NavCamIsExternal.HasValue)
        {
          // When the setting has no value the setter is not called, so the field stays false and
          // the stored setting stays unset.
          NavCamIsExternal = xtAppSettings.NavCamIsExternal.Value;
        }

        // Checked only when the navigation camera is available; otherwise the clear option stays
        // disabled.
        ClearNavCamAlignmentEnabled = imageDataService.NavigationImageAlignmentExists();
      }
    }

    public bool NavCamIsExternalEnabled
    {
      get
      {
        return navCamIsExternalEnabled;
      }

      set
      {
        if (navCamIsExternalEnabled != value)
        {
          navCamIsExternalEnabled = value;
          OnPropertyChanged("NavCamIsExternalEnabled");
        }
      }
    }

    public bool NavCamIsExternal
    {
      get
      {
        return navCamIsExternal;
      }

      set
      {
        if (navCamIsExternal != value)
        {
          navCamIsExternal = value;
          // Writes through to the settings object, so the choice persists there without any
          // separate confirm step.
          xtAppSettings.NavCamIsExternal = value;
          OnPropertyChanged("NavCamIsExternal");
        }
      }
    }

    public bool WorkingDistanceUseDegauss
    {
      get
      {
        // No local field: the settings object is read and written directly.
        return xtAppSettings.WorkingDistanceUseDegauss;
      }

      set
      {
        if (xtAppSettings.WorkingDistanceUseDegauss != value)
        {
          xtAppSettings.WorkingDistanceUseDegauss = value;
          OnPropertyChanged("WorkingDistanceUseDegauss");
        }
      }
    }

    public string StageAlignmentValue
    {
      get
      {
        // An Empty offset means no calibration and displays as an empty string; otherwise an
        // offset of 1.5 degrees shows as "1.5", using a decimal point whatever the current
        // culture.
        var offset = xtMicroscopeManager != null ? xtMicroscopeManager.GetStageRotationCalibrationOffset(xtMicroscopeManager.CurrentBeamType) : AngleType.Empty;
        if (offset == AngleType.Empty)
        {
          return string.Empty;
        }
        else
        {
          return TypeExtensions.ToRendarioType(offset).GetValue(AngleUnit.Degrees).ToString(CultureInfo.InvariantCulture);
        }
      }
    }

    public RelayCommand ClearStageAlignmentValueCommand
    {
      get
      {
        if (clearStageAlignmentValueCommand == null)
        {
          clearStageAlignmentValueCommand = new RelayCommand((param) =>
          {
            this.ClearStageAlignmentValue();
          });

          var offset = xtMicroscopeManager != null ? xtMicroscopeManager.GetStageRotationCalibrationOffset(xtMicroscopeManager.CurrentBeamType) : AngleType.Empty;
          // CanExecute is computed once, when the command is first created; after that only
          // ClearStageAlignmentValue changes it.
          clearStageAlignmentValueCommand.SetCanExecute(offset != AngleType.Empty);
        }

        return clearStageAlignmentValueCommand;
      }
    }

    private void ClearStageAlignmentValue()
    {
      // Reached through the command, whose CanExecute starts false when the manager is null,
      // because the offset then counts as Empty.
      xtMicroscopeManager.SetStageRotationCalibrationOffset(xtMicroscopeManager.CurrentBeamType, AngleType.Empty);
      this.ClearStageAlignmentValueCommand.SetCanExecute(false);
      // Makes bindings re-read StageAlignmentValue, which now returns an empty string.
      this.OnPropertyChanged("StageAlignmentValue");
    }

    public ICommand ClearNavCamAlignmentCommand
    {
      get
      {
        if (clearNavCamAlignmentCommand == null)
        {
          clearNavCamAlignmentCommand = new RelayCommand((param) =>
          {
            this.ClearNavCamAlignment();
          });
        }

        return clearNavCamAlignmentCommand;
      }
    }

    private void ClearNavCamAlignment()
    {
      this.imageDataService.ClearNavigationImageAlignment();
      // The alignment has just been removed, so the option is disabled until a new view model
      // checks again.
      this.ClearNavCamAlignmentEnabled = false;
    }

    public bool ClearNavCamAlignmentEnabled
    {
      get
      {
        return this.clearNavCamAlignmentEnabled;
      }
      set
      {
        if (clearNavCamAlignmentEnabled != value)
        {
          clearNavCamAlignmentEnabled = value;
          OnPropertyChanged("ClearNavCamAlignmentEnabled");
        }
      }
    }

    public float StageSettleDelay
    {
      get
      {
        // Reading the delay re-enables OK, so a binding that re-reads a valid value clears an
        // earlier failed entry.
        this.OKEnabled = true;
        return xtAppSettings.StageSettleDelay;
      }
      set
      {
        // A value equal to the stored one skips both the range check and any OKEnabled change.
        if (xtAppSettings.StageSettleDelay != value)
        {
          if (value > 600 || value < 0)
          {
            // For example, 700 disables OK and throws before anything is stored, so the settings
            // keep the previous delay.
            this.OKEnabled = false;
            throw new ValidationException(string.Format("Must be between 0 and 600"));
          }

          xtAppSettings.StageSettleDelay = value;
          this.OKEnabled = true;
          OnPropertyChanged("StageSettleDelay");
        }
      }
    }

    public bool OKEnabled
    {
      get
      {
        return okEnabled;
      }
      private set
      {
        if (okEnabled != value)
        {
          okEnabled = value;
          OnPropertyChanged("OKEnabled");
        }
      }
    }

    public TimeSpan CriticalTileAcquisitionTime
    {
      get
      {
        return xtAppSettings.CriticalTileAcquisitionTime;
      }

      set
      {
        // Like the other pass-through options, this writes straight to the settings object and has
        // no range check.
        if (xtAppSettings.CriticalTileAcquisitionTime != value)
        {
          xtAppSettings.CriticalTileAcquisitionTime = value;
          OnPropertyChanged("CriticalTileAcquisitionTime");
        }
      }
    }

    public bool DisplayCriticalAcquisitionTimeWarning
    {
      get
      {
        return xtAppSettings.DisplayCriticalAcquisitionTimeWarning;
      }
      set
      {
        if (this.xtAppSettings.DisplayCriticalAcquisitionTimeWarning != value)
        {
          this.xtAppSettings.DisplayCriticalAcquisitionTimeWarning = value;
          OnPropertyChanged("DisplayCriticalAcquisitionTimeWarning");
        }
      }
    }
  }
}
