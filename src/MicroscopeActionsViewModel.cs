/*
 * Drives two commands, a preview grab and a NavCam image import, and enables each from microscope
 * connection, the system lock, the job director's state and whether a project is open. The
 * constructor takes its services from the factory, subscribes to connection, lock and job events,
 * and runs UpdateState once. Each of those events re-runs UpdateState through the dispatcher's
 * BeginInvoke. The NavCam import begin and end events open and close a working dialog on the
 * dispatcher thread, and that dialog reference is the state the two handlers share.
 */
using System;
using Rendario.Applications.Perseus.Base;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Project;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  public class MicroscopeActionsViewModel : ViewModelBase
  {
    protected readonly IXtMicroscopeManager xtMicroscopeManager;
    protected readonly INavCamManager navCamManager;
    protected readonly IJobDirector jobDirector;
    protected readonly ILicenseManager licenseManager;
    protected readonly IMessageService messageService;
    protected readonly ISystemLockService systemLockService;
    protected readonly IDispatcherService dispatcherService;
    protected readonly XtAppSettings appSettings;
    protected readonly IApplicationService applicationService;

    /// <summary>
    /// Set by the import-begin handler and closed and cleared by the import-end handler; it is null
    /// while no import dialog is open, so an end event with no matching begin does nothing.
    /// </summary>
    private IWorkingDialog workingDialog;
    /// <summary>
    /// Holding reference to import to NavCam command
    /// </summary>
    private RelayCommand importNavCamCommand;
    /// <summary>
    /// Holding reference to Preview command
    /// </summary>
    private RelayCommand previewCommand;

    public MicroscopeActionsViewModel(IServiceFactory services, IXtMicroscopeManager microscopeManager, INavCamManager navCamManager, XtAppSettings appSettings)
    {
      this.appSettings = appSettings;
      this.jobDirector = services.GetService<IJobDirector>();
      this.licenseManager = services.GetService<ILicenseManager>();
      this.messageService = services.GetService<IMessageService>();
      this.systemLockService = services.GetService<ISystemLockService>();
      this.dispatcherService = services.GetService<IDispatcherService>();
      this.applicationService = services.GetService<IApplicationService>();

      xtMicroscopeManager = microscopeManager;
      // When no NavCam manager is supplied the field stays null, which UpdateState reads as NavCam
      // unsupported and ImportNavCam turns into a NotSupportedException.
      if (navCamManager != null)
      {
        this.navCamManager = navCamManager;
        navCamManager.NavCamImportBegin += navCamManager_NavCamImportBegin;
        navCamManager.NavCamImportEnd += navCamManager_NavCamImportEnd;
      }
      
      xtMicroscopeManager.IsConnectedChanged += EventHandlerUpdateState;
      systemLockService.IsLockedChanged += EventHandlerUpdateState;
      jobDirector.StateChanged += EventHandlerUpdateState;
      jobDirector.QueuedJobsChanged += EventHandlerUpdateState;

      // UpdateState is virtual and called here, so an override in a derived class runs before that
      // class's own constructor body has executed.
      UpdateState();
    }

    /// <summary>
    /// Find out the state of the viewModel commands, based on configurations
    /// </summary>
    protected virtual void UpdateState()
    {
      // An exception from any service is logged, and a command not yet updated keeps its previous
      // CanExecute state.
      try
      {
        bool isMicroscopeConnected = xtMicroscopeManager.IsConnected;
        bool isSystemLocked = systemLockService.IsLocked;
        // Import only needs the running job to be preemptible, while Preview below also requires
        // an inactive job director and an open project; the new job instances exist only to ask
        // CanQueueJob.
        bool isNavCamSupported = (navCamManager != null);

        // check if the navCam can be called
        ImportNavCamCommand.SetCanExecute(  
          isMicroscopeConnected &&
          !isSystemLocked &&
          isNavCamSupported &&
          jobDirector.CanPreemptJob() &&
          jobDirector.CanQueueJob(new NavCamAcquisitionJob()));

        // check if preview job is preemptible
        // and if job can be queued
        PreviewCommand.SetCanExecute(
          isMicroscopeConnected && 
          !isSystemLocked && 
          jobDirector.State == JobState.Inactive && 
          jobDirector.CanPreemptJob() &&
          jobDirector.CanQueueJob(new XtPreviewJob()) &&
          (applicationService.CurrentProject != null));
      }
      catch (Exception ex)
      {
        Logging.Log.WriteException("Error updating viewModel state", Logging.Level.InternalError, "ToolbarViewModel", ex);
      }
    }

    #region Event Handlers

    /// <summary>
    /// Update the state of the viewModel when certain events
    /// are raised
    /// </summary>
    /// <param name="sender">Who raised the event</param>
    /// <param name="e">Event parameters</param>
    private void EventHandlerUpdateState(object sender, EventArgs e)
    {
        // encapsulate the command updating to put onto thread with the
        // right dispatcher
      dispatcherService.BeginInvoke(new Action(UpdateState));
    }    

    /// <summary>
    /// Invoke blocks the raising thread until the dialog is created on the dispatcher thread, so
    /// the end handler can find it set.
    /// </summary>
    private void navCamManager_NavCamImportBegin(object sender, EventArgs e)
    {
      // We must run this on the UI-Thread, else it fails
      dispatcherService.Invoke(new Action(() =>
      {
        workingDialog = messageService.ShowWorkingDialog("Please wait", "Importing NavCam image ...", false, null);
      }));
    }

    void navCamManager_NavCamImportEnd(object sender, EventArgs e)
    {
      // We must run this on the UI-Thread, else it fails
      dispatcherService.Invoke(new Action(() =>
      {
        if (workingDialog != null)
        {
          workingDialog.Close();
          workingDialog = null;
        }
      }));
    }

    #endregion Event Handlers

    #region Actions
    /// <summary>
    /// Grab a preview image
    /// </summary>
    private void Preview()
    {
      try
      {
        // The job is started with PreemptJob rather than queued, matching the CanPreemptJob check
        // that enables this command.
        var job = new XtPreviewJob {AcquisitionParameters = new XtAcquisitionParameters()};
        jobDirector.PreemptJob(job);
      }
      catch (Exception ex)
      {
        Logging.Log.WriteException("Error Grabbing Preview image", Logging.Level.InternalError, "ToolbarViewModel", ex);
        messageService.ShowMessage("Cannot grab preview image:\n" + ex.Message, "Error grabbing", ShowMessageButtons.Ok, ShowMessageImage.Error);
      }

    }

    private void ImportNavCam()
    {
      try
      {
        if (navCamManager == null)
        {
          throw new NotSupportedException("NavCam not supported.");
        }

        // NavCamIsExternal is nullable and is asked for only once; the answer is stored in the
        // settings, so later imports skip the question.
        if (appSettings.NavCamIsExternal == null)
        {
          ShowMessageResult result = messageService.ShowMessage(
            "Is the Nav-Cam mounted on the chamber door?\n\nClick 'No' if the Nav-Cam is mounted in the standard position.",
            "Nav-Cam Installed", 
            ShowMessageButtons.YesNo, 
            ShowMessageImage.Question);
          // Answering Yes means mounted on the door, which is the external NavCam.
          appSettings.NavCamIsExternal = result == ShowMessageResult.Yes;
        }

        // When the microscope is not in the right state, the warning depends on the stored
        // mounting: a door-mounted (external) NavCam asks for the chamber to be vented, and a
        // standard mount gets a generic not-ready warning. The nullable Value is always set by
        // this point.
        if (xtMicroscopeManager.ProperStateForNavCam())
        {
          // Grab the image
          navCamManager.GrabNavCamImageAsync();
        }
        else
        {
          if (appSettings.NavCamIsExternal.Value)
          {
            messageService.ShowMessage(
              string.Format("It is not possible to acquire Nav-Cam image now. Please vent the chamber first."),
              "Nav-Cam", ShowMessageButtons.Ok, ShowMessageImage.Warning);
          }
          else
          {
            messageService.ShowMessage(
              string.Format("System is not ready to acquire Nav-Cam image."),
              "Nav-Cam", ShowMessageButtons.Ok, ShowMessageImage.Warning);
          }
        }
      }
      catch (Exception ex)
      {
        // The user sees a fixed message here, while the exception's own text goes only to the log.
        Logging.Log.WriteException("Error Grabbing NavCam image", Logging.Level.InternalError, "ToolbarViewModel", ex);
        messageService.ShowMessage("Unable to import image from NavCam", "Error Importing NavCam", ShowMessageButtons.Ok, ShowMessageImage.Error);
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Both commands are created lazily on first access; UpdateState reaches them from the
    /// constructor, so they exist before any binding reads them.
    /// </summary>
    public RelayCommand ImportNavCamCommand { get { return importNavCamCommand ?? (importNavCamCommand = new RelayCommand(param => ImportNavCam())); } }
    public RelayCommand PreviewCommand { get { return previewCommand ?? (previewCommand = new RelayCommand(param => Preview())); } }
    #endregion Properties
  }

}
