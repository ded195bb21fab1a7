// Plain stand-in of the Perseus host (the imaging program that loads the plug-in): its services,
// built on one console-like reader and writer. It keeps state that a caller can set and read, and
// writes one line for each thing the plug-in asks of it. Work the plug-in posts to the dispatcher
// runs when the caller calls Dispatcher.DoEvents(), as the host's message loop does.
using System;
using System.Collections.Generic;
using System.IO;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;

namespace Rendario.Applications.Perseus.Host
{
    /// <summary>
    /// The host's services, registered in one service factory.
    /// </summary>
    public class PerseusHost
    {
        public PerseusHost(TextReader input, TextWriter output)
        {
            this.Services = new ServiceFactory();
            this.MessageService = new MessageService(input, output);
            this.JobDirector = new JobDirector(output);
            this.SystemLock = new SystemLockService();
            this.Application = new ApplicationService();
            this.Selection = new SelectionService();
            this.Layers = new LayersManagerService();
            this.ImageData = new ImageDataService(output);
            this.Viewer = new ViewerService();
            this.ViewerObjects = new ViewerObjectsService();
            this.Stitching = new StitchingService();
            this.LayerLocks = new LayerLockService();

            this.Services.Register<IMessageService>(this.MessageService);
            this.Services.Register<IJobDirector>(this.JobDirector);
            this.Services.Register<ISystemLockService>(this.SystemLock);
            this.Dispatcher = new DispatcherService();
            this.Services.Register<IDispatcherService>(this.Dispatcher);
            this.Services.Register<IApplicationService>(this.Application);
            this.Services.Register<ISelectionService>(this.Selection);
            this.Services.Register<ILayersManagerService>(this.Layers);
            this.Services.Register<IImageDataService>(this.ImageData);
            this.Services.Register<IViewerService>(this.Viewer);
            this.Services.Register<IViewerObjectsService>(this.ViewerObjects);
            this.Services.Register<IStitchingService>(this.Stitching);
            this.Services.Register<ILayerLockService>(this.LayerLocks);
            this.Services.Register<ILicenseManager>(new LicenseManager());
        }

        public ServiceFactory Services { get; private set; }

        public MessageService MessageService { get; private set; }

        public JobDirector JobDirector { get; private set; }

        public DispatcherService Dispatcher { get; private set; }

        public SystemLockService SystemLock { get; private set; }

        public ApplicationService Application { get; private set; }

        public SelectionService Selection { get; private set; }

        public LayersManagerService Layers { get; private set; }

        public ImageDataService ImageData { get; private set; }

        public ViewerService Viewer { get; private set; }

        public ViewerObjectsService ViewerObjects { get; private set; }

        public StitchingService Stitching { get; private set; }

        public LayerLockService LayerLocks { get; private set; }
    }

    /// <summary>
    /// Hands out the registered services by interface type.
    /// </summary>
    public class ServiceFactory : IServiceFactory
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void Register<T>(T service) where T : class
        {
            this.services[typeof(T)] = service;
        }

        public T GetService<T>() where T : class
        {
            object service;
            if (!this.services.TryGetValue(typeof(T), out service))
            {
                throw new InvalidOperationException("No service " + typeof(T).Name);
            }
            return (T)service;
        }
    }

    /// <summary>
    /// Writes each message and reads each answer: y/yes, n/no, c/cancel, or a file path; an empty
    /// line or the end of input cancels.
    /// </summary>
    public class MessageService : IMessageService
    {
        private readonly TextReader input;
        private readonly TextWriter output;

        public MessageService(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        public void ShowMessage(string message, string title)
        {
            this.ShowMessage(message, title, ShowMessageButtons.OK, ShowMessageImage.Information);
        }

        public ShowMessageResult ShowMessage(string message, string title, ShowMessageButtons buttons, ShowMessageImage image)
        {
            this.Write(string.Format("[{0}] {1}: {2}", image, title, message));
            if (buttons != ShowMessageButtons.YesNo && buttons != ShowMessageButtons.YesNoCancel)
            {
                return ShowMessageResult.OK;
            }
            this.Write(buttons == ShowMessageButtons.YesNo ? "(y/n)" : "(y/n/c)");
            string answer = (this.ReadLine() ?? string.Empty).Trim().ToLowerInvariant();
            if (answer == "y" || answer == "yes")
            {
                return ShowMessageResult.Yes;
            }
            if (answer == "n" || answer == "no")
            {
                return ShowMessageResult.No;
            }
            return ShowMessageResult.Cancel;
        }

        public ShowMessageResult ShowMessage(string message, string title, ShowMessageButtons buttons, ShowMessageImage image, string checkBoxText, out bool dontShowAgain)
        {
            dontShowAgain = false;
            return this.ShowMessage(message, title, buttons, image);
        }

        public void ShowCustomDialog(string title, object content)
        {
            this.Write(string.Format("[Dialog] {0}: {1}", title, content));
        }

        public FilePromptResult PromptForOpenFile(string title, string initialDirectory, string fileName, string filter, string defaultExtension)
        {
            this.Write(string.Format("[Open file] {0} ({1}):", title, filter));
            string path = (this.ReadLine() ?? string.Empty).Trim();
            return path.Length == 0 ? new FilePromptResult(PromptResult.Cancel, null) : new FilePromptResult(PromptResult.OK, path);
        }

        public IWorkingDialog ShowWorkingDialog(string title, string message, bool canCancel, EventHandler canceled)
        {
            this.Write(string.Format("[Working] {0}: {1}", title, message));
            return new WorkingDialog(this, title);
        }

        private string ReadLine()
        {
            lock (this.input)
            {
                return this.input.ReadLine();
            }
        }

        private void Write(string line)
        {
            lock (this.output)
            {
                this.output.WriteLine(line);
            }
        }

        private class WorkingDialog : IWorkingDialog
        {
            private readonly MessageService owner;
            private readonly string title;

            public WorkingDialog(MessageService owner, string title)
            {
                this.owner = owner;
                this.title = title;
            }

            public void Close()
            {
                this.owner.Write(string.Format("[Working] {0}: closed", this.title));
            }
        }
    }

    /// <summary>
    /// The host's UI dispatcher: Invoke runs the delegate at once; BeginInvoke queues it, first in
    /// first out, until DoEvents runs the queue, as the host's UI thread runs posted work after the
    /// current call has returned.
    /// </summary>
    public class DispatcherService : IDispatcherService
    {
        private readonly Queue<KeyValuePair<Delegate, object[]>> queue = new Queue<KeyValuePair<Delegate, object[]>>();

        public void BeginInvoke(Delegate method, params object[] args)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(new KeyValuePair<Delegate, object[]>(method, args));
            }
        }

        public void Invoke(Delegate method, params object[] args)
        {
            method.DynamicInvoke(args);
        }

        /// <summary>
        /// Runs what is queued, and what gets queued meanwhile, until nothing is left.
        /// </summary>
        public void DoEvents()
        {
            while (true)
            {
                KeyValuePair<Delegate, object[]> item;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        return;
                    }
                    item = this.queue.Dequeue();
                }
                item.Key.DynamicInvoke(item.Value);
            }
        }
    }
}
