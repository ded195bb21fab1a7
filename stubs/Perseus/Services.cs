// Stand-in for the Perseus host's service interfaces, which a plug-in gets from IServiceFactory.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Project;

namespace Rendario.Applications.Perseus.Plugin.Interfaces.Services
{
    #region Messages

    /// <summary>
    /// Buttons a message offers; OK and Ok are the same button under the two names callers use.
    /// </summary>
    public enum ShowMessageButtons
    {
        OK,
        Ok = OK,
        Close,
        YesNo,
        YesNoCancel
    }

    public enum ShowMessageImage
    {
        Information,
        Question,
        Warning,
        Error
    }

    public enum ShowMessageResult
    {
        OK,
        Yes,
        No,
        Cancel
    }

    public enum PromptResult
    {
        OK,
        Cancel
    }

    /// <summary>
    /// The answer to a file prompt.
    /// </summary>
    public class FilePromptResult
    {
        public FilePromptResult(PromptResult result, string selectedFilename)
        {
            this.Result = result;
            this.SelectedFilename = selectedFilename;
        }

        public PromptResult Result { get; private set; }

        public string SelectedFilename { get; private set; }
    }

    /// <summary>
    /// A modeless "please wait" dialog.
    /// </summary>
    public interface IWorkingDialog
    {
        void Close();
    }

    public interface IMessageService
    {
        void ShowMessage(string message, string title);

        ShowMessageResult ShowMessage(string message, string title, ShowMessageButtons buttons, ShowMessageImage image);

        /// <summary>
        /// Shows a message with a "don't show again" box; checkBoxText null means the default text.
        /// </summary>
        ShowMessageResult ShowMessage(string message, string title, ShowMessageButtons buttons, ShowMessageImage image, string checkBoxText, out bool dontShowAgain);

        /// <summary>
        /// Shows the caller's view (a WPF control) in a modal dialog and returns when it closes.
        /// </summary>
        void ShowCustomDialog(string title, object content);

        FilePromptResult PromptForOpenFile(string title, string initialDirectory, string fileName, string filter, string defaultExtension);

        IWorkingDialog ShowWorkingDialog(string title, string message, bool canCancel, EventHandler canceled);
    }

    #endregion

    #region Application and locks

    public interface IApplicationService
    {
        IProject CurrentProject { get; }

        event EventHandler CurrentProjectChanged;
    }

    public interface ISystemLockService
    {
        bool IsLocked { get; }

        event EventHandler IsLockedChanged;
    }

    public interface ILayerLock
    {
        bool IsLocked { get; }
    }

    public interface ILayerLockService
    {
        ILayerLock this[Guid layerGuid] { get; }
    }

    public interface IDispatcherService
    {
        void BeginInvoke(Delegate method, params object[] args);

        void Invoke(Delegate method, params object[] args);
    }

    public enum LicensingOption
    {
        AutoContrastBrightness
    }

    public interface ILicenseManager
    {
        bool IsLicensed(LicensingOption option);
    }

    #endregion

    #region Jobs

    /// <summary>
    /// Inactive: nothing queued or running; Ready: jobs queued, not started; Running.
    /// </summary>
    public enum JobState
    {
        Inactive,
        Ready,
        Running
    }

    public class CurrentJobChangedEventArgs : EventArgs
    {
        public CurrentJobChangedEventArgs(IJob job)
        {
            this.Job = job;
        }

        public IJob Job { get; private set; }
    }

    public interface IJobDirector
    {
        JobState State { get; }

        IList<IJob> QueuedJobs { get; }

        bool CanPreemptJob();

        bool CanQueueJob(IJob job);

        bool CanServeJob(IJob job);

        bool QueueJob(IJob job);

        void PreemptJob(IJob job);

        void ClearQueue();

        bool TryStart();

        event EventHandler StateChanged;

        event EventHandler QueuedJobsChanged;

        event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;
    }

    #endregion

    #region Layers and viewer

    public interface ISelectionService
    {
        ILayer CurrentLayer { get; }

        IList<ILayer> SelectedLayers { get; }

        IList<ITile> SelectedTiles { get; }

        void SelectLayer(ILayer layer);

        event EventHandler CurrentLayerChanged;

        event EventHandler SelectedLayersChanged;

        event EventHandler SelectedTilesChanged;
    }

    /// <summary>
    /// Bytes a layer's data takes in all and for the tiles acquired so far.
    /// </summary>
    public struct LayerDataSize
    {
        public LayerDataSize(long total, long acquired)
            : this()
        {
            this.Total = total;
            this.Acquired = acquired;
        }

        public long Total { get; private set; }

        public long Acquired { get; private set; }
    }

    /// <summary>
    /// A value that another thread delivers later.
    /// </summary>
    public class AsyncValue<T>
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private T value;

        public void SetValue(T value)
        {
            this.value = value;
            this.done.Set();
        }

        public T WaitForValue()
        {
            this.done.WaitOne();
            return this.value;
        }
    }

    public interface ILayersManagerService
    {
        ILayerGroup FindParent(Guid layerGuid);

        ITileLayer CreateNewTileLayer(string name, ILayerGroup parent, Position origin, Angle rotation, uint rows, uint columns, Length tileHfw, ITileLayerManager tileLayerManager);

        void CalculateLayerDataSize(ITileLayer layer, AsyncValue<LayerDataSize> result);

        event EventHandler TileLayerReset;

        event EventHandler TileLayerResized;
    }

    public interface IStitchingService
    {
        /// <summary>
        /// The rotation the stitching found between the layer's tiles and the stage.
        /// </summary>
        Angle GetOffset(ITileLayer layer);
    }

    public interface IImageDataService
    {
        /// <summary>
        /// Adds an image file to the project's group, centred on the stage position, and returns
        /// the field it covers in stage metres.
        /// </summary>
        Rect AddPreviewImageToProject(string fileName, string groupDescriptor, Position stagePosition, Length hfw);

        bool NavigationImageAlignmentExists();

        void ClearNavigationImageAlignment();
    }

    public interface IViewerService
    {
        bool ContainsFully(Rect area);

        void CenterOn(Rect area, bool animate);
    }

    public interface IViewerObjectsService
    {
        void ShowWdInterpolation(IWdInterpolationData data, ITileLayer layer);

        void HideWdInterpolation();
    }

    #endregion
}
