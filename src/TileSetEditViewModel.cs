/*
 * Backs an editor for one tile layer's acquisition settings, for either the microscope or a GDI
 * entry, and exposes those settings as bindable, validated properties while turning controls on
 * and off to match. The constructor takes the layer's XtAcquisitionParameters from a cache and
 * builds the acquisition type list from the available beams and the configured GDI entries. It
 * then derives resolution and dwell lists for the chosen beam, builds four quad view models and
 * runs UpdateState. Changes from the parameters, quads, job director, settings and limits arrive
 * as events and either call Debounce or rebuild derived state through UpdateBeamSpecificProperties
 * and the Evaluate methods. Acquisition is queued and started through the job director, and GDI
 * setup runs on a thread-pool thread whose result is posted back through the dispatcher service.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Rendario.Applications.Common;
using Rendario.Applications.SAL;
using Rendario.Applications.Perseus.Project;
using Rendario.Applications.Perseus.Base;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types.Conversions;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Common.Manager;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;

using Rendario.Types;
using Rendario.Common.Metadata;
using Rendario.Common.Quantities;

using RENDARIO.Applications.GenericInterface.Version2;
using RENDARIO.Applications.GenericInterfaceFactory;

using Rendario.Logging;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
	/// <summary>
	/// View model for TileSetEditControl.
	/// </summary>
	public class TileSetEditViewModel: Common.ViewModels.TileSetEditViewModel
	{

		/// <summary>
		/// One entry of the acquisition type selector. Microscope entries carry a BeamType and use
		/// the beam name as DisplayName. GDI entries leave BeamType null and carry the GDI entry's
		/// name and assembly path, which SetAcquisitionType copies into fresh GdiParameters.
		/// </summary>
		public class AcquisitionTypeDesc                                               
		{
			public AcquisitionType AcquisitionType { get; set; }                             
			public BeamType? BeamType { get; set; }		                                     
			public string DisplayName { get; set; }
			public string AssemblyPath { get; set; }
		}

		private readonly Guid pluginGuid;
		protected readonly IXtMicroscopeManager xtMicroscopeManager;
		private readonly ITileLayerManager tileLayerManager;
		private readonly IServiceFactory serviceFactory;
		private readonly IMessageService messageService;
		private readonly IApplicationService applicationService;
		private readonly ISelectionService selectionService;
		private readonly IJobDirector jobDirector;
		private readonly XtAppSettings xtAppSettings;
		private readonly ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache;
		private readonly Control gdiMissingParamsView;
		private readonly IViewerObjectsService viewerObjectsService;
		private readonly ILayerLockService layerLockService;
		private ScanResolutionOption scanResolutionOption;
		/// <summary>
		/// Written by EvaluateResolution and read by AllParamsOk and ScanResolutionWarningClicked
		/// to choose which resolution message to show.
		/// </summary>
		private ResolutionProblem resolutionProblem;
		/// <summary>
		/// workDlg and setupActivity live across one GDI setup run: GdiSetup sets both, the cancel
		/// handler stops setupActivity, and GdiSetupDone closes the dialog and clears
		/// setupActivity.
		/// </summary>
		private IWorkingDialog workDlg;
		private ISetupActivity setupActivity;

		#region Constructors
		/// <summary>
		/// The order of the steps matters. The acquisition type list must exist before the stored
		/// type can be matched to an index, and the beam-specific lists must exist before the quads
		/// and UpdateState evaluate resolution. UpdateState runs last so that the derived flags
		/// reflect the loaded parameters.
		/// </summary>
		public TileSetEditViewModel(IXtMicroscopeManager xtMicroscopeManager, ITileLayerManager tileLayerManager, IServiceFactory serviceFactory,
									ITileLayer tileLayer, ITileLayerLimits tileLayerLimits, XtAppSettings xtAppSettings, ILayerDataCache<XtAcquisitionParameters> tileLayerDataCache,
									Control gdiMissingParamsView, Guid pluginGuid) :
			base(serviceFactory, xtMicroscopeManager, tileLayerManager, tileLayer, tileLayerLimits)
		{
			this.pluginGuid = pluginGuid;

			// set up services
			this.xtMicroscopeManager = xtMicroscopeManager;
			this.tileLayerManager = tileLayerManager;
			this.serviceFactory = serviceFactory;
			this.tileLayerDataCache = tileLayerDataCache;
			this.gdiMissingParamsView = gdiMissingParamsView;
			messageService = serviceFactory.GetService<IMessageService>();
			applicationService = serviceFactory.GetService<IApplicationService>();
			selectionService = serviceFactory.GetService<ISelectionService>();
            viewerObjectsService = serviceFactory.GetService<IViewerObjectsService>();
            layerLockService = serviceFactory.GetService<ILayerLockService>();

			// set up XT settings object

			this.xtAppSettings = xtAppSettings;
			// Lens mode availability and the GDI entry list come from the shared settings object,
			// so its changes are routed here.
			xtAppSettings.PropertyChanged += xtAppSettings_PropertyChanged;
			xtAppSettings.GdiEntries.CollectionChanged += GdiEntries_CollectionChanged;

			// Listens to its own notifications so that a change of the inherited
			// CanEditAcquisitionParameters also refreshes LensModeEnabled.
			PropertyChanged += TileSetEditViewModel_PropertyChanged;

			// set up acquisition parameters
			if (tileLayer != null)
			{
				// Parameters come from the per-layer cache; the AcquisitionParameters setter also
				// subscribes to their PropertyChanged.
				AcquisitionParameters = tileLayerDataCache.GetParameters(tileLayer);
				tileLayer.PropertyChanged += tileLayer_PropertyChanged;
			}

			jobDirector = serviceFactory.GetService<IJobDirector>();
			jobDirector.CurrentJobChanged += jobDirector_CurrentJobChanged;
			jobDirector.QueuedJobsChanged += jobDirector_QueuedJobsChanged;
			jobDirector.StateChanged += jobDirector_StateChanged;

			// Both view checks start as passing so that AllParamsOk reports no error before the
			// dwell time or frame count has been read or written. The DwellTime and NumberOfFrames
			// accessors update them later.
			dwellTimeViewOK = true;
			numberOfFramesViewOK = true;

			// XtTileLayerLimits is null when the base limits object is not the XT type; limit
			// changes are then not tracked.
			if(XtTileLayerLimits != null)
			{
				XtTileLayerLimits.TileHfwLimitsChanged += XtTileLayerLimits_TileHfwLimitsChanged;
				XtTileLayerLimits.DwellTimeLimitsChanged += XtTileLayerLimits_DwellTimeLimitsChanged;
				XtTileLayerLimits.WorkingDistanceLimitsChanged += XtTileLayerLimits_WorkingDistanceLimitsChanged;
				XtTileLayerLimits.LineIntegrationLimitsChanged += XtTileLayerLimits_LineIntegrationLimitsChanged;
				XtTileLayerLimits.ScanInterlacingLimitsChanged += XtTileLayerLimits_ScanInterlacingLimitsChanged;
			}

			PopulateAvailableAcquisitionTypes();
			if (AcquisitionParameters != null)
			{
				// When no beam type is stored, the microscope's current beam is used, so the lists
				// come from that beam.
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				UpdateBeamSpecificProperties(beamType);
				
				// Selects the list entry that matches the stored type: microscope entries by beam
				// type, GDI entries by display name. The loop does not stop at a match, so the
				// last match wins. The backing field is written directly, so unlike the
				// SelectedAcquisitionTypeIndex setter this does not rewrite the parameters.
				foreach (AcquisitionTypeDesc desc in AvailableAcquisitionTypes)
				{
					if (desc.AcquisitionType == AcquisitionParameters.AcquisitionType)
					{
						if (				 
								(desc.AcquisitionType == AcquisitionType.Microscope && desc.BeamType == beamType) ||
								(desc.AcquisitionType == AcquisitionType.GDI && desc.DisplayName == AcquisitionParameters.GdiParameters.Name)
								)
						{
							selectedAcquisitionTypeIndex = AvailableAcquisitionTypes.IndexOf(desc);
							OnPropertyChanged("SelectedAcquisitionTypeIndex");
						}
					}
				}
			}

			// Quads are built from the loaded parameters; without parameters all four stay null.
			PopulateQuads();
			if (xtMicroscopeManager != null)
			{
				xtMicroscopeManager.CurrentBeamTypeChanged += xtMicroscopeManager_CurrentBeamTypeChanged;
                xtMicroscopeManager.AvailableAxesChanged += xtMicroscopeManager_AvailableAxesChanged;
			}

			UpdateState();
		}

        void xtMicroscopeManager_AvailableAxesChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

		void TileSetEditViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (string.Equals(e.PropertyName, "CanEditAcquisitionParameters"))
			{ OnPropertyChanged("LensModeEnabled"); }
		}

		void xtAppSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(string.Equals(e.PropertyName, "CanChangeLensMode"))
			{ OnPropertyChanged("LensModeEnabled"); }
		}

		/// <summary>
		/// Only a change of the layer's Permissions recomputes the derived state; other property
		/// names are ignored here.
		/// </summary>
		private void tileLayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Permissions"))
			{
				UpdateState();
			}
		}

		/// <summary>
		/// First hides the working-distance interpolation overlay. It then detaches handlers from
		/// the microscope manager, the current layer, the parameters, the job director, the limits
		/// and the settings. Last it detaches and disposes the quads before the base class
		/// disposes. Checking Quad1ViewModel alone is enough because PopulateQuads sets all four
		/// together.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
                HideWDInterpolation(viewerObjectsService);

				if (xtMicroscopeManager != null)
				{
					xtMicroscopeManager.CurrentBeamTypeChanged -= xtMicroscopeManager_CurrentBeamTypeChanged;
                    xtMicroscopeManager.AvailableAxesChanged -= xtMicroscopeManager_AvailableAxesChanged;
				}

				if (CurrentTileLayer != null)
				{
					CurrentTileLayer.PropertyChanged -= tileLayer_PropertyChanged;
				}

				if (acquisitionParameters != null)
				{
					acquisitionParameters.PropertyChanged -= acquisitionParameters_PropertyChanged;
				}

				if (jobDirector != null)
				{
					jobDirector.CurrentJobChanged -= jobDirector_CurrentJobChanged;
					jobDirector.QueuedJobsChanged -= jobDirector_QueuedJobsChanged;
					jobDirector.StateChanged -= jobDirector_StateChanged;
				}

				if (XtTileLayerLimits != null)
				{
					XtTileLayerLimits.TileHfwLimitsChanged -= XtTileLayerLimits_TileHfwLimitsChanged;
					XtTileLayerLimits.DwellTimeLimitsChanged -= XtTileLayerLimits_DwellTimeLimitsChanged;
					XtTileLayerLimits.WorkingDistanceLimitsChanged -= XtTileLayerLimits_WorkingDistanceLimitsChanged;
					XtTileLayerLimits.LineIntegrationLimitsChanged -= XtTileLayerLimits_LineIntegrationLimitsChanged;
					XtTileLayerLimits.ScanInterlacingLimitsChanged -= XtTileLayerLimits_ScanInterlacingLimitsChanged;
				}

				if(xtAppSettings != null)
				{
					xtAppSettings.PropertyChanged -= xtAppSettings_PropertyChanged;
					xtAppSettings.GdiEntries.CollectionChanged -= GdiEntries_CollectionChanged;
				}

				if(Quad1ViewModel != null)
				{
					Quad1ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
					Quad2ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
					Quad3ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
					Quad4ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;

					Quad1ViewModel.Dispose();
					Quad2ViewModel.Dispose();
					Quad3ViewModel.Dispose();
					Quad4ViewModel.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		void xtMicroscopeManager_CurrentBeamTypeChanged(object sender, EventArgs e)
		{
		}
		#endregion

		#region Acquisition Parameters
		private XtAcquisitionParameters acquisitionParameters;
		/// <summary>
		/// Moves the PropertyChanged subscription from the old parameters object to the new one, so
		/// only the current object drives acquisitionParameters_PropertyChanged. Assigning the same
		/// reference does nothing.
		/// </summary>
		private XtAcquisitionParameters AcquisitionParameters
		{
			get
			{
				return acquisitionParameters;
			}

			set
			{
				if(acquisitionParameters != value)
				{
					if(acquisitionParameters != null)
					{ acquisitionParameters.PropertyChanged -= acquisitionParameters_PropertyChanged; }

					acquisitionParameters = value;

					if(acquisitionParameters != null)
					{ acquisitionParameters.PropertyChanged += acquisitionParameters_PropertyChanged; }
				}
			}
		}

		/// <summary>
		/// Every parameter change first refreshes the layer's channels. A BeamType change rebuilds
		/// the beam-specific lists instead of being forwarded. Other names are raised again under
		/// the same name, together with the derived names bound to them, and Debounce then runs.
		/// For example, BeamHighVoltage also raises HighVoltage and HighVoltageChecked.
		/// </summary>
		private void acquisitionParameters_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Refresh channels in the layer
			XtUtils.RefreshChannels(CurrentTileLayer, acquisitionParameters, xtMicroscopeManager);

			// WorkingDistanceOption is not BeamType, so after this block it also passes through
			// the else branch below.
			if(e.PropertyName.Equals("WorkingDistanceOption"))
			{
				Debounce();
				OnPropertyChanged(e.PropertyName);
			}
			if(e.PropertyName.Equals("BeamType"))
			{
				// A null beam type, as a GDI selection stores, leaves the current lists untouched.
				if(AcquisitionParameters.BeamType != null)
				{ UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
			}
			else
			{
				OnPropertyChanged(e.PropertyName);

				if(e.PropertyName.Equals("DetectorSettings"))
				{ OnPropertyChanged("DetectorSettingsChecked"); }
				else if(e.PropertyName.Equals("BeamCurrent"))
				{ OnPropertyChanged("BeamCurrentChecked"); }
				else if(e.PropertyName.Equals("BeamHighVoltage"))
				{
					OnPropertyChanged("HighVoltage");
					OnPropertyChanged("HighVoltageChecked");
				}
				else if(e.PropertyName.Equals("LensMode"))
				{ OnPropertyChanged("LensModeChecked"); }

				Debounce();
			}
		}
		#endregion

		#region Event Handlers
		#region XtTileLayerLimits
		/// <summary>
		/// Returns null when the base limits object is not an XtTileLayerLimits. The accessors that
		/// read limits through it assume it is set.
		/// </summary>
		protected XtTileLayerLimits XtTileLayerLimits
		{
			get { return CurrentTileLayerLimits as XtTileLayerLimits; }
		}
		#endregion

		#region Change Handlers
		#region JobDirector
		/// <summary>
		/// All three job director events lead into Debounce, the same call used after parameter
		/// edits.
		/// </summary>
		void jobDirector_StateChanged(object sender, EventArgs e)
		{
			Debounce();
		}

		void jobDirector_QueuedJobsChanged(object sender, EventArgs e)
		{
			Debounce();
		}

		void jobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
		{
			Debounce();
		}
		#endregion
		#region xtAppSettings
		/// <summary>
		/// Rebuilding the acquisition type list is queued with BeginInvoke on the dispatcher
		/// service instead of running inside the collection change notification.
		/// </summary>
		void GdiEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			IDispatcherService dispatcherService = serviceFactory.GetService<IDispatcherService>();

			dispatcherService.BeginInvoke(
				new Action(PopulateAvailableAcquisitionTypes)
				);
		}
		#endregion
		#endregion

		#region Quads
		/// <summary>
		/// Detaches the handler from the previous quads before replacing them, so old instances no
		/// longer trigger Debounce. Each new quad wraps the matching entry of
		/// AcquisitionParameters.Quads, so that list needs at least four entries. Without
		/// parameters all four become null, and the four notifications are raised in both cases.
		/// </summary>
		public void PopulateQuads()
		{
			if(Quad1ViewModel != null)
			{
				Quad1ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
				Quad2ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
				Quad3ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
				Quad4ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
			}

			if(AcquisitionParameters == null)
			{
				Quad1ViewModel = null;
				Quad2ViewModel = null;
				Quad3ViewModel = null;
				Quad4ViewModel = null;
			}
			else
			{
				Quad1ViewModel = new XtQuadViewModel(xtMicroscopeManager, AcquisitionParameters.Quads[0], AcquisitionParameters);
				Quad1ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
				Quad2ViewModel = new XtQuadViewModel(xtMicroscopeManager, AcquisitionParameters.Quads[1], AcquisitionParameters);
				Quad2ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
				Quad3ViewModel = new XtQuadViewModel(xtMicroscopeManager, AcquisitionParameters.Quads[2], AcquisitionParameters);
				Quad3ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
				Quad4ViewModel = new XtQuadViewModel(xtMicroscopeManager, AcquisitionParameters.Quads[3], AcquisitionParameters);
				Quad4ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
			}

			OnPropertyChanged("Quad1ViewModel");
			OnPropertyChanged("Quad2ViewModel");
			OnPropertyChanged("Quad3ViewModel");
			OnPropertyChanged("Quad4ViewModel");
		}

		/// <summary>
		/// A property change in any of the four quads leads to Debounce.
		/// </summary>
		void QuadViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			Debounce();
		}

		#region Public Properties
		public XtQuadViewModel Quad1ViewModel { get; private set; }
		public XtQuadViewModel Quad2ViewModel { get; private set; }
		public XtQuadViewModel Quad3ViewModel { get; private set; }
		public XtQuadViewModel Quad4ViewModel { get; private set; }
		#endregion
		#endregion

		#endregion

		#region Public Functions
		/// <summary>
		/// Checks run in a fixed order: dwell time, frame count, resolution and beam type, and the
		/// message of the first failure is kept. The GDI setup check runs afterwards and replaces
		/// that message when a GDI acquisition has not completed setup, so its message takes
		/// precedence. The result is the conjunction of all five checks. AcquisitionParameters must
		/// not be null.
		/// </summary>
		public bool AllParamsOk(out string platformVmParamsInErr)
		{
			if(!DwellTimeViewOK)
			{ platformVmParamsInErr = "Dwell time is not valid"; }
			else if(!NumberOfFramesViewOK)
			{ platformVmParamsInErr = "Number of frames is not valid"; }
			else if(!ResolutionOk)
			{
				// resolutionProblem comes from the last EvaluateResolution; any value other than
				// NotSupportedByMicroscope gets the multi-image message.
				if(resolutionProblem == ResolutionProblem.NotSupportedByMicroscope)
				{ platformVmParamsInErr = "Resolution is not valid"; }
				else
				{ platformVmParamsInErr = "Resolution is not supported for multi-image acquisitions."; }
			}
			else if(!BeamTypeOk)
			{ platformVmParamsInErr = "Beam type is not valid"; }
			else
			{ platformVmParamsInErr = string.Empty; }

			bool gdiSetupOk = (AcquisitionParameters.AcquisitionType != AcquisitionType.GDI) || AcquisitionParameters.GdiParameters.SetupCompletedSuccessfully;
			if (!gdiSetupOk)
			{
				platformVmParamsInErr = "GDI Setup must be performed.";	
			}

			return DwellTimeViewOK && NumberOfFramesViewOK && ResolutionOk && BeamTypeOk && gdiSetupOk;
		}
		#endregion

		#region Types
		#region Beam Types
		/// <summary>
		/// -1 means nothing is selected. It stays -1 when no list entry matches the stored
		/// parameters.
		/// </summary>
		private int selectedAcquisitionTypeIndex = -1;
		public int SelectedAcquisitionTypeIndex
		{
			get { return selectedAcquisitionTypeIndex; }
			set
			{
				if (selectedAcquisitionTypeIndex != value)
				{
					SetAcquisitionType(value);
				}
			}
		}

		/// <summary>
		/// Writes the chosen entry into the parameters. BeamType is set first, so any BeamType
		/// notification the parameters raise reaches acquisitionParameters_PropertyChanged before
		/// AcquisitionType changes. A GDI entry replaces GdiParameters with a fresh object, which
		/// drops the earlier setup result, project Guid and custom parameters. AcquisitionType is
		/// written last. A negative index only updates the field, and an index past the list's end
		/// throws from the list indexer.
		/// </summary>
		private void SetAcquisitionType(int value)
		{
			selectedAcquisitionTypeIndex = value;
			if (AcquisitionParameters != null && selectedAcquisitionTypeIndex >= 0)
			{
				AcquisitionTypeDesc selectedValue = AvailableAcquisitionTypes[value];
				AcquisitionParameters.BeamType = selectedValue.BeamType;
				if (selectedValue.AcquisitionType == AcquisitionType.GDI)
				{
					AcquisitionParameters.GdiParameters = new GdiParameters();
					AcquisitionParameters.GdiParameters.AssemblyPath = selectedValue.AssemblyPath;
					AcquisitionParameters.GdiParameters.Name = selectedValue.DisplayName;
				}
				AcquisitionParameters.AcquisitionType = selectedValue.AcquisitionType;
			}
			OnPropertyChanged("SelectedAcquisitionTypeIndex");
			Debounce();
		}

		private IList<AcquisitionTypeDesc> availableAcquisitionTypes;
		/// <summary>
		/// After replacing the list, derives the selected index again from the parameters:
		/// microscope entries by beam type, GDI entries by assembly path. The constructor and
		/// OnCurrentLayerSet instead match GDI entries by display name. The first match wins, and
		/// with no match the previous index value is left unchanged. The caller raises
		/// SelectedAcquisitionTypeIndex afterwards.
		/// </summary>
		public IList<AcquisitionTypeDesc> AvailableAcquisitionTypes
		{
			get { return availableAcquisitionTypes; }
			private set 
			{ 
				availableAcquisitionTypes = value; 
				OnPropertyChanged("AvailableAcquisitionTypes"); 
				if(acquisitionParameters != null)
				{
					foreach(AcquisitionTypeDesc desc in availableAcquisitionTypes)
					{
						if (acquisitionParameters.AcquisitionType == desc.AcquisitionType)
						{
							if (
									(desc.AcquisitionType == AcquisitionType.Microscope && desc.BeamType == acquisitionParameters.BeamType)  ||
									(desc.AcquisitionType == AcquisitionType.GDI && desc.AssemblyPath == acquisitionParameters.GdiParameters.AssemblyPath)
								)
							{
								selectedAcquisitionTypeIndex = availableAcquisitionTypes.IndexOf(desc);
								break;
							}
						}
					}
				}

			}
		}
		 

		/// <summary>
		/// Beams come first, then the GDI entries in settings order. For example, beams Electron
		/// and Ion plus one GDI entry give a three-entry list with the GDI entry at index 2. Index
		/// 0 is the first available beam whenever any beam exists, and BeamTypeWarning selects
		/// index 0.
		/// </summary>
		private void PopulateAvailableAcquisitionTypes()
		{
			List<AcquisitionTypeDesc> acqTypes = new List<AcquisitionTypeDesc>();
			foreach(BeamType type in AvailableBeams)
			{
				acqTypes.Add(new AcquisitionTypeDesc()
				{
					BeamType = type,
					AcquisitionType = AcquisitionType.Microscope,
					DisplayName = type.ToString()
				});
			}

			foreach (GdiEntry gdi in xtAppSettings.GdiEntries)
			{
				acqTypes.Add(new AcquisitionTypeDesc() { AcquisitionType = AcquisitionType.GDI, DisplayName = gdi.Name, AssemblyPath = gdi.AssemblyPath });
			}

			AvailableAcquisitionTypes = acqTypes;
			OnPropertyChanged("SelectedAcquisitionTypeIndex");
		}

		/// <summary>
		/// Without a microscope manager, Electron and Ion are offered so the selector is not empty.
		/// </summary>
		public IList<BeamType> AvailableBeams
		{
			get { return xtMicroscopeManager != null ? xtMicroscopeManager.AvailableBeams : new List<BeamType>() { BeamType.Electron, BeamType.Ion }; }
		}

		private bool canEditAdvancedParameters;
		public bool CanEditAdvancedParameters
		{
			get { return canEditAdvancedParameters; }
			set
			{
				canEditAdvancedParameters = value;
				OnPropertyChanged("CanEditAdvancedParameters");
			}
		}

        private bool MicroscopeConnected
        {
            get
            {
                return (xtMicroscopeManager != null && xtMicroscopeManager.IsConnected);
            }
        }
		#endregion
		#region Common Manager State
		/// <summary>
		/// Recomputes the view flags from the layer, its lock state, licensing and the parameters.
		/// AcquireEnabled starts from the tile layer manager's CanBeAcquired and is narrowed by
		/// AllParamsOk only if it is still true. The tooltip therefore shows the manager's reason
		/// when the manager refuses, and a parameter reason otherwise.
		/// </summary>
		protected override void UpdateState()
		{
			base.UpdateState();

			UpdateTimeNeeded();

			bool layerLocked;
			if(CurrentTileLayer != null)
			{
				string platformVmParamsInErr;
				AcquireEnabled = tileLayerManager.CanBeAcquired(CurrentTileLayer, out platformVmParamsInErr);
				AcquireButtonToolTip = null;
				if(!AcquireEnabled)
				{
					AcquireButtonToolTip = platformVmParamsInErr;
				}
				// layerLocked gates the ACB option, the working distance option and working
				// distance editing below.
				layerLocked = layerLockService[CurrentTileLayer.Guid].IsLocked;
			}
			else
			{
				AcquireEnabled = false;
				AcquireButtonToolTip = string.Empty;				
				layerLocked = false;
			}

			CanEditBeamType = CanEditAcquisitionParameters;
			CanEditDwellTime = CanEditAcquisitionParameters;
			// The frame count is editable only when both the inherited edit permission and
			// MultipleFramesSupported allow it.
			CanEditNumberOfFrames = CanEditAcquisitionParameters && MultipleFramesSupported;

			// PopulateQuads must have run before this is called; the constructor keeps that order.
			// Without parameters there are no quads. Quad1 is not counted as a linked layer.
			bool hasNoLinkedLayers = Quad2ViewModel == null || (!Quad2ViewModel.Enabled && !Quad3ViewModel.Enabled && !Quad4ViewModel.Enabled);
			// Enabled linked quads switch auto contrast/brightness off and lock its option. For
			// example, with Quad3 enabled, hasNoLinkedLayers is false, so
			// AutoContrastBrightnessEnabled and CanEditAcbOption both become false.
			if(!hasNoLinkedLayers)
			{ AutoContrastBrightnessEnabled = false; }

			CanEditAcbOption = !layerLocked && hasNoLinkedLayers && LicenseManager.IsLicensed(LicensingOption.AutoContrastBrightness);
			LineIntegrationEnabled = CanEditAcquisitionParameters && LineIntegrationSupported;
			// A big snapshot disables scan interlacing and forces its value back to 1.
			bool bigSnapshot = IsBigSnapshot(ScanResolution);
			ScanInterlacingEnabled = CanEditAcquisitionParameters && ScanInterlacingSupported && !bigSnapshot;
			AcquisitionOrderEnabled = CanEditAcquisitionParameters;
			if (bigSnapshot)
			{
				ScanInterlacing = 1;
			}

			// This flag and CanEditAcbOption check the same AutoContrastBrightness licence.
			CanEditWorkingDistanceOption = !layerLocked && LicenseManager.IsLicensed(LicensingOption.AutoContrastBrightness);
			if (AcquisitionParameters != null)
			{
				// Line integration and scan interlacing stay enabled only for microscope
				// acquisitions, on top of the checks above.
				LineIntegrationEnabled = LineIntegrationEnabled && AcquisitionParameters.AcquisitionType == AcquisitionType.Microscope;
				ScanInterlacingEnabled = ScanInterlacingEnabled && AcquisitionParameters.AcquisitionType == AcquisitionType.Microscope;

				// Resolution is evaluated first because it sets ResolutionOk and
				// resolutionProblem, which AllParamsOk reads further down.
				EvaluateResolution();
				EvaluateDwellTime();
				EvaluateBeamType();

				// Advanced parameters need edit permission and a stored beam type other than
				// Negative. A GDI selection made through SetAcquisitionType stores no beam type.
				CanEditAdvancedParameters = CanEditAcquisitionParameters &&
						AcquisitionParameters.BeamType != null &&
						AcquisitionParameters.BeamType != BeamType.Negative;

				// Interpolated shows the three-point controls; Microscope, Constant and AutoFocus
				// show the fixed distance; a null option shows neither.
				InterpolatedOptionsVisible =
					AcquisitionParameters.WorkingDistanceOption != null
					&& AcquisitionParameters.WorkingDistanceOption == WorkingDistanceOption.Interpolated;

				FixedWorkingDistanceVisible =
					AcquisitionParameters.WorkingDistanceOption != null
					&& (AcquisitionParameters.WorkingDistanceOption == WorkingDistanceOption.Microscope
						|| AcquisitionParameters.WorkingDistanceOption == WorkingDistanceOption.Constant
						|| AcquisitionParameters.WorkingDistanceOption == WorkingDistanceOption.AutoFocus);

				GetWorkingDistanceEnabled = (xtMicroscopeManager != null) && MicroscopeConnected && !layerLocked;

				// Editing the fixed distance is blocked for Interpolated, for a null option,
				// without a manager and while the layer is locked.
				CanEditWorkingDistance = (xtMicroscopeManager != null)
										 && !layerLocked
										 && AcquisitionParameters.WorkingDistanceOption != null
										 && AcquisitionParameters.WorkingDistanceOption != WorkingDistanceOption.Interpolated;

				// With Interpolated selected and data present, records which of the three points
				// has a distance and draws them in the viewer through ShowWDInterpolation, using
				// the XtWdInterpolationData adapter. Otherwise the flags are cleared and the
				// overlay is hidden. CurrentTileLayer is dereferenced here and below.
				if (InterpolatedOptionsVisible && AcquisitionParameters.WdInterpolationData != null)
				{
					WorkingDistance1Set = (AcquisitionParameters.WdInterpolationData.WorkingDistance1 != null);
					WorkingDistance2Set = (AcquisitionParameters.WdInterpolationData.WorkingDistance2 != null);
					WorkingDistance3Set = (AcquisitionParameters.WdInterpolationData.WorkingDistance3 != null);

					ShowWDInterpolation(viewerObjectsService, new XtWdInterpolationData(AcquisitionParameters.WdInterpolationData), CurrentTileLayer);
				}
				else
				{
					WorkingDistance1Set = false;
					WorkingDistance2Set = false;
					WorkingDistance3Set = false;

					HideWDInterpolation(viewerObjectsService);
				}

				// 16-bit output is offered only for microscope acquisitions on non-square tiles,
				// and an existing 16-bit setting is switched to 8-bit on a square tile. For
				// example, a 4096x4096 tile sets Use16bit to false, while 4096x3536 keeps the
				// current value.
				Use16bitEnabled = CanEditAcquisitionParameters && AcquisitionParameters.AcquisitionType == AcquisitionType.Microscope && !IsBigSnapshot(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);
				Use16bit = Use16bit && !IsBigSnapshot(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);

				QuadSelectionIsEnabled = AcquisitionParameters.AcquisitionType == AcquisitionType.Microscope && CanEditAcquisitionParameters;

				// A GDI selection replaces the scan resolution display with GdiResolution and the
				// HFW display with the GDI one, and it locks the tile HFW. The resolution reads
				// Unknown until setup has succeeded.
				bool gdiSelected = AcquisitionParameters.AcquisitionType == AcquisitionType.GDI;
				GdiSetupIsVisible = gdiSelected;
				GdiSetupIsEnabled = CanEditAcquisitionParameters && gdiSelected;
				GdiResolutionIsVisible = gdiSelected;
				if (gdiSelected)
				{
					if (AcquisitionParameters.GdiParameters.SetupCompletedSuccessfully)
					{
						GdiResolution = new ScanResolution(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight).ToString();
					}
					else
					{
						GdiResolution = "Unknown";
					}
				}
				GdiHfwIsVisible = gdiSelected;
				HfwIsVisible = !gdiSelected;

				if (gdiSelected)
				{
					TileHFWLocked = true;
				}

				// The acquire state is only narrowed here, never widened, so a refusal from the
				// manager keeps its own tooltip.
				if (AcquireEnabled)
				{
					string platformVmParamsInErr = String.Empty;
					AcquireEnabled = AllParamsOk(out platformVmParamsInErr);

					if (!AcquireEnabled)
					{ AcquireButtonToolTip = platformVmParamsInErr; }
				}
			}
			else
			{
				// Without parameters these working distance, 16-bit, quad and GDI controls are
				// turned off or hidden.
				CanEditAdvancedParameters = false;
				InterpolatedOptionsVisible = false;
				FixedWorkingDistanceVisible = false;
				GetWorkingDistanceEnabled = false;
				CanEditWorkingDistance = false;
				WorkingDistance1Set = false;
				WorkingDistance2Set = false;
				WorkingDistance3Set = false;
				Use16bitEnabled = false;
				QuadSelectionIsEnabled = false;
				GdiSetupIsVisible = false;
				GdiResolutionIsVisible = false;
			}
		}

		/// <summary>
		/// A resolution counts as a big snapshot exactly when its width equals its height, whatever
		/// its size. For example, 4096x4096 and 512x512 both count, and 4096x3536 does not.
		/// </summary>
		private bool IsBigSnapshot(ScanResolution res)
		{
			return IsBigSnapshot(res.Width, res.Height);
		}

		private bool IsBigSnapshot(int width, int height)
		{
			return width == height;
		}

		#region Resolution
		/// <summary>
		/// Gets or sets the scan resolution option.
		/// </summary>
		/// <value>The scan resolution option.</value>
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
					SetScanResolution(value);
				}
			}
		}

		/// <summary>
		/// Applies a selected option to the layer through the inherited ScanResolution property,
		/// then stores the option and evaluates again. A disabled option throws ValidationException
		/// before anything changes. A null option or a missing layer skips the layer update but
		/// still stores the option and evaluates.
		/// </summary>
		private void SetScanResolution(ScanResolutionOption value)
		{
			if (CurrentTileLayer != null && value != null)
			{
				if (!value.Enabled)
				{
					throw new ValidationException("This resolution is not allowed");
				}
				ScanResolution = value.ScanResolution;
			}
			
			scanResolutionOption = value;
			OnPropertyChanged("ScanResolutionOption");
			// EvaluateResolution can assign ScanResolutionOption again; the setter's inequality
			// check is what stops that from looping back here.
			EvaluateResolution();
			Debounce();
		}

		private IList<ScanResolutionOption> availableResolutions;
		public IList<ScanResolutionOption> AvailableResolutions
		{
			get { return availableResolutions; }
			set
			{ 
				availableResolutions = value; 
				OnPropertyChanged("AvailableResolutions"); 
			}
		}

		/// <summary>
		/// These CanEdit flags only report whether a microscope manager is present.
		/// </summary>
		public bool CanEditAvailableBeams
		{
			get { return xtMicroscopeManager != null; }
		}

		public bool CanEditScanInterlacingSupported
		{
			get { return xtMicroscopeManager != null; }
		}

		private bool scanInterlacingSupported;
		public bool ScanInterlacingSupported
		{
			get { return scanInterlacingSupported; }
			set
			{ 
				if(scanInterlacingSupported != value)
				{
					scanInterlacingSupported = value;
					OnPropertyChanged("ScanInterlacingSupported"); 
				}
			}
		}

		public bool CanEditLineIntegrationSupported
		{
			get { return xtMicroscopeManager != null; }
		}

		private bool lineIntegrationSupported;
		public bool LineIntegrationSupported
		{
			get { return lineIntegrationSupported; }
			set
			{
				if(lineIntegrationSupported != value)
				{
					lineIntegrationSupported = value;
					OnPropertyChanged("LineIntegrationSupported"); 
				}
			}
		}

		private bool canEditBeamType;
		public bool CanEditBeamType
		{
			get { return canEditBeamType; }
			private set 
			{ 
				if(canEditBeamType != value)
				{
					canEditBeamType = value;
					OnPropertyChanged("CanEditBeamType"); 
				}
			}
		}

		private bool beamTypeOk;
		public bool BeamTypeOk
		{
			get { return beamTypeOk; }
			set
			{
				if(beamTypeOk != value)
				{
					beamTypeOk = value;
					OnPropertyChanged("BeamTypeOk");
				}
			}
		}

		private bool canEditAcbOption;
		public bool CanEditAcbOption
		{
			get { return canEditAcbOption; }
			private set
			{
				canEditAcbOption = value;
				OnPropertyChanged("CanEditAcbOption");
			}
		}

		private bool canEditDwellTime;
		public bool CanEditDwellTime
		{
			get { return canEditDwellTime; }
			private set 
			{
				if(canEditDwellTime != value)
				{
					canEditDwellTime = value;
					OnPropertyChanged("CanEditDwellTime"); 
				}
			}
		} 

		/// <summary>
		/// A change of ResolutionOk also calls Debounce before notifying.
		/// </summary>
		private bool resolutionOk;
		public bool ResolutionOk
		{
			get { return resolutionOk; }
			set 
			{
				if (resolutionOk != value)
				{
					resolutionOk = value;
					Debounce();
					OnPropertyChanged("ResolutionOk"); 
				}
			}
		}

		/// <summary>
		/// Tracks whether the last dwell value read or written passed VerifyDwell; AllParamsOk
		/// reads it. Each change calls Debounce.
		/// </summary>
		private bool dwellTimeViewOK;
		private bool DwellTimeViewOK
		{
			get { return dwellTimeViewOK; }
			set
			{
				if(value != dwellTimeViewOK)
				{
					dwellTimeViewOK = value;
					Debounce();
					OnPropertyChanged("DwellTimeViewOK");
				}
			}
		}

		/// <summary>
		/// Reading has side effects: it checks the stored dwell again, updates DwellTimeViewOK and
		/// returns the value clamped into the limits. The clamped value is not written back.
		/// Without parameters the result is null.
		/// </summary>
		public Dwell DwellTime
		{
			get
			{
				if(AcquisitionParameters != null)
				{
					Dwell dwell = AcquisitionParameters.DwellTime;

					DwellTimeViewOK = VerifyDwell(ref dwell);
					return dwell;
				}
				else
				{ return null; }
			}
			// A value outside the tolerance throws ValidationException and is not stored. A value
			// within the tolerance is clamped before storing, so the stored dwell can differ from
			// the one entered. A null value is ignored.
			set
			{
				if(AcquisitionParameters != null && value != null)
				{
					DwellTimeViewOK = VerifyDwell(ref value);

					if(!DwellTimeViewOK)
					{ throw new ValidationException(string.Format("Must be between {0} and {1}", new Dwell(XtTileLayerLimits.DwellTimeMinSeconds, TimeUnit.Seconds).ToString("0.####"), new Dwell(XtTileLayerLimits.DwellTimeMaxSeconds, TimeUnit.Seconds).ToString("0.####"))); }

					AcquisitionParameters.DwellTime = value;
					OnPropertyChanged("DwellTime");
				}
			}
		}

		/// <summary>
		/// Accepts values from one nanosecond below the minimum up to 0.1 ms above the maximum,
		/// clamping the ones just outside into [min, max] through the ref parameter. Anything
		/// further out is invalid and left unchanged. For example, with limits of 100 ns and 3 ms,
		/// 3.05 ms becomes 3 ms and is valid, 99.5 ns becomes 100 ns, and 3.2 ms is invalid. Null
		/// counts as valid.
		/// </summary>
		private bool VerifyDwell(ref Dwell value)
		{
			bool isValid = true;

			if(value != null)
			{
				Dwell min = new Dwell(XtTileLayerLimits.DwellTimeMinSeconds, TimeUnit.Seconds);
				Dwell max = new Dwell(XtTileLayerLimits.DwellTimeMaxSeconds, TimeUnit.Seconds);
				Dwell fudgeDwell = min - new Dwell(1, TimeUnit.NanoSeconds);
				Dwell fudgeDwellMax = max + new Dwell(0.1, TimeUnit.MilliSeconds);

				if (value < fudgeDwell || value > fudgeDwellMax)
				{
					isValid = false;
				}
				else if (value > max)
				{
					value = max;
				}
				else if (value < min)
				{
					value = min;
				}
			}

			return isValid;
		}

		private bool canEditNumberOfFrames;
		public bool CanEditNumberOfFrames
		{
			get { return canEditNumberOfFrames; }
			private set 
			{
				if(canEditNumberOfFrames != value)
				{
					canEditNumberOfFrames = value;
					OnPropertyChanged("CanEditNumberOfFrames"); 
				}
			}
		} 

		private bool numberOfFramesViewOK;
        private bool _multipleFramesSupported = true;

		/// <summary>
		/// Unlike DwellTimeViewOK, a change here raises no notification of its own, only Debounce.
		/// </summary>
		private bool NumberOfFramesViewOK
		{
			get { return numberOfFramesViewOK; }
			set
			{
				if(value != numberOfFramesViewOK)
				{
					numberOfFramesViewOK = value;
					Debounce();
				}
			}
		}

		/// <summary>
		/// A stored count marks the view as valid. No parameters or no stored count read as 1
		/// without touching the flag.
		/// </summary>
		public uint NumberOfFrames
		{
			get
			{ 
				if(AcquisitionParameters != null && AcquisitionParameters.NumberOfFrames != null)
				{
					NumberOfFramesViewOK = true;
					return (uint)AcquisitionParameters.NumberOfFrames; 
				}
				else
				{ return 1; }
			}
			// A value outside the inclusive [NumberOfFramesMin, NumberOfFramesMax] range marks the
			// view invalid and throws before storing; for example, limits of 1 and 16 reject 0 and
			// 17. The uint is stored as int.
			set 
			{
				if(AcquisitionParameters != null)
				{ 
					if(value > XtTileLayerLimits.NumberOfFramesMax || value < XtTileLayerLimits.NumberOfFramesMin)
					{
						NumberOfFramesViewOK = false;
						throw new ValidationException(string.Format("Must be between {0} and {1}", XtTileLayerLimits.NumberOfFramesMin, XtTileLayerLimits.NumberOfFramesMax)); 
					}

					NumberOfFramesViewOK = true;
					AcquisitionParameters.NumberOfFrames = (int)value;
					OnPropertyChanged("NumberOfFrames"); 
				}
			}
		}

        /// <summary>
        /// Defaults to true and raises no notification. UpdateState reads it when gating
        /// CanEditNumberOfFrames, so a change takes effect on the next UpdateState.
        /// </summary>
        public bool MultipleFramesSupported
        {
            get { return _multipleFramesSupported; }
            set { _multipleFramesSupported = value; }
        }

		private bool lineIntegrationEnabled;
		public bool LineIntegrationEnabled
		{
			get { return lineIntegrationEnabled; }
			set
			{
				if(lineIntegrationEnabled != value)
				{
					lineIntegrationEnabled = value;
					OnPropertyChanged("LineIntegrationEnabled"); 
				}
			}
		}

		/// <summary>
		/// Reads as 1 when nothing is stored. Writes are checked inclusively against the limits and
		/// throw ValidationException without storing.
		/// </summary>
		public uint LineIntegration
		{
			get 
			{ 
				if(AcquisitionParameters != null && AcquisitionParameters.LineIntegration != null)
				{ return (uint)AcquisitionParameters.LineIntegration; }
				else
				{ return 1; }
			}
			set 
			{
				if(AcquisitionParameters != null)
				{ 
					if(value > XtTileLayerLimits.LineIntegrationMax || value < XtTileLayerLimits.LineIntegrationMin)
					{ throw new ValidationException(string.Format("Must be between {0} and {1}", XtTileLayerLimits.LineIntegrationMin, XtTileLayerLimits.LineIntegrationMax)); }

					AcquisitionParameters.LineIntegration = value;
					OnPropertyChanged("LineIntegration"); 
				}
			}
		}

		private bool scanInterlacingEnabled;
		public bool ScanInterlacingEnabled
		{
			get { return scanInterlacingEnabled; }
			set
			{
				if(scanInterlacingEnabled != value)
				{
					scanInterlacingEnabled = value;
					OnPropertyChanged("ScanInterlacingEnabled"); 
				}
			}
		}

		/// <summary>
		/// Same pattern as LineIntegration, checked against the scan interlacing limits.
		/// UpdateState writes 1 here for square resolutions.
		/// </summary>
		public uint ScanInterlacing
		{
			get 
			{ 
				if(AcquisitionParameters != null && AcquisitionParameters.ScanInterlacing != null)
				{ return (uint)AcquisitionParameters.ScanInterlacing; }
				else
				{ return 1; }
			}
			set 
			{
				if(AcquisitionParameters != null)
				{ 
					if(value > XtTileLayerLimits.ScanInterlacingMax || value < XtTileLayerLimits.ScanInterlacingMin)
					{ throw new ValidationException(string.Format("Must be between {0} and {1}", XtTileLayerLimits.ScanInterlacingMin, XtTileLayerLimits.ScanInterlacingMax)); }

					AcquisitionParameters.ScanInterlacing = value;
					OnPropertyChanged("ScanInterlacing"); 
				}
			}
		}

		private bool acquisitionOrderEnabled;
		public bool AcquisitionOrderEnabled
		{
			get { return acquisitionOrderEnabled; }
			set
			{
				if(acquisitionOrderEnabled != value)
				{
					acquisitionOrderEnabled = value;
					OnPropertyChanged("AcquisitionOrderEnabled"); 
				}
			}
		}

		/// <summary>
		/// Lists every value of the AcquisitionOrder enum, in declaration order.
		/// </summary>
		public IEnumerable<AcquisitionOrder> AvailableAcquisitionOrders
		{
			get { return Enum.GetValues(typeof(AcquisitionOrder)).Cast<AcquisitionOrder>(); }
		}

		/// <summary>
		/// Falls back to SNAKE_X when there are no parameters; writes are ignored in that case.
		/// </summary>
		public AcquisitionOrder AcquisitionOrder
		{
			get 
			{ 
				if(AcquisitionParameters != null)
				{ return AcquisitionParameters.AcquisitionOrder; }
				else
				{ return AcquisitionOrder.SNAKE_X; }
			}
			set 
			{
				if(AcquisitionParameters != null)
				{
					AcquisitionParameters.AcquisitionOrder = value;
					OnPropertyChanged("AcquisitionOrder"); 
				}
			}
		}

		/// <summary>
		/// Both option lists are built again from the enum on each read.
		/// </summary>
		public List<WorkingDistanceOption> WorkingDistanceOptions
		{
			get
			{ return new List<WorkingDistanceOption>((WorkingDistanceOption[])Enum.GetValues(typeof(WorkingDistanceOption))); }
		}

		public List<StigOptions> StigOptionsList
		{
			get
			{ return new List<StigOptions>((StigOptions[])Enum.GetValues(typeof(StigOptions))); }
		}

		private bool canEditWorkingDistanceOption;
		public bool CanEditWorkingDistanceOption
		{
			get { return canEditWorkingDistanceOption; }
			private set
			{
				canEditWorkingDistanceOption = value;
				OnPropertyChanged("CanEditWorkingDistanceOption");
			}
		}

		public WorkingDistanceOption WorkingDistanceOption
		{
			get
			{
				WorkingDistanceOption workingDistanceOption = WorkingDistanceOption.None;

				if(AcquisitionParameters != null && AcquisitionParameters.WorkingDistanceOption != null)
				{ workingDistanceOption = (WorkingDistanceOption)AcquisitionParameters.WorkingDistanceOption; }

				return workingDistanceOption;
			}
			// Choosing Microscope while connected first reads the current distance into
			// FixedWorkingDistance. Its range check can throw there and leave the option
			// unchanged. Choosing Interpolated creates empty WdInterpolationData if none exists,
			// which GetWorkingDistance1 to 3 and ResetWorkingDistances dereference.
			set
			{
				if(AcquisitionParameters != null)
				{
					if (value == WorkingDistanceOption.Microscope
						&& xtMicroscopeManager != null
						&& MicroscopeConnected)
					{ GetWorkingDistance(); }

					if(value == WorkingDistanceOption.Interpolated && AcquisitionParameters.WdInterpolationData == null)
					{ AcquisitionParameters.WdInterpolationData = new WdInterpolationData(); }

					AcquisitionParameters.WorkingDistanceOption = value;
					Debounce();
					OnPropertyChanged("WorkingDistanceOption");
				}
			}
		}

		/// <summary>
		/// Reading can query the microscope: when the stored option is Microscope and no stigmation
		/// is stored yet, ReadStigmation fetches it if connected.
		/// </summary>
		public StigOptions StigOption
		{
			get
			{
				StigOptions stigOption = StigOptions.None;

				if (AcquisitionParameters != null && AcquisitionParameters.StigOption != null)
				{
					stigOption = (StigOptions)AcquisitionParameters.StigOption;
					if (stigOption == StigOptions.Microscope)
					{
						if (BeamStigmation == null)
						{
							ReadStigmation();
						}
					}
				}

				return stigOption;
			}
			set
			{
				if (AcquisitionParameters != null)
				{
					if (value == StigOptions.Microscope
						&& xtMicroscopeManager != null
						&& MicroscopeConnected)
					{
						if (BeamStigmation == null)
						{
							ReadStigmation();
						}
					}

					AcquisitionParameters.StigOption = value;
					Debounce();
					OnPropertyChanged("StigOption");
				}
			}
		}

		/// <summary>
		/// Reads and writes the parameters directly, so AcquisitionParameters must not be null
		/// here. A change raises the combined notification and the X and Y notifications.
		/// </summary>
		public Point? BeamStigmation
		{
			get
			{
				return AcquisitionParameters.BeamStigmation;
			}
			set
			{
				Point? prevValue = AcquisitionParameters.BeamStigmation;
				Point? newValue = value;
				// The condition reports a change whenever the new value differs from the old one,
				// including a change from a value to null.
				if ((prevValue == null && newValue != null) ||
					(prevValue != null && prevValue != newValue))
				{
					AcquisitionParameters.BeamStigmation = value;
					OnPropertyChanged("BeamStigmation");
					OnPropertyChanged("BeamStigmationX");
					OnPropertyChanged("BeamStigmationY");
				}
			}
		}

		/// <summary>
		/// Each coordinate of the stored point is wrapped as a Voltage; the result is null when no
		/// stigmation is stored.
		/// </summary>
		public Voltage BeamStigmationX
		{
			get
			{
				return BeamStigmation == null ? null : new Voltage(BeamStigmation.Value.X);
			}
		}

		public Voltage BeamStigmationY
		{
			get
			{
				return BeamStigmation == null ? null : new Voltage(BeamStigmation.Value.Y);
			}
		}

		private bool canEditWorkingDistance;
		public bool CanEditWorkingDistance
		{
			get { return canEditWorkingDistance; }
			private set
			{
				canEditWorkingDistance = value;
				OnPropertyChanged("CanEditWorkingDistance");
			}
		}

		private bool fixedWorkingDistanceVisible;
		public bool FixedWorkingDistanceVisible
		{
			get { return fixedWorkingDistanceVisible; }
			private set
			{
				fixedWorkingDistanceVisible = value;
				OnPropertyChanged("FixedWorkingDistanceVisible");
			}
		}

		public Length FixedWorkingDistance
		{
			get
			{
				return AcquisitionParameters != null ? AcquisitionParameters.FixedWorkingDistance : null;
			}
			// The range check is inclusive, so a value equal to WorkingDistanceMin or
			// WorkingDistanceMax is stored. A null value or missing parameters are ignored.
			set
			{
				if (AcquisitionParameters != null && value != null)
				{
					// Working distance limits are checked in the Rendario length type; an
					// out-of-range value throws and is not stored.
					if(value > XtTileLayerLimits.WorkingDistanceMax.ToRendarioType() || value < XtTileLayerLimits.WorkingDistanceMin.ToRendarioType())
					{ throw new ValidationException(string.Format("Must be between {0} and {1}", XtTileLayerLimits.WorkingDistanceMin.ToRendarioType().ToString("0.####"), XtTileLayerLimits.WorkingDistanceMax.ToRendarioType().ToString("0.####"))); }

					AcquisitionParameters.FixedWorkingDistance = value;
					OnPropertyChanged("FixedWorkingDistance");
				}
			}
		}

		private bool getWorkingDistanceEnabled;
		public bool GetWorkingDistanceEnabled
		{
			get { return getWorkingDistanceEnabled; }
			private set
			{
				getWorkingDistanceEnabled = value;
				OnPropertyChanged("GetWorkingDistanceEnabled");
			}
		}

		private bool workingDistance1Set;
		public bool WorkingDistance1Set
		{
			get { return workingDistance1Set; }
			private set
			{
				workingDistance1Set = value;
				OnPropertyChanged("WorkingDistance1Set");
			}
		}

		private bool workingDistance3Set;
		public bool WorkingDistance3Set
		{
			get { return workingDistance3Set; }
			private set
			{
				workingDistance3Set = value;
				OnPropertyChanged("WorkingDistance3Set");
			}
		}

		private bool workingDistance2Set;
		public bool WorkingDistance2Set
		{
			get { return workingDistance2Set; }
			private set
			{
				workingDistance2Set = value;
				OnPropertyChanged("WorkingDistance2Set");
			}
		}

		private bool interpolatedOptionsVisible;
		public bool InterpolatedOptionsVisible
		{
			get { return interpolatedOptionsVisible; }
			private set
			{
				interpolatedOptionsVisible = value;
				OnPropertyChanged("InterpolatedOptionsVisible");
			}
		}
		 

		/// <summary>
		/// Each command is created on first read and cached in its field, so bindings receive the
		/// same instance on later reads.
		/// </summary>
		private ICommand getWorkingDistanceCommand;
		public ICommand GetWorkingDistanceCommand
		{
			get
			{
				return getWorkingDistanceCommand ??
					   (getWorkingDistanceCommand = new RelayCommand(param => GetWorkingDistance()));
			}
		}

		private ICommand getWorkingDistanceCommand3;
		public ICommand GetWorkingDistanceCommand3
		{
			get
			{
				return getWorkingDistanceCommand3 ??
					   (getWorkingDistanceCommand3 = new RelayCommand(param => GetWorkingDistance3()));
			}
		}

		private ICommand getWorkingDistanceCommand2;
		public ICommand GetWorkingDistanceCommand2
		{
			get
			{
				return getWorkingDistanceCommand2 ??
					   (getWorkingDistanceCommand2 = new RelayCommand(param => GetWorkingDistance2()));
			}
		}

		private ICommand getWorkingDistanceCommand1;
		public ICommand GetWorkingDistanceCommand1
		{
			get
			{
				return getWorkingDistanceCommand1 ??
					   (getWorkingDistanceCommand1 = new RelayCommand(param => GetWorkingDistance1()));
			}
		}

		private ICommand resetWorkingDistancesCommand;
		public ICommand ResetWorkingDistancesCommand
		{
			get
			{
				return resetWorkingDistancesCommand ??
					   (resetWorkingDistancesCommand = new RelayCommand(param => ResetWorkingDistances()));
			}
		}

		/// <summary>
		/// Derived from the layer's pixel format rather than the parameters: 16 bits per pixel
		/// reads as true, and writing selects Gray16 or Gray8.
		/// </summary>
		public bool Use16bit
		{
			get
			{
				return CurrentTileLayer != null ? CurrentTileLayer.PixelFormat.BitsPerPixel == 16 : false;
			}
			set
			{
				if (CurrentTileLayer != null)
				{
					CurrentTileLayer.PixelFormat = value ? PixelFormats.Gray16 : PixelFormats.Gray8;
					OnPropertyChanged("Use16bit");
				}
			}
		}

		private bool use16bitEnabled;
		public bool Use16bitEnabled
		{
			get { return use16bitEnabled; }
			set
			{
				if (use16bitEnabled != value)
				{
					use16bitEnabled = value;
					OnPropertyChanged("Use16bitEnabled");
				}
			}
		}

		private ICommand acquireCommand;
		public ICommand AcquireCommand
		{
			get
			{
				return acquireCommand ??
					   (acquireCommand = new RelayCommand(param => AcquireTiles()));
			}
		}

		private bool acquireEnabled;
		/// <summary>
		/// Set by UpdateState and cleared by AcquireTiles after a successful start.
		/// </summary>
		public bool AcquireEnabled
		{
			get { return acquireEnabled; }
			private set
			{ 
				acquireEnabled = value;
				OnPropertyChanged("AcquireEnabled"); 
			}
		}

		private string acquireButtonToolTip;
		public string AcquireButtonToolTip
		{
			get { return acquireButtonToolTip; }
			set 
			{
				if (acquireButtonToolTip != value)
				{
					acquireButtonToolTip = value;
					OnPropertyChanged("AcquireButtonToolTip");

				}
			}
		}

		private bool totalTimeIsTooLong;
		/// <summary>
		/// The long-acquisition warning appears only on a change to true, and only while the
		/// manager's DisplayCriticalAcquisitionTimeWarning is set. Choosing the dialog's
		/// don't-show-again option clears that flag on the manager.
		/// </summary>
		public bool TotalTimeIsTooLong
		{
			get { return totalTimeIsTooLong; }
			set
			{
				if (totalTimeIsTooLong != value)
				{
					totalTimeIsTooLong = value;
					OnPropertyChanged("TotalTimeIsTooLong");

					//See if user should be warned about long acquisitions.
					XtTileLayerManager manager = tileLayerManager as XtTileLayerManager;
					if (totalTimeIsTooLong && manager != null && manager.DisplayCriticalAcquisitionTimeWarning)
					{
						bool dontShowAgain;
						IMessageService messageService = serviceFactory.GetService<IMessageService>();
						messageService.ShowMessage("The acquisition parameters selected will result in an unusually long acquisition time. Please verify the settings.",
													"Warning",
													ShowMessageButtons.Close,
													ShowMessageImage.Warning,
													null,
													out dontShowAgain);

						if (dontShowAgain)
						{ manager.DisplayCriticalAcquisitionTimeWarning = false; }
					}
				}
			}
		}

		private TimeSpan totalTimeNeeded;
		public TimeSpan TotalTimeNeeded
		{
			get { return totalTimeNeeded; }
			set
			{
				if (totalTimeNeeded != value)
				{
					totalTimeNeeded = value;
					OnPropertyChanged("TotalTimeNeeded");
				}
			}
		}

		/// <summary>
		/// Uses the XT tile layer manager's estimate for the current layer. With another manager
		/// type or no layer, the time is zero and not too long. For example, an estimate of 3 h
		/// against a critical time of 2 h sets TotalTimeIsTooLong.
		/// </summary>
		private void UpdateTimeNeeded()
		{
			XtTileLayerManager manager = tileLayerManager as XtTileLayerManager;
			if (CurrentTileLayer != null && manager != null)
			{
				TotalTimeNeeded = manager.EstimateAcquisitionTime(CurrentTileLayer);
				TotalTimeIsTooLong = (TotalTimeNeeded > manager.CriticalTileAcquisitionTime);
			}
			else
			{
				TotalTimeNeeded = TimeSpan.Zero;
				TotalTimeIsTooLong = false;
			}
		}

		/// <summary>
		/// Reuses a job already queued for this layer or creates a new one, then refreshes its
		/// layer Guid, name and needed disk space. An empty queue starts at once. With a non-empty,
		/// ready queue the user picks Yes to clear the queue and start, No to queue only, or
		/// Cancel. While jobs run, the user is asked whether to append the job. A failed QueueJob
		/// stops the method.
		/// </summary>
		public void AcquireTiles()
		{
			XtTileSetAcquistionJob job = FindJob();

			if (job == null)
			{
				job = new XtTileSetAcquistionJob();
			}

			job.TileLayerGuid = CurrentTileLayer.Guid;
			job.DisplayName = string.Format("Acquire {0}", CurrentTileLayer.DisplayName);
			job.DataSpaceNeeded = DiskSpaceNeeded.SpaceNeeded;

			// beginJob is true for an empty queue, or after the user chose to clear a non-empty
			// one.
			bool beginJob = (jobDirector.QueuedJobs.Count == 0);
		    if(jobDirector.QueuedJobs.Count != 0)
		    {
                if (jobDirector.State == JobState.Ready)
                {
					ShowMessageResult result = messageService.ShowMessage("There are currently jobs in the queue, would you like to clear the queue and begin acquiring?\n\tSelect \"No\" to simply queue the job.\n\tSelect \"Cancel\" to take no action.",
																		  "Acquire Tiles", ShowMessageButtons.YesNoCancel, ShowMessageImage.Question);
                    if(result == ShowMessageResult.Yes)
                    {
                        jobDirector.ClearQueue();
                        if (!jobDirector.QueueJob(job))
                        { return; }
                        beginJob = true;
                    }
					else if (result == ShowMessageResult.No)
					{
						// A job that is already queued is not queued a second time.
						if (FindJob() == null && !jobDirector.QueueJob(job))
						{ return; }
					}
					else if (result == ShowMessageResult.Cancel)
					{
						return;
					}
                    
                }
                else
                {
					if (FindJob() == null)
					{
						ShowMessageResult result = messageService.ShowMessage("There are currently jobs running, would you like to add this acquisition to the queue?",
																			  "Acquire Tiles", ShowMessageButtons.YesNo, ShowMessageImage.Question);
						if (result == ShowMessageResult.Yes && !jobDirector.QueueJob(job))
						{ return; }
					}
                }
            }

            if (beginJob)
            {
				// The job is queued if still absent, and a successful TryStart disables the
				// acquire button.
				if (FindJob() == null && !jobDirector.QueueJob(job))
				{ return; }
				if (jobDirector.TryStart())
				{ AcquireEnabled = false; }	
            }
		}

		/// <summary>
		/// Returns the first queued XT acquisition job whose TileLayerGuid matches the current
		/// layer, or null. CurrentTileLayer must be set.
		/// </summary>
		private XtTileSetAcquistionJob FindJob()
		{
			XtTileSetAcquistionJob job = null;

			foreach(IJob queuedJob in jobDirector.QueuedJobs)
			{
				if (queuedJob is XtTileSetAcquistionJob && ((XtTileSetAcquistionJob)queuedJob).TileLayerGuid == CurrentTileLayer.Guid)
				{
					job = (XtTileSetAcquistionJob)queuedJob;
					break;
				}
			}

			return job;
		}

		/// <summary>
		/// Reads the distance for the stored beam, or for the current beam when none is stored, and
		/// stores it through FixedWorkingDistance. The value therefore passes the same range check
		/// and may throw ValidationException.
		/// </summary>
		public void GetWorkingDistance()
		{
			if (xtMicroscopeManager != null)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				FixedWorkingDistance = xtMicroscopeManager.GetWorkingDistance(beamType);
			}
		}

		/// <summary>
		/// Records one interpolation point as a pair of distance and current stage position. It
		/// needs WdInterpolationData, which the WorkingDistanceOption setter creates for
		/// Interpolated. Debounce runs even without a manager.
		/// </summary>
		public void GetWorkingDistance1()
		{
			if (xtMicroscopeManager != null)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.WdInterpolationData.WorkingDistance1 = xtMicroscopeManager.GetWorkingDistance(beamType);
				AcquisitionParameters.WdInterpolationData.StageLocation1 = xtMicroscopeManager.CurrentStagePosition.ToSalPosition();
            }

            Debounce();
        }

		/// <summary>
		/// Same as GetWorkingDistance1, for the second point.
		/// </summary>
		public void GetWorkingDistance2()
		{
			if (xtMicroscopeManager != null)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.WdInterpolationData.WorkingDistance2 = xtMicroscopeManager.GetWorkingDistance(beamType);
				AcquisitionParameters.WdInterpolationData.StageLocation2 = xtMicroscopeManager.CurrentStagePosition.ToSalPosition();
            }

            Debounce();
        }

		/// <summary>
		/// Same as GetWorkingDistance1, for the third point.
		/// </summary>
		public void GetWorkingDistance3()
		{
			if (xtMicroscopeManager != null)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.WdInterpolationData.WorkingDistance3 = xtMicroscopeManager.GetWorkingDistance(beamType);
                AcquisitionParameters.WdInterpolationData.StageLocation3 = xtMicroscopeManager.CurrentStagePosition.ToSalPosition();
			}

            Debounce();
        }

		/// <summary>
		/// Clears only the three distances; the stage locations stay. XtWdInterpolationData skips a
		/// point whose distance is null, so the adapter built in UpdateState then copies no points.
		/// </summary>
		public void ResetWorkingDistances()
		{
			AcquisitionParameters.WdInterpolationData.WorkingDistance1 = null;
			AcquisitionParameters.WdInterpolationData.WorkingDistance2 = null;
			AcquisitionParameters.WdInterpolationData.WorkingDistance3 = null;

            Debounce();
        }

		/// <summary>
		/// Uses the microscope's resolution options and dwell list for the beam when connected and
		/// the beam is available; otherwise it installs fixed lists of resolutions and dwell times.
		/// Both paths end by evaluating resolution, dwell time and beam type again.
		/// </summary>
		protected virtual void UpdateBeamSpecificProperties(BeamType beamType)
		{
			if (xtMicroscopeManager != null && xtMicroscopeManager.IsConnected && xtMicroscopeManager.AvailableBeams.Contains(beamType)) 
			{
                AvailableResolutions = xtMicroscopeManager.GetAvailableResolutionOptions(beamType);
                DwellTimeList = xtMicroscopeManager.GetDwellTimeList(beamType);
				// The support flags come from the limits object, so XtTileLayerLimits must be set
				// on the connected path.
				ScanInterlacingSupported = XtTileLayerLimits.ScanInterlacingSupported;
				lineIntegrationSupported = XtTileLayerLimits.LineIntegrationSupported;
			}
			else 
			{
				AvailableResolutions = new List<ScanResolutionOption> { new ScanResolutionOption(new ScanResolution(512,   442)), 
																		new ScanResolutionOption(new ScanResolution(1024,  884)), 
																		new ScanResolutionOption(new ScanResolution(2048,  1768)), 
																		new ScanResolutionOption(new ScanResolution(4096,  3536)), 
																		new ScanResolutionOption(new ScanResolution(768,   512)), 
																		new ScanResolutionOption(new ScanResolution(1536,  1024)), 
																		new ScanResolutionOption(new ScanResolution(3072,  2048)),
																		new ScanResolutionOption(new ScanResolution(6144,  4096)),
																		new ScanResolutionOption(new ScanResolution(4096,  4096)),
                                                                        new ScanResolutionOption(new ScanResolution(8192,  8192)) };

                List<Dwell> list = new List<Dwell> {new Dwell(300, TimeUnit.NanoSeconds),
                                                    new Dwell(1, TimeUnit.MicroSeconds),
                                                    new Dwell(3, TimeUnit.MicroSeconds),
													new Dwell(10, TimeUnit.MicroSeconds),
                                                    new Dwell(30, TimeUnit.MicroSeconds),
                                                    new Dwell(100, TimeUnit.MicroSeconds),
                                                    new Dwell(300, TimeUnit.MicroSeconds),
                                                    new Dwell(500, TimeUnit.MicroSeconds),
                                                    new Dwell(1, TimeUnit.MilliSeconds)};
				DwellTimeList = new ReadOnlyCollection<Dwell>(list);
			}

			EvaluateAcquisitionParameters();
		}

		/// <summary>
		/// Skipped when there are no parameters, because each evaluator dereferences them.
		/// </summary>
		protected void EvaluateAcquisitionParameters()
		{
			if (AcquisitionParameters != null)
			{
				EvaluateResolution();
				EvaluateDwellTime();
				EvaluateBeamType();
			}
		}

		#region Dwell Time
		/// <summary>
		/// A null stored dwell counts as invalid. The warning shows only while the layer has no
		/// acquired tiles. ReadOnlyDwellTime receives the clamped value when valid and the
		/// unchanged value when invalid, because VerifyDwell leaves an invalid value as it is.
		/// Exactly one of the editable and read-only displays is visible.
		/// </summary>
		private void EvaluateDwellTime()
		{
			Dwell dwell = AcquisitionParameters.DwellTime;
			bool isValid = (dwell != null) ? VerifyDwell(ref dwell) : false;
			DwellTimeWarningVisible = !isValid && !CurrentTileLayer.HasAcquiredTiles;
			ReadOnlyDwellTime = dwell;
			DwellTimeIsVisible = isValid;
			ReadOnlyDwellTimeIsVisible = !isValid;
		}
		#endregion

		#region Beam Type
		/// <summary>
		/// A microscope type is valid when there is no manager, no stored beam, or the stored beam
		/// is among the available beams. A GDI type is valid when there is no manager or the GDI
		/// name is still configured in the settings. An invalid type switches to the read-only
		/// display, with the warning shown only before any tiles are acquired.
		/// </summary>
		private void EvaluateBeamType()
		{
			if (AcquisitionParameters.AcquisitionType == AcquisitionType.Microscope)
			{
				BeamTypeOk = xtMicroscopeManager != null && AcquisitionParameters.BeamType != null ? xtMicroscopeManager.AvailableBeams.Contains((BeamType)AcquisitionParameters.BeamType) : true;
				ReadOnlyBeamType = AcquisitionParameters.BeamType != null ? ((BeamType)AcquisitionParameters.BeamType).ToString() : string.Empty;
			}
			else
			{
				BeamTypeOk = xtMicroscopeManager == null || FindGdi(AcquisitionParameters.GdiParameters.Name);
				ReadOnlyBeamType = AcquisitionParameters.GdiParameters.Name;
			}
			BeamTypeWarningVisible = !BeamTypeOk && !CurrentTileLayer.HasAcquiredTiles;

			BeamTypeVisible = BeamTypeOk;
			ReadOnlyBeamTypeIsVisible = !BeamTypeOk;
		}

		/// <summary>
		/// Exact, case-sensitive comparison of the name against the configured GDI entries.
		/// </summary>
		private bool FindGdi(string name)
		{
			foreach(GdiEntry entry in xtAppSettings.GdiEntries)
			{
				if (entry.Name.Equals(name))
				{ return true; }
			}

			return false;
		}
		#endregion

		#region Scan Resolution
		/// <summary>
		/// Counts enabled quads, Quad1 included; more than one with a square tile is unsupported
		/// for multi-image. The tile size must also match an available option exactly, and that
		/// option is then selected. GDI is always accepted. For example, a 4096x4096 tile with
		/// Quad1 and Quad2 enabled and 4096x4096 in the list is valid but not multi-image capable,
		/// so ResolutionOk is false and the problem is NotSupportedByMultiImage.
		/// </summary>
		private void EvaluateResolution()
		{
			bool supportedForMultiImage = true;
			int linkedLayerCount = 0;
			if (Quad1ViewModel != null && Quad1ViewModel.Enabled)
			{
				linkedLayerCount++;
			}
			if (Quad2ViewModel != null && Quad2ViewModel.Enabled)
			{
				linkedLayerCount++;
			}
			if (Quad3ViewModel != null && Quad3ViewModel.Enabled)
			{
				linkedLayerCount++;
			}
			if (Quad4ViewModel != null && Quad4ViewModel.Enabled)
			{
				linkedLayerCount++;
			}
			if (linkedLayerCount > 1)
			{
				if (IsBigSnapshot(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight))
				{
					supportedForMultiImage = false;
				}
			}


			bool valid = false;
			if (AvailableResolutions != null)
			{
				foreach(ScanResolutionOption option in AvailableResolutions)
				{
					if (option.ScanResolution.Width == CurrentTileLayer.TilePixelWidth)
					{
						if (option.ScanResolution.Height == CurrentTileLayer.TilePixelHeight)
						{
							ScanResolutionOption = option;
							valid = true;
							break;
						}
					}
				}
			}
			

			bool isGdi = AcquisitionParameters.AcquisitionType == AcquisitionType.GDI;
			ResolutionOk = isGdi || (valid && supportedForMultiImage);
			// NotSupportedByMicroscope takes precedence over the multi-image problem.
			// resolutionProblem is set even for GDI, where ResolutionOk is already true. Only the
			// fully valid case writes the tile size back into the parameters.
			if (!valid)
			{
				resolutionProblem = ResolutionProblem.NotSupportedByMicroscope;
			}
			else if (!supportedForMultiImage)
			{
				resolutionProblem = ResolutionProblem.NotSupportedByMultiImage;
			}
			else
			{
				resolutionProblem = ResolutionProblem.None;
				AcquisitionParameters.ScanResolution = new ScanResolution(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);
			}


			
			ScanResolutionWarningVisible = !ResolutionOk && !CurrentTileLayer.HasAcquiredTiles;
			ReadOnlyScanResolution = new ScanResolution(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);

			// GDI hides both resolution displays; its resolution appears through GdiResolution
			// instead.
			ScanResolutionIsVisible = !isGdi && ResolutionOk;
			ReadOnlyScanResolutionIsVisible = !isGdi && !ResolutionOk;

		}
		#endregion

		#region XtTileLayerLimits Changed Handlers
		/// <summary>
		/// Each limits change rebuilds the beam-specific lists for the stored beam. Nothing happens
		/// when no beam is stored, as after a GDI selection made here. AcquisitionParameters must
		/// not be null.
		/// </summary>
		private void XtTileLayerLimits_TileHfwLimitsChanged(object sender, EventArgs e)
		{
            if (AcquisitionParameters.BeamType != null)
            { UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
		}

		private void XtTileLayerLimits_WorkingDistanceLimitsChanged(object sender, EventArgs e)
		{
            if (AcquisitionParameters.BeamType != null)
            { UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
		}

		private void XtTileLayerLimits_HfwLimitsChanged(object sender, EventArgs e)
		{
            if (AcquisitionParameters.BeamType != null)
            { UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
		}

		private void XtTileLayerLimits_DwellTimeLimitsChanged(object sender, EventArgs e)
		{
			if (AcquisitionParameters.BeamType != null)
			{ UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
		}

		void XtTileLayerLimits_LineIntegrationLimitsChanged(object sender, EventArgs e)
		{
			if (AcquisitionParameters.BeamType != null)
			{ UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
		}

		void XtTileLayerLimits_ScanInterlacingLimitsChanged(object sender, EventArgs e)
		{
			if (AcquisitionParameters.BeamType != null)
			{ UpdateBeamSpecificProperties((BeamType)AcquisitionParameters.BeamType); }
		}
#endregion

        /// <summary>
        /// After the base class switches layers, derives the lists and the selected type the same
        /// way the constructor does and builds the quads again. It then raises notifications for
        /// the properties read straight from the parameters or the layer, so bindings read them
        /// again.
        /// </summary>
        protected override void OnCurrentLayerSet()
        {
            base.OnCurrentLayerSet();

            if (AcquisitionParameters != null)
            {
                BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
                UpdateBeamSpecificProperties(beamType);

                foreach (AcquisitionTypeDesc desc in AvailableAcquisitionTypes)
                {
                    if (desc.AcquisitionType == AcquisitionParameters.AcquisitionType)
                    {
                        if (
                                (desc.AcquisitionType == AcquisitionType.Microscope && desc.BeamType == beamType) ||
                                (desc.AcquisitionType == AcquisitionType.GDI && desc.DisplayName == AcquisitionParameters.GdiParameters.Name)
                            )
                        {
                            selectedAcquisitionTypeIndex = AvailableAcquisitionTypes.IndexOf(desc);
                            OnPropertyChanged("SelectedAcquisitionTypeIndex");
                        }
                    }
                }
            }

            PopulateQuads();

            OnPropertyChanged("NumberOfFrames");
            OnPropertyChanged("DwellTime");
            OnPropertyChanged("LineIntegration");
            OnPropertyChanged("ScanInterlacing");
            OnPropertyChanged("BeamType");

            OnPropertyChanged("FixedWorkingDistance");
            OnPropertyChanged("WorkingDistanceOption");


            //Read only properties
            OnPropertyChanged("BeamCurrentChecked");
            OnPropertyChanged("BeamCurrent");
            OnPropertyChanged("HighVoltageChecked");
            OnPropertyChanged("HighVoltage");
            OnPropertyChanged("LensModeChecked");
            OnPropertyChanged("LensMode");
            OnPropertyChanged("TiltCorrectionChecked");
            OnPropertyChanged("TiltCorrection");
            OnPropertyChanged("BeamStigmation");
            OnPropertyChanged("BeamStigmationX");
            OnPropertyChanged("BeamStigmationY");
            OnPropertyChanged("StigOption");
            OnPropertyChanged("DetectorSettingsChecked");
            OnPropertyChanged("DetectorSettings");


            OnPropertyChanged("AutoContrastBrightnessEnabled");
            OnPropertyChanged("SelectedAcquisitionType");
            OnPropertyChanged("Quad1Checked");
            OnPropertyChanged("Quad2Checked");
            OnPropertyChanged("Quad3Checked");
            OnPropertyChanged("Quad4Checked");

            OnPropertyChanged("Use16bit");

            OnPropertyChanged("TotalTimeNeeded");
            OnPropertyChanged("TotalTimeIsTooLong");
        }

        protected override void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            base.OnCurrentTileLayerPropertyChanged(propertyName);
        }

		#region Resolution
		private ScanResolution readOnlyScanResolution;
		public ScanResolution ReadOnlyScanResolution
		{
			get { return readOnlyScanResolution; }
			set
			{
				if (!readOnlyScanResolution.Equals(value))
				{
					readOnlyScanResolution = value;
					OnPropertyChanged("ReadOnlyScanResolution");
				}
			}
		}

		private bool readOnlyScanResolutionIsVisible;
		public bool ReadOnlyScanResolutionIsVisible
		{
			get { return readOnlyScanResolutionIsVisible; }
			set
			{
				if (readOnlyScanResolutionIsVisible != value)
				{
					readOnlyScanResolutionIsVisible = value;
					OnPropertyChanged("ReadOnlyScanResolutionIsVisible");
				}
			}
		}

		private bool scanResolutionIsVisible;
		public bool ScanResolutionIsVisible
		{
			get { return scanResolutionIsVisible; }
			set
			{
				if (scanResolutionIsVisible != value)
				{
					scanResolutionIsVisible = value;
					OnPropertyChanged("ScanResolutionIsVisible");
				}
			}
		}

		private ICommand scanResolutionWarningCommand;
		public ICommand ScanResolutionWarningCommand
		{
			get
			{
				return scanResolutionWarningCommand ??
					   (scanResolutionWarningCommand = new RelayCommand(param => ScanResolutionWarningClicked()));
			}
		}

		/// <summary>
		/// On Yes, chooses among the microscope's enabled options for the current beam the one
		/// whose width is closest to the tile width. Height is not compared, and ties keep the
		/// earlier option. For the multi-image problem, options whose ScanResolution reports
		/// IsBigSnapshot are skipped. For example, a 1000x700 tile with options 768x512 and
		/// 1024x884 gives 1024x884, since 24 is less than 232. If nothing qualifies, null goes to
		/// SetScanResolution, which then leaves the layer unchanged.
		/// </summary>
		private void ScanResolutionWarningClicked()
		{
			string message;
			if(resolutionProblem == ResolutionProblem.NotSupportedByMicroscope)
			{
				message = string.Format("The current scan resolution, {0}x{1}, is not available on this microscope.  Would you like to resolve to the nearest resolution?", CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);
			}
			else
			{
				message = string.Format("The current scan resolution, {0}x{1}, is not supported for multi-image acquisitions.  Would you like to resolve to the nearest resolution?", CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);
			}

			
			if(messageService.ShowMessage(message, "Unsupported Scan Resolution", ShowMessageButtons.YesNo, ShowMessageImage.Question) == ShowMessageResult.Yes)
			{
				ScanResolution current = new ScanResolution(CurrentTileLayer.TilePixelWidth, CurrentTileLayer.TilePixelHeight);
				ScanResolutionOption nearest = null;
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				foreach (ScanResolutionOption option in xtMicroscopeManager.GetAvailableResolutionOptions(beamType))
				{
					if (option.Enabled)
					{
						if (resolutionProblem == ResolutionProblem.NotSupportedByMicroscope || (resolutionProblem == ResolutionProblem.NotSupportedByMultiImage && !option.ScanResolution.IsBigSnapshot()))
						{
							if (nearest != null)
							{
								if (Math.Abs(nearest.ScanResolution.Width - current.Width) > Math.Abs(option.ScanResolution.Width - current.Width))
								{
									nearest = option;
								}
							}
							else
							{
								nearest = option;
							}
						}
					}
				}

				SetScanResolution(nearest);
			}
		}

		private bool scanResolutionWarningVisible;
		public bool ScanResolutionWarningVisible
		{
			get { return scanResolutionWarningVisible; }
			set
			{
				if (scanResolutionWarningVisible != value)
				{
					scanResolutionWarningVisible = value;
					OnPropertyChanged("ScanResolutionWarningVisible");
				}
			}
		}
		#endregion

		#region Dwell Time
		private bool dwellTimeWarningVisible;
		public bool DwellTimeWarningVisible
		{
			get { return dwellTimeWarningVisible; }
			set
			{
				if (dwellTimeWarningVisible != value)
				{
					dwellTimeWarningVisible = value;
					OnPropertyChanged("DwellTimeWarningVisible");
				}
			}
		}

		private Dwell readOnlyDwellTime;
		public Dwell ReadOnlyDwellTime
		{
			get { return readOnlyDwellTime; }
			set
			{
				if (readOnlyDwellTime != value)
				{
					readOnlyDwellTime = value;
					OnPropertyChanged("ReadOnlyDwellTime");
				}
			}
		}

		private bool dwellTimeIsVisible;
		public bool DwellTimeIsVisible
		{
			get { return dwellTimeIsVisible; }
			set
			{
				if (dwellTimeIsVisible != value)
				{
					dwellTimeIsVisible = value;
					OnPropertyChanged("DwellTimeIsVisible");
				}
			}
		}

		private bool readOnlyDwellTimeIsVisible;
		public bool ReadOnlyDwellTimeIsVisible
		{
			get { return readOnlyDwellTimeIsVisible; }
			set
			{
				if (readOnlyDwellTimeIsVisible != value)
				{
					readOnlyDwellTimeIsVisible = value;
					OnPropertyChanged("ReadOnlyDwellTimeIsVisible");
				}
			}
		}

		private ReadOnlyCollection<Dwell> dwellTimeList;
		public ReadOnlyCollection<Dwell> DwellTimeList
		{
			get { return dwellTimeList; }
			protected set
			{
				if (dwellTimeList != value)
				{
					dwellTimeList = value;
					OnPropertyChanged("DwellTimeList");
				}
			}
		}

		private ICommand dwellTimeWarningCommand;
		public ICommand DwellTimeWarningCommand
		{
			get
			{
				return dwellTimeWarningCommand ??
					   (dwellTimeWarningCommand = new RelayCommand(param => DwellTimeWarningClicked()));
			}
		}

		/// <summary>
		/// On Yes, moves a dwell that is null or outside the limits to the nearest limit through
		/// the DwellTime setter, which validates it again. For example, with limits of 100 ns and 3
		/// ms, 10 ms becomes 3 ms. A value already inside the limits is left alone. Each read of
		/// DwellTime here runs VerifyDwell again.
		/// </summary>
		private void DwellTimeWarningClicked()
		{
			string message = string.Format("The current dwell, {0}, is not available on this microscope.  Would you like to resolve?", DwellTime);
			if(messageService.ShowMessage(message, "Unsupported Dwell Time", ShowMessageButtons.YesNo, ShowMessageImage.Question) == ShowMessageResult.Yes)
			{
				Dwell min = new Dwell(XtTileLayerLimits.DwellTimeMinSeconds, TimeUnit.Seconds);
				Dwell max = new Dwell(XtTileLayerLimits.DwellTimeMaxSeconds, TimeUnit.Seconds);

				if (DwellTime == null || DwellTime < min)
				{
					DwellTime = min;
				}
				else if (DwellTime > max)
				{
					DwellTime = max;
				}

				Debounce();
			}
		}
		#endregion

		#region Beam Type
		private bool beamTypeVisible;
		public bool BeamTypeVisible
		{
			get { return beamTypeVisible; }
			set
			{
				if (beamTypeVisible != value)
				{
					beamTypeVisible = value;
					OnPropertyChanged("BeamTypeVisible");
				}
			}
		}

		private string readOnlyBeamType;
		public string ReadOnlyBeamType
		{
			get { return readOnlyBeamType; }
			set
			{
				if (readOnlyBeamType != value)
				{
					readOnlyBeamType = value;
					OnPropertyChanged("ReadOnlyBeamType");
				}
			}
		}

		private bool readOnlyBeamTypeIsVisible;
		public bool ReadOnlyBeamTypeIsVisible
		{
			get { return readOnlyBeamTypeIsVisible; }
			set
			{
				if (readOnlyBeamTypeIsVisible != value)
				{
					readOnlyBeamTypeIsVisible = value;
					OnPropertyChanged("ReadOnlyBeamTypeIsVisible");
				}
			}
		}

		private bool beamTypeWarningVisible;
		public bool BeamTypeWarningVisible
		{
			get { return beamTypeWarningVisible; }
			set
			{
				if (beamTypeWarningVisible != value)
				{
					beamTypeWarningVisible = value;
					OnPropertyChanged("BeamTypeWarningVisible");
				}
			}
		}

		private ICommand beamTypeWarningCommand;
		public ICommand BeamTypeWarningCommand
		{
			get
			{
				return beamTypeWarningCommand ??
					   (beamTypeWarningCommand = new RelayCommand(param => BeamTypeWarning()));
			}
		}

		/// <summary>
		/// The message names the GDI entry or the beam. On Yes, index 0 is selected, which
		/// PopulateAvailableAcquisitionTypes fills with the first available beam when any exists.
		/// </summary>
		private void BeamTypeWarning()
		{
			BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
			string name = AcquisitionParameters.AcquisitionType == AcquisitionType.GDI ? AcquisitionParameters.GdiParameters.Name : beamType.ToString();
			string message = string.Format("The acquisition type, {0}, is not available on this microscope.  Would you like to resolve?", name);
			if (messageService.ShowMessage(message, "Unsupported Acquisition Type", ShowMessageButtons.YesNo, ShowMessageImage.Question) == ShowMessageResult.Yes)
			{
				SetAcquisitionType(0);
				Debounce();
			}
		}
		#endregion

		#region HFW Visibility
		private bool hfwIsVisible;
		public bool HfwIsVisible
		{
			get { return hfwIsVisible; }
			set
			{
				if (hfwIsVisible != value)
				{
					hfwIsVisible = value;
					OnPropertyChanged("HfwIsVisible");
				}
			}
		}

		private bool gdiHfwIsVisible;
		public bool GdiHfwIsVisible
		{
			get { return gdiHfwIsVisible; }
			set
			{
				if (gdiHfwIsVisible != value)
				{
					gdiHfwIsVisible = value;
					OnPropertyChanged("GdiHfwIsVisible");
				}
			}
		}
		#endregion

		#region GDI
		private string gdiResolution;
		public string GdiResolution
		{
			get { return gdiResolution; }
			set
			{
				if (gdiResolution != value)
				{
					gdiResolution = value;
					OnPropertyChanged("GdiResolution");
				}
			}
		}

		private bool gdiResolutionIsVisible;
		public bool GdiResolutionIsVisible
		{
			get { return gdiResolutionIsVisible; }
			set
			{
				if (gdiResolutionIsVisible != value)
				{
					gdiResolutionIsVisible = value;
					OnPropertyChanged("GdiResolutionIsVisible");
				}
			}
		}

		private bool gdiSetupIsVisible;
		public bool GdiSetupIsVisible
		{
			get { return gdiSetupIsVisible; }
			set
			{
				if (gdiSetupIsVisible != value)
				{
					gdiSetupIsVisible = value;
					OnPropertyChanged("GdiSetupIsVisible");
				}
			}
		}

		private bool gdiSetupIsEnabled;
		public bool GdiSetupIsEnabled
		{
			get { return gdiSetupIsEnabled; }
			set
			{
				if (gdiSetupIsEnabled != value)
				{
					gdiSetupIsEnabled = value;
					OnPropertyChanged("GdiSetupIsEnabled");
				}
			}
		}

		private ICommand gdiSetupCommand;
		public ICommand GdiSetupCommand
		{
			get
			{
				return gdiSetupCommand ??
					   (gdiSetupCommand = new RelayCommand(param => GdiSetup()));
			}
		}

		/// <summary>
		/// Reuses the stored project Guid, or creates one when it is empty, and records the project
		/// name and Guid in the GDI parameters before loading the setup activity from the
		/// configured assembly. Unless the detector reports NotReadyWontAllowRun, a cancellable
		/// working dialog opens and Execute runs on a thread-pool thread, and the result comes back
		/// through GdiSetupDone. Any exception here is logged and shown to the user.
		/// </summary>
		private void GdiSetup()
		{
			try
			{
				Guid projectGuid = Guid.Empty.Equals(AcquisitionParameters.GdiParameters.ProjectGuid) ? Guid.NewGuid() : AcquisitionParameters.GdiParameters.ProjectGuid;
				ProjectInfo projectInfo = new ProjectInfo(projectGuid, applicationService.CurrentProject.DisplayName, CurrentTileLayer.Rows, CurrentTileLayer.Columns);
				AcquisitionParameters.GdiParameters.ProjectGuid = projectGuid;
				AcquisitionParameters.GdiParameters.ProjectName = applicationService.CurrentProject.DisplayName;
				projectInfo.Rows = CurrentTileLayer.Rows;
				projectInfo.Columns = CurrentTileLayer.Columns;
				AcquisitionParameters.GdiParameters.CustomParameters = (AcquisitionParameters.GdiParameters.CustomParameters ?? new Dictionary<string, object>());

				IGenericInterfaceFactory genericDetectorFactory = new GenericInterfaceFactory();
				setupActivity = genericDetectorFactory.CreateSetupActivity(AcquisitionParameters.GdiParameters.AssemblyPath);
				setupActivity.Initialize(projectInfo, AcquisitionParameters.GdiParameters.CustomParameters);
				IDetectorReadyResult result = setupActivity.IsDetectorReady();
				if (result.DetectorReadyState != DetectorReadyState.NotReadyWontAllowRun)
				{
					// workDlg and setupActivity are kept in fields so that cancellation and
					// completion can reach them.
					workDlg = messageService.ShowWorkingDialog("GDI Setup", "Waiting for GDI setup to complete...", true, workDlg_WorkingCanceled);
					System.Threading.ThreadPool.QueueUserWorkItem(GdiSetupThread, setupActivity);
				}
				else if (result.DetectorReadyState == DetectorReadyState.NotReadyAllowRun)
				{
					messageService.ShowMessage("GDI reports the detector is not ready: " + result.MessageString, "GDI Detector Not Ready", ShowMessageButtons.Close, ShowMessageImage.Warning);
				}
				else
				{
					messageService.ShowMessage("GDI reports the detector is not ready: " + result.MessageString, "GDI Detector Not Ready", ShowMessageButtons.Close, ShowMessageImage.Error);
				}
			}
			catch (Exception e)
			{
				Log.WriteException("Error Setting Up GDI", "InternalError", "TileSetEditViewModel", e);
				messageService.ShowMessage(e.Message, "Error Setting Up GDI", ShowMessageButtons.Close, ShowMessageImage.Error);
			}
		}

		/// <summary>
		/// Cancelling the working dialog asks the activity to stop, and a failure is only logged.
		/// Once Execute returns, the pool thread still posts its result to GdiSetupDone.
		/// </summary>
		void workDlg_WorkingCanceled(object sender, EventArgs e)
		{
			try
			{
				setupActivity.Stop();
			}
			catch (Exception ex)
			{
				Log.WriteException("Error Cancelling GDI Setup", "InternalError", "TileSetEditViewModel", ex);
			}
		}

		/// <summary>
		/// Called when setup is done from the UI thread.
		/// </summary>
		private void GdiSetupDone(ISetupActivityResult results)
		{
			// Stores the activity result. On success it takes the returned custom parameters, HFW
			// and resolution. If any of the three is missing, a dialog asks for them and its
			// answers replace all three unless it is cancelled. For example, a null HFW with a
			// cancelled dialog leaves HFW null, so SetupResult becomes Error. Complete values are
			// written to the layer's tile pixel size and to TileHfw. The activity is disposed when
			// it implements IDisposable, and the field is cleared in finally.
			try
			{
				if (workDlg != null)
				{
					workDlg.Close();
				}

				// SetupResult is written before the checks below, which can downgrade it to Error.
				AcquisitionParameters.GdiParameters.SetupResult = results.Result;
				if (results.Result == ActivityResult.Success)
				{
					AcquisitionParameters.GdiParameters.CustomParameters = results.CustomParameters;
					Length hfw = results.HorizontalFieldWidthMeters != null ? new Length(results.HorizontalFieldWidthMeters.Value, LinearUnit.Meters) : null;
					int? horzRes = results.HorizontalResolution;
					int? vertRes = results.VerticalResolution;

					if (hfw == null || horzRes == null || vertRes == null)
					{
						MissingGdiParamsViewModel vm = new MissingGdiParamsViewModel(hfw, horzRes, vertRes);
						gdiMissingParamsView.DataContext = vm;
						messageService.ShowCustomDialog("Missing Parameters", gdiMissingParamsView);
						
						if (!vm.Canceled)
						{
							hfw = vm.Hfw;
							horzRes = vm.HorizontalResolution;
							vertRes = vm.VerticalResolution;
						}
					}

					if (hfw == null || horzRes == null || vertRes == null)
					{
						AcquisitionParameters.GdiParameters.SetupResult = ActivityResult.Error;
						messageService.ShowMessage("Not all parameters provided.  The setup will have to be run again to complete.", "Parameters Needed", ShowMessageButtons.Close, ShowMessageImage.Warning);
					}
					else
					{
						CurrentTileLayer.TilePixelWidth = (int)horzRes;
						CurrentTileLayer.TilePixelHeight = (int)vertRes;
						TileHfw = hfw;
					}
				}
				else if (results.Result == ActivityResult.Interrupted)
				{
					messageService.ShowMessage("GDI Setup was stopped.  The setup will have to be run again to complete.", "GDI Setup Stopped", ShowMessageButtons.Close, ShowMessageImage.Warning);
				}
				else
				{
					Log.WriteException("GDI Setup encountered an error: " + results.MessageString, "InternalError", "TileSetEditViewModel", results.Exception);
					messageService.ShowMessage("GDI Setup encountered an error.  The setup will have to be run again to complete.\n\n" + results.MessageString, "GDI Setup Error", ShowMessageButtons.Close, ShowMessageImage.Error);
				}

				if (setupActivity is IDisposable)
				{
					((IDisposable)setupActivity).Dispose();
				}

				Debounce();
			}
			catch (Exception e)
			{
				Log.WriteException("Error Setting Up GDI", "InternalError", "TileSetEditViewModel", e);
				messageService.ShowMessage(e.Message, "Error Setting Up GDI", ShowMessageButtons.Close, ShowMessageImage.Error);
			}
			finally
			{
				setupActivity = null;
			}
		}

		/// <summary>
		/// Runs on a pool thread. An exception from Execute becomes an Error result that carries
		/// the current custom parameters and the exception message, so the error path still reaches
		/// GdiSetupDone to close the dialog and clean up.
		/// </summary>
		void GdiSetupThread(object o)
		{
			ISetupActivityResult result = null;

			try
			{
				ISetupActivity setupActivity = (ISetupActivity)o;
				result = setupActivity.Execute();
                
			}
			catch(Exception e)
			{
				Log.WriteException("Error Setting Up GDI", "InternalError", "TileSetEditViewModel", e);
				result = new SetupActivityResult(ActivityResult.Error, AcquisitionParameters.GdiParameters.CustomParameters, "GDI Setup threw an exception: " + e.Message, e);
			}

			IDispatcherService dispatcherService = serviceFactory.GetService<IDispatcherService>(); 

			dispatcherService.BeginInvoke(
				new Action<ISetupActivityResult>(GdiSetupDone),
				result);
			
		}
		#endregion

		#region Quads
		private bool quadSelectionIsEnabled;
		public bool QuadSelectionIsEnabled
		{
			get { return quadSelectionIsEnabled; }
			set
			{
				if (quadSelectionIsEnabled != value)
				{
					quadSelectionIsEnabled = value;
					OnPropertyChanged("QuadSelectionIsEnabled");
				}
			}
		}
		#endregion
		#endregion

		#region Read Only Properties
		/// <summary>
		/// Checked means a value is stored. Checking reads the current value from the microscope,
		/// and while disconnected that read stores nothing. Unchecking clears the stored value and
		/// notifies.
		/// </summary>
		public bool BeamCurrentChecked
		{
			get { return AcquisitionParameters != null && AcquisitionParameters.BeamCurrent != null; }
			set 
			{
				if(AcquisitionParameters != null && BeamCurrentChecked != value)
				{
					if(value)
					{ ReadBeamCurrent(); }
					else
					{ 
						AcquisitionParameters.BeamCurrent = null;
						OnPropertyChanged("BeamCurrentChecked");
						OnPropertyChanged("BeamCurrent");
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as BeamCurrentChecked, for the beam high voltage.
		/// </summary>
		public bool HighVoltageChecked
		{
			get { return AcquisitionParameters != null && AcquisitionParameters.BeamHighVoltage != null; }
			set
			{
				if(AcquisitionParameters != null && HighVoltageChecked != value)
				{
					if(value)
					{ ReadHighVoltage(); }
					else
					{ 
						AcquisitionParameters.BeamHighVoltage = null;
						OnPropertyChanged("HighVoltageChecked");
						OnPropertyChanged("HighVoltage");
					}
				}
			}
		}

		/// <summary>
		/// Also requires the settings' CanChangeLensMode; with it off this reads false even when a
		/// lens mode is stored.
		/// </summary>
		public bool LensModeChecked
		{
			get 
			{
				return AcquisitionParameters != null ? (AcquisitionParameters.LensMode != null && xtAppSettings.CanChangeLensMode) : false;
			}
			set
			{
				if(AcquisitionParameters != null && LensModeChecked != value)
				{
					if(value)
					{ ReadLensMode(); }
					else
					{ 
						AcquisitionParameters.LensMode = null;
						OnPropertyChanged("LensModeChecked");
						OnPropertyChanged("LensMode");
					}
				}
			}
		}

        /// <summary>
        /// Computed on each read. The two PropertyChanged handlers near the constructor raise its
        /// notification when either input changes.
        /// </summary>
        public bool LensModeEnabled
        {
            get
            {
                    return xtAppSettings.CanChangeLensMode && CanEditAcquisitionParameters;
            }
        }

		/// <summary>
		/// Same pattern as BeamCurrentChecked, for beam tilt correction.
		/// </summary>
		public bool TiltCorrectionChecked
		{
			get { return AcquisitionParameters != null && AcquisitionParameters.BeamTiltCorrection != null; }
			set
			{
				if(AcquisitionParameters != null && TiltCorrectionChecked != value)
				{
					if(value)
					{ ReadTiltCorrection(); }
					else
					{ 
						AcquisitionParameters.BeamTiltCorrection = null;
						OnPropertyChanged("TiltCorrectionChecked");
						OnPropertyChanged("TiltCorrection");
					}
				}
			}
		}

		/// <summary>
		/// A null stored value reads as false. UpdateState forces it to false when linked quads are
		/// enabled.
		/// </summary>
		public bool AutoContrastBrightnessEnabled
		{
			get { return AcquisitionParameters != null && AcquisitionParameters.AutoContrastBrightnessEnabled != null ? (bool)AcquisitionParameters.AutoContrastBrightnessEnabled : false; }
			set
			{
				if(AcquisitionParameters != null && AutoContrastBrightnessEnabled != value)
				{
					AcquisitionParameters.AutoContrastBrightnessEnabled = value;
					OnPropertyChanged("AutoContrastBrightnessEnabled"); 
				}
			}
		}

		public Ampere BeamCurrent
		{
			get { return AcquisitionParameters != null ? AcquisitionParameters.BeamCurrent : null; }
		}

		public Volt HighVoltage
		{
			get { return AcquisitionParameters != null ? AcquisitionParameters.BeamHighVoltage : null; }
		}

		/// <summary>
		/// The stored value is shown as its ElectronBeamLensMode enum name, or as an empty string
		/// when none is stored.
		/// </summary>
		public string LensMode
		{
			get { return AcquisitionParameters != null && AcquisitionParameters.LensMode != null ? ((ElectronBeamLensMode)AcquisitionParameters.LensMode).ToString() : string.Empty; }
		}

		/// <summary>
		/// Formats the on/off state, the tilt angle and the pre-tilt angle into one string, or
		/// returns an empty string when nothing is stored.
		/// </summary>
		public string TiltCorrection
		{
			get { return AcquisitionParameters != null && AcquisitionParameters.BeamTiltCorrection != null ? string.Format("{0}, Angle: {1}, PreTilt: {2}", (AcquisitionParameters.BeamTiltCorrection.Enabled ? "On" : "Off"), AcquisitionParameters.BeamTiltCorrection.TiltCorrectionAngle, AcquisitionParameters.BeamTiltCorrection.PreTiltCorrectionAngle) : string.Empty; }
		}
		#endregion

		#region Commands
		private ICommand readAllCommand;
		public ICommand ReadAllCommand
		{
			get
			{
				return readAllCommand ??
					   (readAllCommand = new RelayCommand(param => ReadAll()));
			}
		}

		private ICommand readBeamCurrentCommand;
		public ICommand ReadBeamCurrentCommand
		{
			get
			{
				return readBeamCurrentCommand ??
					   (readBeamCurrentCommand = new RelayCommand(param => ReadBeamCurrent()));
			}
		}

		private ICommand readHighVoltageCommand;
		public ICommand ReadHighVoltageCommand
		{
			get
			{
				return readHighVoltageCommand ?? 
					   (readHighVoltageCommand = new RelayCommand(param => ReadHighVoltage()));
			}
		}

		private ICommand readStigmationCommand;
		public ICommand ReadStigmationCommand
		{
			get
			{
				return readStigmationCommand ??
					   (readStigmationCommand = new RelayCommand(param => ReadStigmation()));
			}
		}

		private ICommand readTiltCorrectionCommand;
		public ICommand ReadTiltCorrectionCommand
		{
			get
			{
				return readTiltCorrectionCommand ??
					   (readTiltCorrectionCommand = new RelayCommand(param => ReadTiltCorrection()));
			}
		}
		#endregion

		#region Command Receivers
		/// <summary>
		/// Reads only beam current, high voltage and lens mode; tilt correction and stigmation have
		/// their own commands.
		/// </summary>
		private void ReadAll()
		{
			ReadBeamCurrent();
			ReadHighVoltage();
			ReadLensMode();
		}

		/// <summary>
		/// Each reader does nothing while disconnected and uses the stored beam type, falling back
		/// to the microscope's current beam.
		/// </summary>
		private void ReadBeamCurrent()
		{
			if (MicroscopeConnected)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.BeamCurrent = xtMicroscopeManager.GetBeamCurrent(beamType);
				OnPropertyChanged("BeamCurrent");
				OnPropertyChanged("BeamCurrentChecked");
			}
		}

		private void ReadTiltCorrection()
		{
			if (MicroscopeConnected)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.BeamTiltCorrection = xtMicroscopeManager.GetBeamTiltCorrection(beamType);
				OnPropertyChanged("TiltCorrection");
				OnPropertyChanged("TiltCorrectionChecked");
			}
		}

		/// <summary>
		/// Stores through the BeamStigmation setter, which notifies only when the value differs.
		/// </summary>
		private void ReadStigmation()
		{
			if (MicroscopeConnected)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				BeamStigmation = xtMicroscopeManager.GetBeamStigmation(beamType);
				OnPropertyChanged("BeamStigmation");
				OnPropertyChanged("BeamStigmationX");
				OnPropertyChanged("BeamStigmationY");
			}
		}

		private void ReadHighVoltage()
		{
			if (MicroscopeConnected)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.BeamHighVoltage = xtMicroscopeManager.GetBeamHighVoltage(beamType);
				OnPropertyChanged("HighVoltage");
				OnPropertyChanged("HighVoltageChecked");
			}
		}

		private void ReadLensMode()
		{
			if (MicroscopeConnected)
			{
				BeamType beamType = (AcquisitionParameters.BeamType != null) ? (BeamType)AcquisitionParameters.BeamType : xtMicroscopeManager.CurrentBeamType;
				AcquisitionParameters.LensMode = xtMicroscopeManager.GetLensMode(beamType);
				OnPropertyChanged("LensMode");
				OnPropertyChanged("LensModeChecked");
			}
		}
		#endregion

		#endregion
		#endregion

		#region XtWdInterpolationData
		/// <summary>
		/// Adapter that converts the stored interpolation data into the base library's Length and
		/// Position types for the viewer. A point is copied only when its distance is set, so a
		/// location without a distance is dropped and that point's properties stay null.
		/// </summary>
		private class XtWdInterpolationData : IWdInterpolationData
		{
			#region Properties
			public Rendario.Applications.Perseus.Base.Types.Length? Point1Distance
			{
				get;
				set;
			}

			public Rendario.Applications.Perseus.Base.Types.Position? Point1Position
			{
				get;
				set;
			}

			public Rendario.Applications.Perseus.Base.Types.Length? Point2Distance
			{
				get;
				set;
			}

			public Rendario.Applications.Perseus.Base.Types.Position? Point2Position
			{
				get;
				set;
			}

			public Rendario.Applications.Perseus.Base.Types.Length? Point3Distance
			{
				get;
				set;
			}

			public Rendario.Applications.Perseus.Base.Types.Position? Point3Position
			{
				get;
				set;
			}
			#endregion

			public XtWdInterpolationData(WdInterpolationData wdInterpolationData)
			{
				if (wdInterpolationData.WorkingDistance1 != null)
				{
					Point1Distance = wdInterpolationData.WorkingDistance1.ToBase();
					Point1Position = wdInterpolationData.StageLocation1.ToBase();
				}

				if (wdInterpolationData.WorkingDistance2 != null)
				{
					Point2Distance = wdInterpolationData.WorkingDistance2.ToBase();
					Point2Position = wdInterpolationData.StageLocation2.ToBase();
				}

				if (wdInterpolationData.WorkingDistance3 != null)
				{
					Point3Distance = wdInterpolationData.WorkingDistance3.ToBase();
					Point3Position = wdInterpolationData.StageLocation3.ToBase();
				}
			}

			#region Events
			/// <summary>
			/// Declared for the interface; nothing in this class raises it.
			/// </summary>
			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
			#endregion

		}
		#endregion

		/// <summary>
		/// Records which resolution check failed in the last EvaluateResolution, or None after a
		/// fully valid evaluation.
		/// </summary>
		private enum ResolutionProblem
		{
			None,
			NotSupportedByMicroscope,
			NotSupportedByMultiImage
		}
	}
}
