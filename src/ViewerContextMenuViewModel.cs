/*
 * Drives the viewer's context menu for preview and subtiling actions. The constructor pulls
 * services from the factory and subscribes to selection, lock, connection, Hfw-limit, beam-type
 * and job-state events. Each of those events queues UpdateState on the dispatcher, which
 * recomputes command availability, menu visibility and the preset Hfw options that fit the
 * microscope's limits. The preview commands build XtPreviewJob or XtPreviewTileJob objects and
 * hand them to the job director with PreemptJob; any failure is logged and reported through the
 * message service. SubTile instead creates a new count-by-count tile layer centered on the single
 * selected tile and copies the parent layer's acquisition parameters into it.
 */
namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using Common.ViewModels;
  using Rendario.Applications.Common.TilingMath;
  using Rendario.Applications.SAL;
  using Rendario.Applications.Perseus.Base.Interfaces;
  using Rendario.Applications.Perseus.Base.Types.Conversions;
  using Rendario.Applications.Perseus.Common.Manager;
  using Rendario.Applications.Perseus.Plugin.Interfaces;
  using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
  using Rendario.Applications.Perseus.Plugin.XT.Manager;
  using Rendario.Logging;
  using Rendario.Types;
  using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;
  using Position = Rendario.Applications.Perseus.Base.Types.Position;

  public class ViewerContextMenuViewModel : ViewModelBase
  {
    private readonly IServiceFactory serviceFactory;
    private readonly XtAppSettings xtAppSettings;
    private readonly IXtMicroscopeManager microscopeManager;
    private readonly IPluginDescriptor pluginDescriptor;

    private readonly ISelectionService selectionService;
    private readonly IDispatcherService dispatcherService;
    private readonly ISystemLockService systemLockService;
    private readonly IJobDirector jobDirector;
    private readonly ITileLayerManager xtTileLayerManager;
    private readonly ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache;
    private readonly IApplicationService applicationService;

    /// <summary>
    /// Fixed list of seven preset Hfw options from 2 to 1000 micrometers, built once in the
    /// constructor; UpdateAvailableHfws filters it into previewAvailableHfws.
    /// </summary>
    private PreviewHereOptionViewModel[] presetHfws;
    /// <summary>
    /// Replaced rather than mutated on every UpdateAvailableHfws call, so bindings receive a new
    /// list object after the PropertyChanged notification.
    /// </summary>
    private List<PreviewHereOptionViewModel> previewAvailableHfws = new List<PreviewHereOptionViewModel>();

    public ViewerContextMenuViewModel(IServiceFactory serviceFactory, XtAppSettings xtAppSettings, IXtMicroscopeManager microscopeManager, IPluginDescriptor pluginDescriptor, ITileLayerManager xtTileLayerManager, ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache)
    {
      this.serviceFactory = serviceFactory;
      this.xtAppSettings = xtAppSettings;
      this.microscopeManager = microscopeManager;
      this.pluginDescriptor = pluginDescriptor;
      this.xtTileLayerManager = xtTileLayerManager;
      this.tileLayerDataCache = tileLayerDataCache;

      // These services are resolved once and kept for the object's lifetime; UpdateState reads
      // selection, lock, job and application state from them.
      this.selectionService = serviceFactory.GetService<ISelectionService>();
      this.dispatcherService = serviceFactory.GetService<IDispatcherService>();
      this.systemLockService = serviceFactory.GetService<ISystemLockService>();
      this.jobDirector = serviceFactory.GetService<IJobDirector>();
      this.applicationService = serviceFactory.GetService<IApplicationService>();

      // All seven events go to the same handler, so a change in selection, lock, connection, Hfw
      // limits, beam type or job state triggers a full UpdateState.
      this.selectionService.CurrentLayerChanged += this.EventHandlerUpdateState;
      this.selectionService.SelectedTilesChanged += this.EventHandlerUpdateState;
      this.systemLockService.IsLockedChanged += this.EventHandlerUpdateState;
      this.microscopeManager.IsConnectedChanged += this.EventHandlerUpdateState;
      this.microscopeManager.HfwLimitsChanged += this.EventHandlerUpdateState;
      this.microscopeManager.CurrentBeamTypeChanged += this.EventHandlerUpdateState;
      this.jobDirector.StateChanged += this.EventHandlerUpdateState;

      this.presetHfws = new PreviewHereOptionViewModel[]
      {
        new PreviewHereOptionViewModel(new Length(2.0, LinearUnit.Micrometers), this),
        new PreviewHereOptionViewModel(new Length(10.0, LinearUnit.Micrometers), this),
        new PreviewHereOptionViewModel(new Length(50.0, LinearUnit.Micrometers), this),
        new PreviewHereOptionViewModel(new Length(100.0, LinearUnit.Micrometers), this),
        new PreviewHereOptionViewModel(new Length(200.0, LinearUnit.Micrometers), this),
        new PreviewHereOptionViewModel(new Length(500.0, LinearUnit.Micrometers), this),
        new PreviewHereOptionViewModel(new Length(1000.0, LinearUnit.Micrometers), this)
      };

      // With a microscope manager, Hfw-based preview follows its PreviewHereWithHfwSupported flag;
      // without one, every preview-here option starts disabled.
      if (microscopeManager != null)
      {
        this.PreviewHereWithHfwEnabled = this.microscopeManager.PreviewHereWithHfwSupported;
        this.PreviewWithHFWEnabled = this.PreviewHereWithHfwEnabled;
        this.PreviewHereSingleItemEnabled = true;
      }
      else
      {
        this.PreviewHereWithHfwEnabled = false;
        this.PreviewWithHFWEnabled = false;
        this.PreviewHereSingleItemEnabled = false;
      }

      // Called last because UpdateAvailableHfws iterates presetHfws, which is only assigned above;
      // this computes the initial state before any event has fired.
      this.UpdateState();
    }

    /// <summary>
    /// Does not run UpdateState directly but queues it with BeginInvoke, so the handler returns at
    /// once and the recomputation runs on the dispatcher's thread.
    /// </summary>
    private void EventHandlerUpdateState(object sender, EventArgs e)
    {
      this.dispatcherService
        .BeginInvoke(new Action(this.UpdateState));
    }

    /// <summary>
    /// Recomputes everything from the current service state rather than from the event that fired,
    /// so it gives the same result whichever event triggered it.
    /// </summary>
    private void UpdateState()
    {
      // Ready means connected, not locked, no active job and an open project. PreviewHere needs
      // only this; the tile-based commands also need a tile layer to be selected.
      var isConnectedAndReady = this.microscopeManager.IsConnected &&
                                !this.systemLockService.IsLocked &&
                                this.jobDirector.State == JobState.Inactive &&
                                this.applicationService.CurrentProject != null;

      var selectedIsTileLayer = this.selectionService.CurrentLayer is ITileLayer;
      var singleTile = this.selectionService.SelectedTiles.Count == 1;
      var multipleTiles = this.selectionService.SelectedTiles.Count > 1;
      var canServe = isConnectedAndReady && selectedIsTileLayer;
      var tileLayer = this.selectionService.CurrentLayer as ITileLayer;

      this.PreviewHereCommand.SetCanExecute(isConnectedAndReady);
      this.PreviewWithHFWEnabled = isConnectedAndReady && this.PreviewHereWithHfwEnabled;
      this.PreviewCornersCommand.SetCanExecute(canServe);
      this.PreviewEdgesCommand.SetCanExecute(canServe);
      // Also needs at least one selected tile; the two flags together amount to Count >= 1.
      this.PreviewTilesCommand.SetCanExecute(canServe && (multipleTiles || singleTile));

      // Always shown; whether preview-here is available is controlled only through
      // PreviewHereCommand's CanExecute.
      this.PreviewHereVisible = true;

      // Visibility is decided apart from enablement: each entry is shown only if the job director
      // can serve a job built from the current selection. The job passed may be null when no tile
      // layer is current or no selected tile belongs to it.
      var job = this.CreatePreviewCornersJob();
      this.PreviewCornersVisible = this.jobDirector.CanServeJob(job);

      job = this.CreatePreviewEdgesJob();
      this.PreviewEdgesVisible = this.jobDirector.CanServeJob(job);

      job = this.CreatePreviewTileJob();
      this.PreviewTilesVisible = this.jobDirector.CanServeJob(job);

      // Subtiling needs exactly one selected tile on a tile layer that the XT tile layer manager
      // can serve; the && chain stops before CanServe when the manager is null.
      this.SubTileEnabled = selectedIsTileLayer && singleTile &&
        this.xtTileLayerManager != null &&
        this.xtTileLayerManager.CanServe(tileLayer);
      this.SubTileCommand.SetCanExecute(this.SubTileEnabled);

      // Runs on every state update, so a change in Hfw limits or beam type refreshes the offered
      // presets.
      this.UpdateAvailableHfws();

    }

    /// <summary>
    /// Keeps only the presets inside the inclusive Hfw limits of the current beam type, in
    /// presetHfws order with the smallest first. For example, limits of 5 to 600 micrometers keep
    /// 10, 50, 100, 200 and 500 and drop 2 and 1000.
    /// </summary>
    private void UpdateAvailableHfws()
    {
      var range = this.microscopeManager.GetHfwLimits(this.microscopeManager.CurrentBeamType);
      var minHfw = range.Min;
      var maxHfw = range.Max;
      this.previewAvailableHfws = new List<PreviewHereOptionViewModel>();
      foreach (var option in this.presetHfws)
      {
        if (option.Length <= maxHfw &&
            option.Length >= minHfw)
        {
          this.previewAvailableHfws.Add(option);
        }
      }
      // Raised on every call, even when the filtered content is unchanged, because a new list
      // object has been assigned.
      this.OnPropertyChanged("PreviewAvailableHfws");
    }

    /// <summary>
    /// This command is used to initiate subtiling for a tile layer. 
    /// </summary>
    /// <param name="count">count is the number of rows and columns of the new subtiling layer.</param>
    public void SubTile(uint count)
    {
      // Does nothing unless the current layer is a tile layer that has a parent group and exactly
      // one tile is selected.
      ITileLayer currentLayer = this.selectionService.CurrentLayer as ITileLayer;
      ILayersManagerService layerManager = this.serviceFactory.GetService<ILayersManagerService>();

      //Can subtiling be done only for a tile layer
      if (currentLayer != null)
      {
        //find the group the subtiling tile layer will be added to.
        ILayerGroup layerGroup = layerManager.FindParent(currentLayer.Guid);

        if (layerGroup != null)
        {
          //We would not allow a subtiling to be initiated for more than one tile selected at a time
          IList<ITile> selectedTiles = this.selectionService.SelectedTiles;

          if (selectedTiles.Count == 1)
          {
            ITile firstTile = selectedTiles[0];

            // Naming example: a parent layer "Grid" with the selected tile at column 2, row 1
            // gives "Grid (2,1)".
            string subtilingLayerName = string.Format("{0} ({1},{2})", currentLayer.DisplayName, firstTile.Column, firstTile.Row);

            //create a stage positioning to find the tile position for calculating the origin of the new layer.
            StagePositioning stagePositioning = new StagePositioning(currentLayer.Origin.ToPointLength(), currentLayer.Columns, currentLayer.Rows, currentLayer.TileHfw.ToRendarioType(), currentLayer.TileVfw.ToRendarioType(), currentLayer.HorizontalOverlap.ToRendarioPercentage(), currentLayer.VerticalOverlap.ToRendarioPercentage());

            //The origin of the subtiling is derived from the first tile clicked on the parent layer.
            Rendario.Types.RectangleLength tileSelectedRectLength = stagePositioning.GetRect((uint)firstTile.Row, (uint)firstTile.Column);

            //Calculate the tilesize of the new layer based on user parameter
            BaseLength tileSize = StagePositioning.GetTileSize(count, tileSelectedRectLength.Width, currentLayer.HorizontalOverlap.ToRendarioPercentage()).ToBase();

            // The new layer is positioned at the center of the selected tile
            Position position = new Position(BaseLength.FromMeters(tileSelectedRectLength.X.RawValue + (tileSelectedRectLength.Width.RawValue / 2)), BaseLength.FromMeters(tileSelectedRectLength.Y.RawValue - (tileSelectedRectLength.Height.RawValue / 2)), currentLayer.Origin.Z, currentLayer.Origin.R);
            
            // Created in the parent's group with the parent's Z and R, count columns and rows, and
            // the tileSize that StagePositioning.GetTileSize derived from count, the selected
            // tile's width and the parent's horizontal overlap. The center is the tile rect's X
            // plus half its width and its Y minus half its height.
            ITileLayer tileLayer = layerManager.CreateNewTileLayer(subtilingLayerName, layerGroup, position, position.R.Value, count, count, tileSize, this.xtTileLayerManager);

            // assign new number of rows and Columns to the layer, so that the layer displays the new number of tiles on the UI.
            tileLayer.Rows = count;
            // TileHfw is set to the same computed size that was passed to CreateNewTileLayer.
            tileLayer.Columns = count;
            tileLayer.TileHfw = tileSize;

            // get the acquisition parameters of the current layer.
            XtAcquisitionParameters currentLayerAcquisitionParameters = this.tileLayerDataCache.GetOrCreateParameters(currentLayer);

            // get the acquisition parameters of the subtile layer.
            XtAcquisitionParameters subTileLayerAcquisitionParameters = this.tileLayerDataCache.GetOrCreateParameters(tileLayer);

            // set the acquisition parameters of the subtile layer based on the current layers acquisition parameters.
            subTileLayerAcquisitionParameters.CopyFrom(currentLayerAcquisitionParameters);

            // Need to mark all the tiles in the subtile layer as queued.
            for (int currentRow = 0; currentRow < tileLayer.Rows; currentRow++)
            {
              // Tiles is indexed column first, then row.
              for (int currentColumn = 0; currentColumn < tileLayer.Columns; currentColumn++)
              {
                tileLayer.Tiles[currentColumn, currentRow].Queued = true;
              }
            }

            // Refresh the current selected layer in the viewer.
            this.selectionService.SelectLayer(tileLayer);
          }
        }
      }
    }

    /// <summary>
    /// Command to preview the selected Tile(s).
    /// </summary>
    public void PreviewTile()
    {
      // Any exception from building or preempting the job is logged and shown as an error message
      // instead of leaving the command.
      try
      {
        var job = this.CreatePreviewTileJob();
        this.jobDirector.PreemptJob(job);
      }
      catch (System.Exception ex)
      {
        Log.WriteException(
          "Error Grabbing Preview image",
          "InternalError",
          "ViewContextMenuViewModel",
          ex);

        this.serviceFactory.GetService<IMessageService>().ShowMessage(
          "Cannot grab preview image",
          "Error grabbing",
          ShowMessageButtons.Ok,
          ShowMessageImage.Error);
      }
    }

    /// <summary>
    /// Builds a tile job only from the selected tiles whose TileLayerGuid matches the current tile
    /// layer, so tiles selected on other layers are dropped. It returns null when no tile layer is
    /// current or none of the selected tiles belong to it. Each tile becomes a Point with X as the
    /// column and Y as the row.
    /// </summary>
    private IJob CreatePreviewTileJob()
    {
      var tileLayer = this.selectionService.CurrentLayer as ITileLayer;
      if (tileLayer == null)
      {
        return null;
      }
      var tiles = this.selectionService.SelectedTiles;
      var tileList = new List<System.Drawing.Point>(tiles.Count);
      foreach (var tile in tiles)
      {
        if (tile.TileLayerGuid == tileLayer.Guid)
        {
          tileList.Add(new System.Drawing.Point(tile.Column, tile.Row));
        }
      }

      if (tileList.Count == 0)
      {
        return null;
      }

      return new XtPreviewTileJob
      {
        TileLayerGuid = tileLayer.Guid,
        Tiles = tileList,
        DisplayName = "Preview " + tileLayer.DisplayName
      };
    }

    /// <summary>
    /// hfw comes from a preset option. When it is null, the Hfw parsed from the parameter string is
    /// used instead, and that is itself null if the string had no third field.
    /// </summary>
    public void PreviewHere(
      string param,
      Length hfw = null)
    {
      try
      {
        var paramParsed = PreviewCommandParameters.Parse(param);

        var acquisitionParameters = new XtAcquisitionParameters();
        // If Parse returns null, stagePosition stays null and reading Value below throws
        // InvalidOperationException, which the catch block logs and reports like any other
        // failure.
        Position? stagePosition = null;

        if (paramParsed != null)
        {
          acquisitionParameters.Hfw = hfw ?? paramParsed.Hfw;

          // Click coordinates are taken as meters, and R is set to null explicitly.
          stagePosition = new Position(
            BaseLength.FromMeters(paramParsed.MouseClickLocation.X),
            BaseLength.FromMeters(paramParsed.MouseClickLocation.Y))
          {
            R = null
          };
        }

        var job = new XtPreviewJob
        {
          AcquisitionParameters = acquisitionParameters,
          StagePosition = stagePosition.Value
        };

        this.jobDirector.PreemptJob(job);
      }
      catch (System.Exception ex)
      {
        Log.WriteException(
          "Error Grabbing Preview image",
          "InternalError",
          "ViewContextMenuViewModel",
          ex);

        this.serviceFactory.GetService<IMessageService>().ShowMessage(
          "Cannot grab preview image",
          "Error grabbing",
          ShowMessageButtons.Ok,
          ShowMessageImage.Error);
      }
    }

    /// <summary>
    /// Same error handling as PreviewTile; only the job differs.
    /// </summary>
    private void PreviewCorners()
    {
      try
      {
        var job = this.CreatePreviewCornersJob();
        this.jobDirector.PreemptJob(job);
      }
      catch (System.Exception ex)
      {
        Log.WriteException(
          "Error Grabbing Preview image",
          "InternalError",
          "ViewContextMenuViewModel",
          ex);

        this.serviceFactory.GetService<IMessageService>().ShowMessage(
          "Cannot grab preview image",
          "Error grabbing",
          ShowMessageButtons.Ok,
          ShowMessageImage.Error);
      }
    }

    /// <summary>
    /// Picks the four corner tiles as (column, row) points. For 5 columns and 3 rows this gives
    /// (0,0), (4,0), (0,2) and (4,2). A 1-by-1 layer yields (0,0) four times, and a single-row
    /// layer repeats the top corners as the bottom ones.
    /// </summary>
    private IJob CreatePreviewCornersJob()
    {
      var tileLayer = this.selectionService.CurrentLayer as ITileLayer;
      if (tileLayer == null)
      {
        return null;
      }
      var tiles = new List<System.Drawing.Point>(4);
      var maxCols = (int)tileLayer.Columns - 1;
      var maxRows = (int)tileLayer.Rows - 1;

      // top left
      tiles.Add(new System.Drawing.Point(0, 0));
      // top right
      tiles.Add(new System.Drawing.Point(maxCols, 0));
      // bottom left
      tiles.Add(new System.Drawing.Point(0, maxRows));
      // bottom right
      tiles.Add(new System.Drawing.Point(maxCols, maxRows));

      return new XtPreviewTileJob
      {
        TileLayerGuid = tileLayer.Guid,
        Tiles = tiles,
        DisplayName = "Preview " + tileLayer.DisplayName
      };
    }

    private void PreviewEdges()
    {
      try
      {
        var job = this.CreatePreviewEdgesJob();
        this.jobDirector.PreemptJob(job);
      }
      catch (System.Exception ex)
      {
        Log.WriteException(
          "Error Grabbing Preview image",
          "InternalError",
          "ViewContextMenuViewModel",
          ex);

        this.serviceFactory.GetService<IMessageService>()
          .ShowMessage(
            "Cannot grab preview image",
            "Error grabbing",
            ShowMessageButtons.Ok,
            ShowMessageImage.Error);
      }
    }

    /// <summary>
    /// Picks the middle tile of each edge using integer division. For 5 columns and 3 rows,
    /// middleCol is 2 and middleRow is 1, giving (2,0), (0,1), (4,1) and (2,2). With an even count
    /// the middle rounds up, so 4 columns gives middleCol 2, the third of four.
    /// </summary>
    private IJob CreatePreviewEdgesJob()
    {
      var tileLayer = this.selectionService.CurrentLayer as ITileLayer;
      if (tileLayer == null)
      {
        return null;
      }
      var tiles = new List<System.Drawing.Point>(4);
      var middleRow = (int)tileLayer.Rows / 2;
      var middleCol = (int)tileLayer.Columns / 2;
      var maxCols = (int)tileLayer.Columns - 1;
      var maxRows = (int)tileLayer.Rows - 1;
      // top middle
      tiles.Add(new System.Drawing.Point(middleCol, 0));
      // middle left
      tiles.Add(new System.Drawing.Point(0, middleRow));
      // middle right
      tiles.Add(new System.Drawing.Point(maxCols, middleRow));
      // bottom  middle
      tiles.Add(new System.Drawing.Point(middleCol, maxRows));

      return new XtPreviewTileJob
      {
        TileLayerGuid = tileLayer.Guid,
        Tiles = tiles,
        DisplayName = "Preview " + tileLayer.DisplayName
      };
    }

    /// <summary>
    /// Returns whatever list object UpdateAvailableHfws last assigned; the object is swapped on
    /// every update.
    /// </summary>
    public IList<PreviewHereOptionViewModel> PreviewAvailableHfws
    {
      get
      {
        return this.previewAvailableHfws;
      }
    }

    private bool previewHereWithHfwEnabled;
    /// <summary>
    /// Set only in the constructor, from the microscope manager's support flag.
    /// PreviewWithHFWEnabled is this flag combined with readiness.
    /// </summary>
    public bool PreviewHereWithHfwEnabled
    {
      get
      {
        return this.previewHereWithHfwEnabled;
      }
      set
      {
        if (this.previewHereWithHfwEnabled != value)
        {
          this.previewHereWithHfwEnabled = value;
          this.OnPropertyChanged("PreviewHereWithHfwEnabled");
        }
      }
    }

    private bool previewHereSingleItemEnabled;
    /// <summary>
    /// Set true in the constructor when a microscope manager exists and false otherwise; nothing
    /// else in this class changes it.
    /// </summary>
    public bool PreviewHereSingleItemEnabled
    {
      get
      {
        return this.previewHereSingleItemEnabled;
      }
      set
      {
        if (this.previewHereSingleItemEnabled != value)
        {
          this.previewHereSingleItemEnabled = value;
          this.OnPropertyChanged("PreviewHereSingleItemEnabled");
        }
      }
    }

    private bool previewTilesVisible;

    /// <summary>
    /// Like the other flags below, the setter raises PropertyChanged only when the value actually
    /// changes; UpdateState sets it from CanServeJob.
    /// </summary>
    public bool PreviewTilesVisible
    {
      get
      {
        return this.previewTilesVisible;
      }
      set
      {
        if (this.previewTilesVisible != value)
        {
          this.previewTilesVisible = value;
          this.OnPropertyChanged("PreviewTilesVisible");
        }
      }
    }

    private RelayCommand previewTilesCommand;
    /// <summary>
    /// The commands are created lazily on first access. UpdateState touches each of them, so they
    /// all exist once the constructor finishes, and their CanExecute state comes from the
    /// SetCanExecute calls there.
    /// </summary>
    public RelayCommand PreviewTilesCommand
    {
      get
      {
        if (this.previewTilesCommand == null)
        {
          this.previewTilesCommand = new RelayCommand(param => this.PreviewTile());
        }

        return this.previewTilesCommand;
      }
    }

    private bool previewEdgesVisible;

    public bool PreviewEdgesVisible
    {
      get
      {
        return this.previewEdgesVisible;
      }
      set
      {
        if (this.previewEdgesVisible != value)
        {
          this.previewEdgesVisible = value;
          this.OnPropertyChanged("PreviewEdgesVisible");
        }
      }
    }

    private RelayCommand previewEdgesCommand;
    public RelayCommand PreviewEdgesCommand
    {
      get
      {
        if (this.previewEdgesCommand == null)
        {
          this.previewEdgesCommand = new RelayCommand(param => this.PreviewEdges());
        }

        return this.previewEdgesCommand;
      }
    }

    private bool previewCornersVisible;

    public bool PreviewCornersVisible
    {
      get
      {
        return this.previewCornersVisible;
      }
      set
      {
        if (this.previewCornersVisible != value)
        {
          this.previewCornersVisible = value;
          this.OnPropertyChanged("PreviewCornersVisible");
        }
      }
    }

    private RelayCommand previewCornersCommand;
    public RelayCommand PreviewCornersCommand
    {
      get
      {
        if (this.previewCornersCommand == null)
        {
          this.previewCornersCommand = new RelayCommand(param => this.PreviewCorners());
        }

        return this.previewCornersCommand;
      }
    }

    private bool previewHereVisible;

    public bool PreviewHereVisible
    {
      get
      {
        return this.previewHereVisible;
      }
      set
      {
        if (this.previewHereVisible != value)
        {
          this.previewHereVisible = value;
          this.OnPropertyChanged("PreviewHereVisible");
        }
      }
    }

    private RelayCommand previewHereCommand;
    /// <summary>
    /// Passes no hfw, so PreviewHere falls back to the Hfw found in the parameter string.
    /// </summary>
    public RelayCommand PreviewHereCommand
    {
      get
      {
        if (this.previewHereCommand == null)
        {
          this.previewHereCommand = new RelayCommand(param => this.PreviewHere((string)param));
        }

        return this.previewHereCommand;
      }
    }

    private bool subTileEnabled;

    public bool SubTileEnabled
    {
      get
      {
        return this.subTileEnabled;
      }
      set
      {
        if (this.subTileEnabled != value)
        {
          this.subTileEnabled = value;
          this.OnPropertyChanged("SubTileEnabled");
        }
      }
    }

    private RelayCommand subTileCommand;
    /// <summary>
    /// The parameter must be a decimal string for the subtile count, for example "3" for a 3-by-3
    /// layer; uint.Parse runs before SubTile and outside its try-free checks.
    /// </summary>
    public RelayCommand SubTileCommand
    {
      get
      {
        if (this.subTileCommand == null)
        {
          this.subTileCommand = new RelayCommand(param => this.SubTile(uint.Parse((string)param)));
        }

        return this.subTileCommand;
      }
    }

    private bool previewWithHFWEnabled;
    /// <summary>
    /// UpdateState sets this to readiness AND PreviewHereWithHfwEnabled; the constructor first sets
    /// it to the support flag alone.
    /// </summary>
    public bool PreviewWithHFWEnabled
    {
      get
      {
        return this.previewWithHFWEnabled;
      }
      set
      {
        if (this.previewWithHFWEnabled != value)
        {
          this.previewWithHFWEnabled = value;
          this.OnPropertyChanged("PreviewWithHFWEnabled");
        }
      }
    }

    /// <summary>
    /// Text form of a preview-here command parameter, with X, Y and Hfw separated by semicolons;
    /// ToString writes that layout and Parse reads it back.
    /// </summary>
    public class PreviewCommandParameters
    {
      public PointD MouseClickLocation { get; set; }
      public Length Hfw { get; set; }

      public override string ToString()
      {
        return string.Format(
          "{0};{1};{2}",
          this.MouseClickLocation.X,
          this.MouseClickLocation.Y,
          this.Hfw);
      }

      /// <summary>
      /// Returns null for a null string or when a number fails with FormatException; otherwise it
      /// returns an object holding whichever fields were present. Fewer than two fields, or an
      /// empty X or Y, leaves MouseClickLocation at its default, and an empty or missing third
      /// field leaves Hfw null. For example, "0.001;0.002" gives a location and no Hfw.
      /// </summary>
      public static PreviewCommandParameters Parse(string value)
      {
        if (value != null)
        {
          try
          {
            var result = new PreviewCommandParameters();
            var split = value.Split(';');
            if (split.Length >= 2)
            {
              if (!string.IsNullOrEmpty(split[0]) &&
                  !string.IsNullOrEmpty(split[1]))
              {
                // float.Parse uses the current culture's number format, and the coordinates are
                // held at float precision before being widened.
                result.MouseClickLocation = new PointD(
                  float.Parse(split[0]),
                  float.Parse(split[1]));
              }
            }
            if (split.Length >= 3)
            {
              if (!string.IsNullOrEmpty(split[2]))
              {
                double hfwValue;
                LinearUnit hfwUnit;
                // A value with a unit is tried first. When that fails but hfwUnit came back null
                // and hfwValue is a number, the number is taken as micrometers.
                if (Length.ParseForValueAndUnit(split[2], out hfwValue, out hfwUnit))
                {
                  result.Hfw = new Length(hfwValue, hfwUnit);
                }
                /*Load with legacy API*/
                else if (hfwUnit == null &&
                  !double.IsNaN(hfwValue))
                {
                  result.Hfw = new Length(hfwValue, LinearUnit.Micrometers);
                }
              }
            }
            return result;
          }
          catch (FormatException)
          {
          }
        }

        return null;
      }
    }
  }
}
