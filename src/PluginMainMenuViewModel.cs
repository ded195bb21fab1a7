/*
 * Backs the plugin's main menu. It holds boolean options stored directly in the shared application
 * settings, commands that open settings dialogs, and a command that imports a live image from a
 * microscope quad into the current project. Each dialog command receives a view control as its
 * parameter, gives it a freshly built view model as DataContext and shows it through the message
 * service. CanGetImageFromXTUI is recomputed from the current project and the system lock in two
 * places: when the project changes and whenever the base class calls UpdateState. The import path
 * runs the quad picker dialog, copies the chosen quad's image, saves it to a temporary file and
 * adds it to the project as a preview image at the current stage position.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Imaging;
using Rendario.Imaging.IO;
using Rendario.Logging;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class PluginMainMenuViewModel : MicroscopeActionsViewModel
    {
        /// <summary>
        /// Keeps its own reference to the service factory for the command handlers, while the other
        /// services come from the base class. Import availability is set once here and then kept
        /// current by the project-changed handler below, so it is correct before any UpdateState
        /// call.
        /// </summary>
        public PluginMainMenuViewModel(IServiceFactory serviceFactory, XtAppSettings xtAppSettings,
            IXtMicroscopeManager microscopeManager, INavCamManager navCamManager, IPluginDescriptor pluginDescriptor)
            : base(serviceFactory, microscopeManager, navCamManager, xtAppSettings)
        {
            this.serviceFactory = serviceFactory;
            this.pluginDescriptor = pluginDescriptor;
            
            // The GDI configuration entry starts hidden, and nothing in this class sets it to
            // true.
            GdiConfigurationIsVisible = false;

            var applicationService = serviceFactory.GetService<IApplicationService>();
            CanGetImageFromXTUI = (applicationService.CurrentProject != null) && !systemLockService.IsLocked;
            // Like UpdateState, the handler also folds in the system lock.
            applicationService.CurrentProjectChanged += (sender, args) => { CanGetImageFromXTUI = (applicationService.CurrentProject != null) && !systemLockService.IsLocked; };
        }

        /// <summary>
        /// Like the other WhenDone options, the value lives only in appSettings, so changing it
        /// here changes the shared settings object; the change notification is raised only when the
        /// value actually differs.
        /// </summary>
        public bool RetractDetectorsWhenDone
        {
            get { return appSettings.RetractDetectorsWhenDone; }
            set
            {
                if (appSettings.RetractDetectorsWhenDone != value)
                {
                    appSettings.RetractDetectorsWhenDone = value;
                    OnPropertyChanged("RetractDetectorsWhenDone");
                }
            }
        }

        public bool PumpWhenDone
        {
            get { return appSettings.PumpWhenDone; }
            set
            {
                if (appSettings.PumpWhenDone != value)
                {
                    appSettings.PumpWhenDone = value;
                    OnPropertyChanged("PumpWhenDone");
                }
            }
        }

        public bool MicroscopeSleepWhenDone
        {
            get { return appSettings.MicroscopeSleepWhenDone; }
            set
            {
                if (appSettings.MicroscopeSleepWhenDone != value)
                {
                    appSettings.MicroscopeSleepWhenDone = value;
                    OnPropertyChanged("MicroscopeSleepWhenDone");
                }
            }
        }

        public bool TurnOffBeamsWhenDone
        {
            get { return appSettings.TurnOffBeamsWhenDone; }
            set
            {
                if (appSettings.TurnOffBeamsWhenDone != value)
                {
                    appSettings.TurnOffBeamsWhenDone = value;
                    OnPropertyChanged("TurnOffBeamsWhenDone");
                }
            }
        }

        /// <summary>
        /// Whether lens mode switching from Quality to Field mode and vice versa
        /// is allowed.
        /// </summary>
        public bool CanChangeLensMode
        {
            get { return appSettings.CanChangeLensMode; }
            set
            {
                if (appSettings.CanChangeLensMode != value)
                {
                    appSettings.CanChangeLensMode = value;
                    OnPropertyChanged("CanChangeLensMode");
                }
            }
        }

        #region MicroscopeSettingsCommand

        public ICommand MicroscopeSettingsCommand
        {
            // The command is created on first access and then reused, so every binding sees the
            // same instance.
            get { return microscopeSettingsCommand ?? (microscopeSettingsCommand = new RelayCommand(param => MicroscopeSettings(param))); }
        }

        private void MicroscopeSettings(object param)
        {
            var messageService = serviceFactory.GetService<IMessageService>();
            // The parameter must be a Control; any other object makes the cast throw before the
            // dialog opens.
            var control = (Control)param;

            // A new options view model is built on every invocation, so the dialog reflects the
            // current settings each time it opens.
            control.DataContext = new XtOptionsViewModel(xtMicroscopeManager, appSettings, serviceFactory);
            messageService.ShowCustomDialog("Microscope Settings", control);
        }

        #endregion

        #region PreviewTileSettingsCommand

        public ICommand PreviewTileSettingsCommand
        {
            get { return previewTileSettingsCommand ?? (previewTileSettingsCommand = new RelayCommand(param => PreviewTileSettings(param))); }
        }

        private void PreviewTileSettings(object param)
        {
            var messageService = serviceFactory.GetService<IMessageService>();
            var control = (Control) param;
            control.DataContext = new XtTilePreviewSettingsViewModel(xtMicroscopeManager, appSettings);
            messageService.ShowCustomDialog("Preview Settings", control);
        }

        #endregion

        #region GdiConfigurationIsVisible

        public bool GdiConfigurationIsVisible
        {
            get { return gdiConfigurationIsVisible; }
            set
            {
                if (gdiConfigurationIsVisible != value)
                {
                    gdiConfigurationIsVisible = value;
                    OnPropertyChanged("GdiConfigurationIsVisible");
                }
            }
        }

        #endregion

        #region ShowGdiConfigCommand

        public ICommand ShowGdiConfigCommand
        {
            get { return showGdiConfigCommand ?? (showGdiConfigCommand = new RelayCommand(param => ShowGdiConfig(param))); }
        }

        private void ShowGdiConfig(object param)
        {
            var messageService = serviceFactory.GetService<IMessageService>();
            var control = (Control)param;

            control.DataContext = new GdiConfigurationViewModel(appSettings, messageService);
            messageService.ShowCustomDialog("GDI Configuration", control);
        }

        #endregion

        #region GetImageFromXTUICommand

        public ICommand GetImageFromXTUICommand
        {
            get { return getImageFromXTUICommand ?? (getImageFromXTUICommand = new RelayCommand(param => GetImageFromXTUI(param))); }
        }

        #region CanGetImageFromXTUI

        public bool CanGetImageFromXTUI
        {
            get { return canGetImageFromXTUI; }
            set
            {
                if (canGetImageFromXTUI != value)
                {
                    canGetImageFromXTUI = value;
                    OnPropertyChanged("CanGetImageFromXTUI");
                }
            }
        }

        #endregion

        private void GetImageFromXTUI(object param)
        {
            try
            {
                var messageService = serviceFactory.GetService<IMessageService>();
                var control = (Control)param;

                // The quad picker copies the images of all four quads in its constructor, so this
                // line already talks to the microscope before the dialog is shown.
                var selectQuadVm = new SelectQuadImageViewModel(xtMicroscopeManager, appSettings, serviceFactory);
                control.DataContext = selectQuadVm;

                messageService.ShowCustomDialog("Select quad", control);

                // SelectedQuadNumber must be read before CleanupImages, because cleanup resets it
                // to 0. A value of 0 means no quad was selected in the dialog, and nothing is
                // imported.
                var imageQuadNumber = selectQuadVm.SelectedQuadNumber;
                selectQuadVm.CleanupImages();

                if (imageQuadNumber > 0)
                {
                    // The manager must be the concrete XtMicroscopeManager or the cast throws,
                    // which the catch block below logs and wraps. This call passes false as the
                    // last argument, while the picker passes true for its thumbnails.
                    using (var img = ((XtMicroscopeManager)xtMicroscopeManager).CopyImageFromXTUI(this, imageQuadNumber, false))
                    {
                        if (img != null)
                        {
                            // The image is written to a new temporary file because the image
                            // service imports it from a path.
                            var fileName = Path.GetTempFileName();
                            AdornedImageIO.Save(fileName, img);

                            var imageService = serviceFactory.GetService<IImageDataService>();
                            // The preview is placed with the preview group of the current beam
                            // type, the current stage position and Hfw, so it lands where the
                            // microscope is looking now.
                            var fov = imageService.AddPreviewImageToProject(fileName, XtPreviewJobEngine.GetPreviewGroupDescriptor(xtMicroscopeManager.CurrentBeamType),
                                xtMicroscopeManager.CurrentStagePosition, xtMicroscopeManager.Hfw);

                            // Make it fully visible by centering on it
                            // (first check that it is not already fully visible)
                            var viewerService = serviceFactory.GetService<IViewerService>();
                            if (!viewerService.ContainsFully(fov))
                            {
                                if (messageService.ShowMessage("Imported image is not fully visible. Do you want to center viewer on it?",
                                    "Question", ShowMessageButtons.YesNo, ShowMessageImage.Question) == ShowMessageResult.Yes)
                                {
                                    viewerService.CenterOn(fov, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the casts and dialog errors, is logged and then rethrown
                // as a new Exception. Its message carries the original text, and the original is
                // kept as the inner exception.
                Log.WriteException("Exception thrown while trying to get an image from XTUI.", "Developer2", "PluginMainMenuViewModel", ex);
                throw new Exception("Error occured trying to grab image from XTUI: \n" + ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// Runs the base state update first, then reapplies the same project-and-lock rule as the
        /// constructor, so a lock taken while a project is open disables import.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();

            CanGetImageFromXTUI = (applicationService.CurrentProject != null) && !systemLockService.IsLocked;
        }

        private IServiceFactory serviceFactory;
        private IPluginDescriptor pluginDescriptor;
        private ICommand microscopeSettingsCommand;
        private ICommand previewTileSettingsCommand;
        private bool gdiConfigurationIsVisible;
        private ICommand showGdiConfigCommand;
        private ICommand getImageFromXTUICommand;
        private bool canGetImageFromXTUI;
    }
}
