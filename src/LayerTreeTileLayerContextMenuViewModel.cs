using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Common.Manager;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Base.Types.Conversions;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  /// <summary>
  /// ViewModel for LayerTreeTileLayerContextMenu, a context menu that gets raised when a TileLayer is right-clicked in LayerListView.  
  /// </summary>
  public class LayerTreeTileLayerContextMenuViewModel : ViewModelBase
  {
    private readonly IServiceFactory serviceFactory;
    private readonly XtAppSettings xtAppSettings;
    private readonly IXtMicroscopeManager microscopeManager;
    private readonly IPluginDescriptor pluginDescriptor;
    private readonly ISelectionService selectionService;
    private readonly IDispatcherService dispatcherService;
    private readonly ISystemLockService systemLockService;
	  private readonly ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache;
    private readonly IMessageService messageService;
    private readonly IJobDirector jobDirector;
    private readonly XtTileLayerManager tileLayerManager;
    private readonly ILayersManagerService layersManagerService;
    private RelayCommand setScanRotationAlignmentCommand;
    private bool isScanRotationAlignmentAvailable = false;
	  private RelayCommand applyGridSettingsToMicroscopeCommand;
	  private RelayCommand applyMicroscopeSettingsToGridCommand;
	  private RelayCommand enqueueCommand;

    /// <summary>
    /// LayerTreeTileLayerContextMenuViewModel constructor 
    /// </summary>
    /// <param name="serviceFactory">the service factory</param>
    /// <param name="xtAppSettings">xt app settings</param>
    /// <param name="microscopeManager">microscope manager</param>
    /// <param name="tileLayerManager">tile layer manager</param>
    /// <param name="pluginDescriptor">plugin descriptor</param>
    /// <param name="tileLayerDataCache">tile layer data cache</param>
    public LayerTreeTileLayerContextMenuViewModel(IServiceFactory serviceFactory, XtAppSettings xtAppSettings, IXtMicroscopeManager microscopeManager, XtTileLayerManager tileLayerManager, IPluginDescriptor pluginDescriptor, ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache)
    {
      this.serviceFactory = serviceFactory;
      this.xtAppSettings = xtAppSettings;
      this.microscopeManager = microscopeManager;
      this.tileLayerManager = tileLayerManager;
      this.pluginDescriptor = pluginDescriptor;
      this.tileLayerDataCache = tileLayerDataCache;
      this.selectionService = serviceFactory.GetService<ISelectionService>();
      this.dispatcherService = serviceFactory.GetService<IDispatcherService>();
      this.systemLockService = serviceFactory.GetService<ISystemLockService>();
      this.jobDirector = serviceFactory.GetService<IJobDirector>();
      this.messageService = serviceFactory.GetService<IMessageService>();
      this.layersManagerService = serviceFactory.GetService<ILayersManagerService>();

      // Each subscribed event can change which commands apply, so every one funnels into the same
      // state refresh.
      this.selectionService.CurrentLayerChanged += EventHandlerUpdateState;
      this.selectionService.SelectedLayersChanged += EventHandlerUpdateState;
      this.systemLockService.IsLockedChanged += EventHandlerUpdateState;
      this.microscopeManager.IsConnectedChanged += EventHandlerUpdateState;
      // This handler takes EventArgs<bool> rather than EventArgs, so it cannot share
      // EventHandlerUpdateState and has its own wrapper.
      this.microscopeManager.CanRotateStageChanged += microscopeManager_CanRotateStageChanged;
      this.jobDirector.StateChanged += EventHandlerUpdateState;
      this.layersManagerService.TileLayerReset += EventHandlerUpdateState;
      this.layersManagerService.TileLayerResized += EventHandlerUpdateState;

      // Sets the initial enabled state of every command so the menu is correct before any event
      // has fired.
      UpdateState();
    }
    #region Event handlers
    /// <summary>
    /// event handler when microscope manager changes can rotate stage condition.
    /// Update the state of the view model
    /// </summary>
    /// <param name="sender">the object raising the event</param>
    /// <param name="e">event arguments</param>
    private void microscopeManager_CanRotateStageChanged(object sender, Base.Types.EventArgs<bool> e)
    {
      // BeginInvoke queues the refresh on the dispatcher instead of running it on the thread that
      // raised the event, and returns without waiting for it.
      dispatcherService.BeginInvoke(new Action(UpdateState));
    }

	  private void EventHandlerUpdateState(object sender, EventArgs e)
	  {
      // Same asynchronous hop as the rotation handler; several events fired together each queue
      // their own refresh.
      dispatcherService.BeginInvoke(new Action(UpdateState));
	  }
    #endregion

    /// <summary>
    /// method to update the state of the viewModel based on current conditions
    /// </summary>
    private void UpdateState()
    {
      try
      {
        // True only when the microscope is connected, the system is unlocked and no job is
        // running.
        bool isConnectedAndReady = microscopeManager.IsConnected && !systemLockService.IsLocked &&
                                   jobDirector.State == JobState.Inactive;
        bool isCurrentLayerATileLayer = selectionService.CurrentLayer is ITileLayer;
        var current = selectionService.CurrentLayer as ITileLayer;
        // The && short-circuit means CanServe is only called with a non-null tile layer.
        bool isServiceValid = isCurrentLayerATileLayer && tileLayerManager.CanServe(current);

        // Scan rotation checks need a fully acquired grid of at least 2 by 2 tiles; a 1-row or
        // 1-column grid never reaches the check.
        bool scanRotationPossible = false;
        if ((isConnectedAndReady) && (isServiceValid) && (current.AllTilesAreAcquired) && (current.Rows >= 2) && (current.Columns >= 2))
        {
              scanRotationPossible = CheckScanRotationPossible(current);
        }

        // check if commands are applicable for multiple selected layers
        if (selectionService.SelectedLayers.Count == 1 && selectionService.CurrentLayer is ITileLayer)
        {
          // The return value of this call is discarded, so it has no effect on any command state
          // below.
          tileLayerManager.CanServe((ITileLayer) selectionService.CurrentLayer);
        }
        // Short-circuits on a non-tile layer, so Permissions is only read when the current layer
        // is a tile layer.
        bool permissionsAllowed = isCurrentLayerATileLayer && selectionService.CurrentLayer.Permissions.HasFlag(LayerPermission.Editable);
        // This command is always enabled here; the menu gates it through
        // IsScanRotationAlignmentAvailable instead.
        SetScanRotationAlignmentCommand.SetCanExecute(true);
        IsScanRotationAlignmentAvailable = scanRotationPossible && CheckScanRotationAvailable(current);
        ApplyGridSettingsToMicroscopeCommand.SetCanExecute(isConnectedAndReady && isServiceValid && permissionsAllowed);
        // current is only dereferenced when isServiceValid is true, which already implies a
        // non-null tile layer. The command is disabled once any tile has been acquired.
        ApplyMicroscopeSettingsToGridCommand.SetCanExecute(isConnectedAndReady && isServiceValid && !current.HasAcquiredTiles && permissionsAllowed);
        // CanEnqueue inspects every selected layer, so this can be true for a multi-selection even
        // when the current layer alone would not qualify.
        EnqueueCommand.SetCanExecute(CanEnqueue() && permissionsAllowed);
      }
      catch (Exception ex)
      {
        // Any failure leaves the commands in their previous enabled state instead of propagating
        // into the dispatcher.
        Logging.Log.WriteException("Exception caught in LayerTreeTileLayerContextMenuViewModel.UpdateState", Logging.Level.InternalError, "LayerTreeTileLayerContextMenuViewModel", ex);
      }
    }

    private bool CheckScanRotationPossible(ITileLayer layer)
    {
      var currentLayer = selectionService.CurrentLayer as ITileLayer;
      if (currentLayer != null)
        return true;

	    return false;
    }

    /// <summary>
    /// Returns false when no tile layer is current or the cache holds no parameters for it.
    /// </summary>
    private bool CheckScanRotationAvailable(ITileLayer layer)
    {
      var currentLayer = selectionService.CurrentLayer as ITileLayer;
      if (currentLayer != null)
      {
        var parameters = tileLayerDataCache.GetParameters(currentLayer);
        if (parameters != null)
        {
          // A layer without its own beam type falls back to the microscope's current beam type, so
          // the answer can change when the beam changes.
          var beamType = parameters.BeamType != null ? parameters.BeamType.Value : microscopeManager.CurrentBeamType;
          return microscopeManager.GetStageRotationCalibrationAvailable(beamType);
        }
      }
      return false;
    }


    /// <summary>
    /// The SetScanRotationAlignment command causes the current scan rotation
    /// in the system to be recorded as the stage rotation calibration offset.
    /// This offset is used when the tile layer is stitched.
    /// </summary>
    private void SetScanRotationAlignment()
    {
      var currentLayer = selectionService.CurrentLayer as ITileLayer;
      // currentLayer may be null here; the command is always enabled, so the cache lookup must
      // tolerate that.
      var currentParameters = tileLayerDataCache.GetParameters(currentLayer);
      if (currentParameters != null)
      {
        // Uses the same beam type fallback as CheckScanRotationAvailable, so the offset is stored
        // under the beam that availability was checked for.
        var beamType = currentParameters.BeamType != null ? currentParameters.BeamType.Value : microscopeManager.CurrentBeamType;
        // The stitching offset is converted to the application type and then back to the base type
        // before it is stored.
        var currentStitchOffset = serviceFactory.GetService<IStitchingService>().GetOffset(currentLayer).ToRendarioType();
        microscopeManager.SetStageRotationCalibrationOffset(beamType, currentStitchOffset.ToBase());
      }
    }

    /// <summary>
    /// ApplyGridSettingsToMicroscopeCommand causes the grid settings in stores with the layer to be applied to
    /// the microscope.
    /// </summary>
    private void ApplyGridSettingsToMicroscope()
    {
      try
      {
        var currentLayer = selectionService.CurrentLayer as ITileLayer;
        // Passes this view model as the first argument alongside the selected layer.
        microscopeManager.ApplyTileSetDefinition(this, currentLayer);    
      }
      catch (Exception ex)
      {
        Logging.Log.WriteException("Exception caught in ApplyGridSettingsToMicroscope.", Logging.Level.InternalError, "LayerTreeTileLayerContextMenuViewModel", ex);
        // The exception text is shown to the user verbatim as the dialog body.
        messageService.ShowMessage(ex.Message, "Unable to apply grid settings.", ShowMessageButtons.Ok, ShowMessageImage.Error);
      }
    }

    /// <summary>
    /// ApplyMicroscopeSettingsToGridCommand causes the microscope settings to be applied to the selected grid
    /// </summary>
    private void ApplyMicroscopeSettingsToGrid()
    {
      try
      {
        var currentLayer = selectionService.CurrentLayer as ITileLayer;
        microscopeManager.ApplyMicroscopeSettings(currentLayer);
      }
      catch (Exception ex)
      {
        Logging.Log.WriteException("Exception caught in ApplyMicroscopeSettingsToGrid.", Logging.Level.InternalError, "LayerTreeTileLayerContextMenuViewModel", ex);
        messageService.ShowMessage(ex.Message, "Unable to apply microscope settings.", ShowMessageButtons.Ok, ShowMessageImage.Error);
      }
    }

    #region Commands
    /// <summary>
    /// SetScanRotationAlignmentCommand command
    /// </summary>
    public RelayCommand SetScanRotationAlignmentCommand { get { return setScanRotationAlignmentCommand ?? (setScanRotationAlignmentCommand = new RelayCommand(param => SetScanRotationAlignment())); } }

    /// <summary>
    /// SetScanRotationAlignmentCommand is enabled/disabled based on this property
    /// </summary>
    public bool IsScanRotationAlignmentAvailable
    {
      get
      {
        return this.isScanRotationAlignmentAvailable;
      }

      set
      {
        // Raises PropertyChanged only on an actual change, so repeated refreshes with the same
        // result do not notify bindings.
        if (this.isScanRotationAlignmentAvailable != value)
        {
          this.isScanRotationAlignmentAvailable = value;
          OnPropertyChanged("IsScanRotationAlignmentAvailable");
        }
      }
    }

    /// <summary>
    /// ApplyGridSettingsToMicroscopeCommand 
    /// </summary>
    public RelayCommand ApplyGridSettingsToMicroscopeCommand { get { return applyGridSettingsToMicroscopeCommand ?? (applyGridSettingsToMicroscopeCommand = new RelayCommand(param => ApplyGridSettingsToMicroscope())); } }

    /// <summary>
    /// ApplyMicroscopeSettingsToGridCommand
    /// </summary>
    public RelayCommand ApplyMicroscopeSettingsToGridCommand { get { return applyMicroscopeSettingsToGridCommand ?? (applyMicroscopeSettingsToGridCommand = new RelayCommand(param => ApplyMicroscopeSettingsToGrid())); } }

	  /// <summary>
    /// EnqueueCommand
    /// </summary>
	  public RelayCommand EnqueueCommand { get { return enqueueCommand ?? (enqueueCommand = new RelayCommand(param => Enqueue())); } }

    /// <summary>
    /// Enqueue the Tile Layers for Acquisition
    /// </summary>
    private void Enqueue()
    {
      IList<ILayer> selectedLayers = selectionService.SelectedLayers;

      foreach (var selectedLayer in selectedLayers)
      {
        var selectedTileLayer = selectedLayer as ITileLayer;
        if (selectedTileLayer != null)
        {
          Enqueue(selectedTileLayer);
        }
      }

      // Disabled straight away after queuing; the next state refresh re-enables it only if the
      // selection still qualifies.
      EnqueueCommand.SetCanExecute(false);
    }

    /// <summary>
    /// Enqueue a particular tile layer for acquisition.
    /// </summary>
    /// <param name="tileLayer">tile layer to enqueue</param>
    private void Enqueue(ITileLayer tileLayer)
    {
      var newJob = new XtTileSetAcquistionJob();
      newJob.TileLayerGuid = tileLayer.Guid;
      newJob.DisplayName = string.Format("Acquire {0}", tileLayer.DisplayName);

      // Get the amount of layer data needed.  Note, the layer data space needed probably needs to be generalized for ILayer.
      var layersManagerService = serviceFactory.GetService<ILayersManagerService>();
      var asyncDataSize = new AsyncValue<LayerDataSize>();
      layersManagerService.CalculateLayerDataSize(tileLayer, asyncDataSize);
      // Blocks the calling thread until the size calculation finishes, so queuing several layers
      // waits for each size in turn.
      var layerDataSize = asyncDataSize.WaitForValue();

      // Only the part not yet acquired is counted, e.g. a total of 500 with 200 acquired needs
      // 300.
      newJob.DataSpaceNeeded = layerDataSize.Total - layerDataSize.Acquired;

      jobDirector.QueueJob(newJob);
    }

    /// <summary>
    /// CanEnqueue returns true if the tile layers selected for acquisition are valid
    /// </summary>
    /// <returns>value indicating whether they are valid</returns>
    public bool CanEnqueue()
    {
      IList<ILayer> selectedLayers = selectionService.SelectedLayers;

      // An empty selection can never be queued.
      if (selectedLayers.Count > 0)
      {
        foreach (var selectedLayer in selectedLayers)
        {
          var tileLayer = selectedLayer as ITileLayer;
          // A single non-tile, MIP or unqueueable layer disables queuing for the whole selection.
          if (tileLayer != null && !tileLayer.IsMIPLayer && CanBeQueued(tileLayer)) //mip layers might not be intuitive as to why they don't work directly
          {
            // We've passed one layer check for the next
            continue;
          }
          else
          {
            // Selected layer did not qualify
            return false;
          }
        }
        // everything checked out to can queue
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Used to check whether the tile layer can be queued
    /// </summary>
    /// <param name="layer">layer to check for queueability</param>
    /// <returns>returns whether the layer can be queued</returns>
    public bool CanBeQueued(ITileLayer layer)
    {
      string errorString;

      // The error text from the manager is discarded; only the yes/no answer is used.
      return (tileLayerManager.CanBeQueued(layer, out errorString) && (!IsQueued(layer)));
    }

    /// <summary>
    /// Used to check if a job to take sequential images is already
    /// queued or is currently underway.
    /// </summary>
    /// <param name="layer">Layer to check for queued jobs</param>
    public bool IsQueued(ITileLayer layer)
    {
      // Matches jobs by layer Guid, so a layer already queued once is never queued again while its
      // job stays in the list.
      bool isQueued = false;

      // find all jobs of the correct type
      foreach (var job in jobDirector.QueuedJobs) 
      {
        // only worry about XtTileSetAcquisitionJobs
        if (job is XtTileSetAcquistionJob && ((XtTileSetAcquistionJob)job).TileLayerGuid == layer.Guid)
        {
          isQueued = true;
          break;
        }
      }

      return isQueued;
    }
    #endregion
  }

}
