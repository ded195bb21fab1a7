/*
 * Mirrors the scan settings of the manager's current beam as bindable properties: scan resolution,
 * dwell time, frame count, scan interlacing and line integration, together with the lists and
 * limits that bound them. The constructor subscribes to the lock service and to the manager's
 * per-beam change events, then calls Update to load every value for the current beam; a beam
 * switch calls Update again. Incoming value events are applied only when their beam matches
 * CurrentBeamType. Setters of editable values check limits where they exist, store the value and
 * queue a write to the manager only when it differs from what the manager reports, so values that
 * come from the manager are not written back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  public class XtMicroscopeControlsViewModel : ViewModelBase
  {
    private readonly IXtMicroscopeManager xtMicroscopeManager;
    private readonly ISystemLockService systemLockService;
    private BeamType currentBeamType;
    private ScanResolution scanResolution;
    private IList<ScanResolution> availableScanResolutions;
    private Dwell dwell;
    private IList<Dwell> dwellList;
    private Limits<Dwell> dwellLimits;
    private int lineIntegration;
    private Limits<int> lineIntegrationLimits;
    private bool lineIntegrationEnabled;
    private int scanInterlacing;
    private bool scanInterlacingEnabled;
    private Limits<int> scanInterlacingLimits;
    private bool isEditable;
    private bool isVisible;
    private uint numberOfFrames;
    private IList<uint> numberOfFramesList;
    private bool openTestPanelEnabled;
    private RelayCommand openTestPanelCommand;

    public object CurrentLayer { get; set; }

    public XtMicroscopeControlsViewModel(IXtMicroscopeManager xtMicroscopeManager, IServiceFactory serviceFactory)
    {
      // Both services must be assigned before Update runs, because Update reads
      // systemLockService.IsLocked and every manager getter.
      systemLockService = serviceFactory.GetService<ISystemLockService>();
      this.xtMicroscopeManager = xtMicroscopeManager;

      systemLockService.IsLockedChanged += systemLockService_IsLockedChanged;
      xtMicroscopeManager.CurrentBeamTypeChanged += xtMicroscopeManager_CurrentBeamTypeChanged;
      xtMicroscopeManager.ScanResolutionChanged += xtMicroscopeManager_ScanResolutionChanged;
      xtMicroscopeManager.ScanInterlacingChanged += xtMicroscopeManager_ScanInterlacingChanged;
      xtMicroscopeManager.LineIntegrationChanged += xtMicroscopeManager_LineIntegrationChanged;
      xtMicroscopeManager.DwellTimeChanged += xtMicroscopeManager_DwellTimeChanged;
      xtMicroscopeManager.NumberOfFramesChanged += xtMicroscopeManager_NumberOfFramesChanged;

      // Loads the full state for the current beam; the panel then starts hidden whatever the beam
      // state is, and Update never changes IsVisible.
      Update();
      IsVisible = false;
    }

    void xtMicroscopeManager_NumberOfFramesChanged(object sender, BeamPropertyChangedEventArgs<int> e)
    {
      // Events for any other beam are ignored. Assigning the new value goes through the public
      // setter, which finds it equal to the manager's value and queues no write.
      if (CurrentBeamType == e.BeamType)
      {
        NumberOfFrames = (uint)e.Data;
      }
    }

    void xtMicroscopeManager_DwellTimeChanged(object sender, BeamPropertyChangedEventArgs<Dwell> e)
    {
      if (CurrentBeamType == e.BeamType)
      {
        Dwell = e.Data;
      }
    }

    void xtMicroscopeManager_LineIntegrationChanged(object sender, BeamPropertyChangedEventArgs<int> e)
    {
      if (CurrentBeamType == e.BeamType)
      {
        LineIntegration = e.Data;
      }
    }

    void xtMicroscopeManager_ScanInterlacingChanged(object sender, BeamPropertyChangedEventArgs<int> e)
    {
      if (CurrentBeamType == e.BeamType)
      {
        ScanInterlacing = e.Data;
      }
    }

    void xtMicroscopeManager_ScanResolutionChanged(object sender, BeamPropertyChangedEventArgs<ScanResolution> e)
    {
      if (CurrentBeamType == e.BeamType)
      {
        ScanResolution = e.Data;
      }
    }

    private void systemLockService_IsLockedChanged(object sender, EventArgs e)
    {
      // Editing is allowed only while the system is unlocked; Update applies the same rule on each
      // beam switch.
      IsEditable = !systemLockService.IsLocked;
    }

    private void xtMicroscopeManager_CurrentBeamTypeChanged(object sender, EventArgs e)
    {
      Update();
    }

    /// <summary>
    /// The order of steps matters. CurrentBeamType is set first because every setter compares
    /// against the manager's value for that beam. Each limit is loaded before its value, because
    /// the Dwell, ScanInterlacing and LineIntegration setters throw when the value lies outside the
    /// stored limits, so a valid value for the new beam checked against the old beam's limits would
    /// throw.
    /// </summary>
    private void Update()
    {
      CurrentBeamType = xtMicroscopeManager.CurrentBeamType;
      IsEditable = !systemLockService.IsLocked;

      AvailableScanResolutions = xtMicroscopeManager.GetAvailableLiveResolutions(CurrentBeamType);
      ScanResolution = xtMicroscopeManager.GetScanResolution(CurrentBeamType);

      DwellLimits = xtMicroscopeManager.GetDwellTimeLimits(CurrentBeamType);
      DwellList = xtMicroscopeManager.GetDwellTimeList(CurrentBeamType);
      Dwell = xtMicroscopeManager.GetDwellTime(CurrentBeamType);

      NumberOfFrames = xtMicroscopeManager.GetNumberOfFrames(CurrentBeamType);
      NumberOfFramesList = xtMicroscopeManager.GetNumberOfFramesList(CurrentBeamType);

      ScanInterlacingEnabled = xtMicroscopeManager.GetScanInterlacingSupported(CurrentBeamType);
      // When the beam does not support interlacing, ScanInterlacingLimits and ScanInterlacing keep
      // the previous beam's values.
      if (ScanInterlacingEnabled)
      {
        ScanInterlacingLimits = xtMicroscopeManager.GetScanInterlacingLimits(CurrentBeamType);
        ScanInterlacing = xtMicroscopeManager.GetScanInterlacing(CurrentBeamType);
      }

      LineIntegrationEnabled = xtMicroscopeManager.GetLineIntegrationSupported(CurrentBeamType);
      // Same rule as interlacing: unsupported line integration leaves the old limits and value in
      // place.
      if (LineIntegrationEnabled)
      {
        LineIntegrationLimits = xtMicroscopeManager.GetLineIntegrationLimits(CurrentBeamType);
        LineIntegration = xtMicroscopeManager.GetLineIntegration(CurrentBeamType);
      }
    }

    public BeamType CurrentBeamType
    {
      get
      {
        return currentBeamType;
      }

      private set
      {
        if (currentBeamType != value)
        {
          currentBeamType = value;
          OnPropertyChanged("CurrentBeamType");
        }
      }
    }

    public ScanResolution ScanResolution
    {
      get
      {
        return scanResolution;
      }

      set
      {
        // Compared with Equals, so notification and any write happen only when the resolution
        // really changes.
        if (!scanResolution.Equals(value))
        {
          scanResolution = value;
          if (!scanResolution.Equals(xtMicroscopeManager.GetScanResolution(CurrentBeamType)))
          {
            // The write runs on a pool thread so the UI does not wait on the instrument. The
            // value and the beam are captured when queued, as in the other setters, so a later
            // edit or beam switch cannot change what is sent.
            ThreadPool.QueueUserWorkItem(param => xtMicroscopeManager.SetScanResolution((BeamType)param, value), CurrentBeamType);
          }

          OnPropertyChanged("ScanResolution");
        }
      }
    }

    public IList<ScanResolution> AvailableScanResolutions
    {
      get
      {
        return availableScanResolutions;
      }

      private set
      {
        if (availableScanResolutions != value)
        {
          availableScanResolutions = value;
          OnPropertyChanged("AvailableScanResolutions");
        }
      }
    }

    public Dwell Dwell
    {
      get
      {
        return dwell;
      }
      set
      {
        if (dwell != value)
        {
          // An out-of-range value throws before the field changes, so the old dwell stays in
          // place; with limits Min 100 and Max 1000, a value of 2000 is rejected with "Must be
          // between 100 and 1000".
          if (value > dwellLimits.Max || value < dwellLimits.Min)
          {
            throw new ValidationException(string.Format("Must be between {0} and {1}", dwellLimits.Min, dwellLimits.Max));
          }

          dwell = value;
          if (!dwell.Equals(xtMicroscopeManager.GetDwellTime(CurrentBeamType)))
          {
            // The beam is passed as the work item's state and the value is captured by the lambda,
            // as in the ScanResolution setter.
            ThreadPool.QueueUserWorkItem(param => xtMicroscopeManager.SetDwellTime((BeamType)param, value), CurrentBeamType);
          }
          OnPropertyChanged("Dwell");
        }
      }
    }

    public IList<Dwell> DwellList
    {
      get
      {
        return dwellList;
      }

      private set
      {
        if (dwellList != value)
        {
          dwellList = value;
          OnPropertyChanged("DwellList");
        }
      }
    }

    public Limits<Dwell> DwellLimits
    {
      get
      {
        return dwellLimits;
      }

      private set
      {
        // Limits are compared with Equals, so reloading the same limits for a beam raises no
        // notification.
        if (!dwellLimits.Equals(value))
        {
          dwellLimits = value;
          OnPropertyChanged("DwellLimits");
        }
      }
    }

    public int LineIntegration
    {
      get
      {
        return lineIntegration;
      }

      set
      {
        if (lineIntegration != value)
        {
          // The check uses LineIntegrationLimits as currently stored, which Update refreshes only
          // when the beam supports line integration.
          if (value > lineIntegrationLimits.Max || value < lineIntegrationLimits.Min)
          {
            throw new ValidationException(string.Format("Must be between {0} and {1}", lineIntegrationLimits.Min, lineIntegrationLimits.Max));
          }

          lineIntegration = value;
          if (!lineIntegration.Equals(xtMicroscopeManager.GetLineIntegration(CurrentBeamType)))
          {
            ThreadPool.QueueUserWorkItem(param => xtMicroscopeManager.SetLineIntegration((BeamType)param, value), CurrentBeamType);
          }
          OnPropertyChanged("LineIntegration");
        }
      }
    }

    public Limits<int> LineIntegrationLimits
    {
      get
      {
        return lineIntegrationLimits;
      }

      private set
      {
        if (!lineIntegrationLimits.Equals(value))
        {
          lineIntegrationLimits = value;
          OnPropertyChanged("LineIntegrationLimits");
        }
      }
    }

    public bool LineIntegrationEnabled
    {
      get
      {
        return lineIntegrationEnabled;
      }

      private set
      {
        if (lineIntegrationEnabled != value)
        {
          lineIntegrationEnabled = value;
          OnPropertyChanged("LineIntegrationEnabled");
        }
      }
    }

    public int ScanInterlacing
    {
      get
      {
        return scanInterlacing;
      }
      set
      {
        if (scanInterlacing != value)
        {
          // Same check as LineIntegration; a rejected value leaves scanInterlacing and the manager
          // unchanged.
          if (value > scanInterlacingLimits.Max || value < scanInterlacingLimits.Min)
          {
            throw new ValidationException(string.Format("Must be between {0} and {1}", scanInterlacingLimits.Min, scanInterlacingLimits.Max));
          }

          scanInterlacing = value;
          if (!scanInterlacing.Equals(xtMicroscopeManager.GetScanInterlacing(CurrentBeamType)))
          {
            ThreadPool.QueueUserWorkItem(param => xtMicroscopeManager.SetScanInterlacing((BeamType)param, value), CurrentBeamType);
          }

          OnPropertyChanged("ScanInterlacing");
        }
      }
    }

    public bool ScanInterlacingEnabled
    {
      get
      {
        return scanInterlacingEnabled;
      }

      private set
      {
        if (scanInterlacingEnabled != value)
        {
          scanInterlacingEnabled = value;
          OnPropertyChanged("ScanInterlacingEnabled");
        }
      }
    }

    public Limits<int> ScanInterlacingLimits
    {
      get
      {
        return scanInterlacingLimits;
      }

      private set
      {
        if (!scanInterlacingLimits.Equals(value))
        {
          scanInterlacingLimits = value;
          OnPropertyChanged("ScanInterlacingLimits");
        }
      }
    }

    public bool IsEditable
    {
      get
      {
        return isEditable;
      }

      private set
      {
        if (isEditable != value)
        {
          isEditable = value;
          OnPropertyChanged("IsEditable");
        }
      }
    }

    public bool IsVisible
    {
      get
      {
        return isVisible;
      }

      set
      {
        if (isVisible != value)
        {
          isVisible = value;
          OnPropertyChanged("IsVisible");
        }
      }
    }

    public uint NumberOfFrames
    {
      get
      {
        return numberOfFrames;
      }

      set
      {
        // Unlike Dwell, no range check is made here: any uint is stored and, if it differs from
        // the manager's value, sent.
        if (numberOfFrames != value)
        {
          numberOfFrames = value;
          if (!numberOfFrames.Equals(xtMicroscopeManager.GetNumberOfFrames(CurrentBeamType)))
          {
            ThreadPool.QueueUserWorkItem(param => xtMicroscopeManager.SetNumberOfFrames((BeamType)param, value), CurrentBeamType);
          }

          OnPropertyChanged("NumberOfFrames");
        }
      }
    }

    public IList<uint> NumberOfFramesList
    {
      get
      {
        return numberOfFramesList;
      }
      set
      {
        if (numberOfFramesList != value)
        {
          numberOfFramesList = value;
          OnPropertyChanged("NumberOfFramesList");
        }
      }
    }

    public bool OpenTestPanelEnabled
    {
      get
      {
        return openTestPanelEnabled;
      }

      set
      {
        if (openTestPanelEnabled != value)
        {
          openTestPanelEnabled = value;
          OnPropertyChanged("OpenTestPanelEnabled");
        }
      }
    }

    public ICommand OpenTestPanelCommand
    {
      get
      {
        if (openTestPanelCommand == null)
        {
          openTestPanelCommand = new RelayCommand((param) =>
          {
            OpenTestPanel();
          });
        }

        return openTestPanelCommand;
      }
    }

    private void OpenTestPanel()
    {
      // Copies the delegate to a local, so an unsubscribe between the null check and the call
      // cannot leave a null handler to invoke.
      var handler = this.OpenTestPanelRequest;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Raised with EventArgs.Empty through OpenTestPanelCommand; with no subscribers the command
    /// does nothing.
    /// </summary>
    public event EventHandler OpenTestPanelRequest;
  }
}
