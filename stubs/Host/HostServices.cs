// Plain stand-ins of the Perseus host's services (see PerseusHost.cs): state that callers set and
// read, with the host's change events. They run no job and show nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Project;

namespace Rendario.Applications.Perseus.Host
{
    /// <summary>
    /// Keeps the job queue and its state and records preempted jobs; runs no job.
    /// </summary>
    public class JobDirector : IJobDirector
    {
        private readonly TextWriter output;
        private readonly List<IJob> queuedJobs = new List<IJob>();
        private readonly List<IJob> preemptedJobs = new List<IJob>();
        private bool running;

        public JobDirector(TextWriter output)
        {
            this.output = output;
        }

        public event EventHandler StateChanged;

        public event EventHandler QueuedJobsChanged;

        public event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        public JobState State
        {
            get
            {
                if (this.running)
                {
                    return JobState.Running;
                }
                return this.queuedJobs.Count > 0 ? JobState.Ready : JobState.Inactive;
            }
        }

        public IList<IJob> QueuedJobs
        {
            get { return this.queuedJobs.AsReadOnly(); }
        }

        public IList<IJob> PreemptedJobs
        {
            get { return this.preemptedJobs.AsReadOnly(); }
        }

        public bool CanPreemptJob()
        {
            return !this.running;
        }

        public bool CanQueueJob(IJob job)
        {
            return job != null && !this.queuedJobs.Contains(job);
        }

        public bool CanServeJob(IJob job)
        {
            return job != null;
        }

        public bool QueueJob(IJob job)
        {
            if (!this.CanQueueJob(job))
            {
                return false;
            }
            JobState before = this.State;
            this.queuedJobs.Add(job);
            this.output.WriteLine("[Jobs] queued: {0}", job.DisplayName);
            this.Raise(this.QueuedJobsChanged);
            this.RaiseStateChanged(before);
            return true;
        }

        /// <summary>
        /// Records the job as the one that would interrupt the queue.
        /// </summary>
        public void PreemptJob(IJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException("job");
            }
            this.preemptedJobs.Add(job);
            this.output.WriteLine("[Jobs] preempted by: {0}", job.DisplayName);
            EventHandler<CurrentJobChangedEventArgs> handler = this.CurrentJobChanged;
            if (handler != null)
            {
                handler(this, new CurrentJobChangedEventArgs(job));
            }
        }

        public void ClearQueue()
        {
            JobState before = this.State;
            this.queuedJobs.Clear();
            this.Raise(this.QueuedJobsChanged);
            this.RaiseStateChanged(before);
        }

        /// <summary>
        /// Marks a ready queue as running.
        /// </summary>
        public bool TryStart()
        {
            if (this.State != JobState.Ready)
            {
                return false;
            }
            this.SetRunning(true);
            return true;
        }

        /// <summary>
        /// Sets whether the queue runs, as the host does when a job starts or ends.
        /// </summary>
        public void SetRunning(bool value)
        {
            JobState before = this.State;
            this.running = value;
            this.RaiseStateChanged(before);
        }

