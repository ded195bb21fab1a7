using System;
using System.IO;
using System.Threading;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Base.Types.Conversions;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.SAL;
using Rendario.Imaging;
using Rendario.Imaging.IO;
using Rendario.Logging;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// Imports the NavCam's photograph of the sample holder into the project.
    /// </summary>
    public interface INavCamManager
    {
        /// <summary>
        /// Starts the import; NavCamImportBegin and NavCamImportEnd bracket it.
        /// </summary>
        void GrabNavCamImageAsync();

        event EventHandler NavCamImportBegin;

        event EventHandler NavCamImportEnd;
    }

    /// <summary>
    /// Grabs the NavCam image on a worker thread and adds it to the project as a navigation
    /// image centred on the stage origin.
    /// </summary>
    public class NavCamManager : INavCamManager
    {
        public const string NavCamGroupDescriptor = "NavCam";

        private readonly XtMicroscope microscope;
        private readonly IServiceFactory serviceFactory;

        public NavCamManager(XtMicroscope microscope, IServiceFactory serviceFactory)
        {
            this.microscope = microscope;
            this.serviceFactory = serviceFactory;
        }

        public event EventHandler NavCamImportBegin;

        public event EventHandler NavCamImportEnd;

        public void GrabNavCamImageAsync()
        {
            Raise(this.NavCamImportBegin, this);
            ThreadPool.QueueUserWorkItem(state => this.Import());
        }

        /// <summary>
        /// Runs on the worker thread; a failure is logged and still ends the import.
        /// </summary>
        private void Import()
        {
            try
            {
                string fileName = Path.GetTempFileName();
                using (AdornedImage image = this.microscope.GrabNavCamImage())
                {
                    AdornedImageIO.Save(fileName, image);
                }
                var origin = new Position(Length.FromMeters(0), Length.FromMeters(0));
                this.serviceFactory.GetService<IImageDataService>().AddPreviewImageToProject(fileName, NavCamGroupDescriptor, origin, this.microscope.NavCamFieldWidth.ToBase());
            }
            catch (Exception ex)
            {
                Log.WriteException("Error importing the NavCam image", Level.InternalError, "NavCamManager", ex);
            }
            finally
            {
                Raise(this.NavCamImportEnd, this);
            }
        }

        private static void Raise(EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}