        private void RaiseStateChanged(JobState before)
        {
            if (before != this.State)
            {
                this.Raise(this.StateChanged);
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class SystemLockService : ISystemLockService
    {
        private bool isLocked;

        public event EventHandler IsLockedChanged;

        public bool IsLocked
        {
            get { return this.isLocked; }
            set
            {
                if (this.isLocked != value)
                {
                    this.isLocked = value;
                    EventHandler handler = this.IsLockedChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }
    }

    public class Project : IProject
    {
        public Project(string displayName)
        {
            this.DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }

    public class ApplicationService : IApplicationService
    {
        private IProject currentProject;

        public event EventHandler CurrentProjectChanged;

        public IProject CurrentProject
        {
            get { return this.currentProject; }
            set
            {
                if (this.currentProject != value)
                {
                    this.currentProject = value;
                    EventHandler handler = this.CurrentProjectChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }
    }

    public class SelectionService : ISelectionService
    {
        private ILayer currentLayer;

        public SelectionService()
        {
            this.SelectedLayers = new List<ILayer>();
            this.SelectedTiles = new List<ITile>();
        }

        public event EventHandler CurrentLayerChanged;

        public event EventHandler SelectedLayersChanged;

        public event EventHandler SelectedTilesChanged;

        public ILayer CurrentLayer
        {
            get { return this.currentLayer; }
        }

        public IList<ILayer> SelectedLayers { get; private set; }

        public IList<ITile> SelectedTiles { get; private set; }

        /// <summary>
        /// Makes the layer current and the only one selected, with no tile selected.
        /// </summary>
        public void SelectLayer(ILayer layer)
        {
            this.currentLayer = layer;
            this.SelectedLayers = layer != null ? new List<ILayer> { layer } : new List<ILayer>();
            this.SelectedTiles = new List<ITile>();
            this.Raise(this.CurrentLayerChanged);
            this.Raise(this.SelectedLayersChanged);
            this.Raise(this.SelectedTilesChanged);
        }

        public void SelectTiles(IList<ITile> tiles)
        {
            this.SelectedTiles = new List<ITile>(tiles);
            this.Raise(this.SelectedTilesChanged);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Records the images added to the project and whether the navigation image is aligned.
    /// </summary>
    public class ImageDataService : IImageDataService
    {
        private readonly TextWriter output;
        private readonly List<string> images = new List<string>();

        public ImageDataService(TextWriter output)
        {
            this.output = output;
        }

        public IList<string> Images
        {
            get
            {
                lock (this.images)
                {
                    return this.images.ToArray();
                }
            }
        }

        public bool NavigationImageAligned { get; set; }

        public Rect AddPreviewImageToProject(string fileName, string groupDescriptor, Position stagePosition, Length hfw)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("No image file", fileName);
            }
            lock (this.images)
            {
                this.images.Add(fileName);
            }
            lock (this.output)
            {
                this.output.WriteLine("[Project] image added to {0}: {1}", groupDescriptor, fileName);
            }
            double width = hfw.Meters;
            return new Rect(stagePosition.X.Meters - width / 2, stagePosition.Y.Meters - width / 2, width, width);
        }

        public bool NavigationImageAlignmentExists()
        {
            return this.NavigationImageAligned;
        }

        public void ClearNavigationImageAlignment()
        {
            this.NavigationImageAligned = false;
        }
    }

    /// <summary>
    /// A viewer that shows one rectangle of the stage, in metres.
    /// </summary>
    public class ViewerService : IViewerService
    {
        public ViewerService()
        {
            this.VisibleArea = new Rect(-0.001, -0.001, 0.002, 0.002);
        }

        public Rect VisibleArea { get; set; }

        public bool ContainsFully(Rect area)
        {
            return this.VisibleArea.Contains(area);
        }

        public void CenterOn(Rect area, bool animate)
        {
            Rect visible = this.VisibleArea;
            visible.X = area.X + area.Width / 2 - visible.Width / 2;
            visible.Y = area.Y + area.Height / 2 - visible.Height / 2;
            this.VisibleArea = visible;
        }
    }

    public class ViewerObjectsService : IViewerObjectsService
    {
        public IWdInterpolationData ShownInterpolation { get; private set; }

        public void ShowWdInterpolation(IWdInterpolationData data, ITileLayer layer)
        {
            this.ShownInterpolation = data;
        }

        public void HideWdInterpolation()
        {
            this.ShownInterpolation = null;
        }
    }

    /// <summary>
    /// Stitching offsets by layer guid; a layer not stitched has none.
    /// </summary>
    public class StitchingService : IStitchingService
    {
        private readonly Dictionary<Guid, Angle> offsets = new Dictionary<Guid, Angle>();

        public void SetOffset(Guid layerGuid, Angle offset)
        {
            this.offsets[layerGuid] = offset;
        }

        public Angle GetOffset(ITileLayer layer)
        {
            Angle offset;
            return this.offsets.TryGetValue(layer.Guid, out offset) ? offset : Angle.Empty;
        }
    }

    /// <summary>
    /// Layer locks by layer guid; a layer is unlocked until a caller locks it.
    /// </summary>
    public class LayerLockService : ILayerLockService
    {
        private readonly HashSet<Guid> locked = new HashSet<Guid>();

        public ILayerLock this[Guid layerGuid]
        {
            get { return new LayerLock(this.locked.Contains(layerGuid)); }
        }

        public void SetLocked(Guid layerGuid, bool value)
        {
            if (value)
            {
                this.locked.Add(layerGuid);
            }
            else
            {
                this.locked.Remove(layerGuid);
            }
        }

        private class LayerLock : ILayerLock
        {
            public LayerLock(bool isLocked)
            {
                this.IsLocked = isLocked;
            }

            public bool IsLocked { get; private set; }
        }
    }

    /// <summary>
    /// Stand-in for the host's licence manager: it refuses every option, always.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        public bool IsLicensed(LicensingOption option)
        {
            return false;
        }
    }
}
