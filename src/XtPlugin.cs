/*
 * Builds the XT plug-in's object graph once, in its constructor. One settings object, one layer
 * data cache and one microscope manager are created and handed to the tile-layer manager and to
 * every view model, so all of them share the same per-layer parameters and settings. The nav-cam
 * manager exists only when the microscope reports a nav cam; otherwise it is null, and the view
 * models that receive it get that null. Tile-set editors and template view models are built on
 * demand, one per call.
 */
using System;
using System.Windows.Controls;
using Rendario.Applications.Perseus.Common.Manager;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Plugin.XT.ViewModels;
using Rendario.Applications.SAL;

namespace Rendario.Applications.Perseus.Plugin.XT
{
    /// <summary>
    /// The plug-in as the host creates it: builds the XT manager classes on the microscope it is
    /// to drive and the view models the host binds.
    /// </summary>
    public class XtPlugin : IPluginDescriptor
    {
        /// <summary>
        /// Kept after construction because the on-demand factory methods below pass it to each view
        /// model they create.
        /// </summary>
        private readonly IServiceFactory serviceFactory;

        public XtPlugin(IServiceFactory serviceFactory, XtMicroscope microscope)
        {
            this.serviceFactory = serviceFactory;

            this.AppSettings = new XtAppSettings();
            this.TileLayerDataCache = new LayerDataCache<XtAcquisitionParameters>();
            // The settings and cache must exist first, since the microscope manager is built on
            // both.
            this.MicroscopeManager = new XtMicroscopeManager(microscope, this.AppSettings, this.TileLayerDataCache);
            this.NavCamManager = microscope.HasNavCam ? new NavCamManager(microscope, serviceFactory) : null;
            // Built after the microscope manager, which it takes as a dependency, and on the same
            // cache, so CanServe sees the parameters every other class writes.
            this.TileLayerManager = new XtTileLayerManager(this.MicroscopeManager, this.AppSettings, this.TileLayerDataCache);
            // Runs once the settings exist and before any view model is built from them.
            XtTilePreviewSettingsViewModel.EnsurePreviewSettingsExist(this.AppSettings);

            this.MainMenu = new PluginMainMenuViewModel(serviceFactory, this.AppSettings, this.MicroscopeManager, this.NavCamManager, this);
            this.Toolbar = new ToolbarViewModel(serviceFactory, this.MicroscopeManager, this.NavCamManager, this.AppSettings);
            this.Panel = new PluginPanelViewModel(serviceFactory);
            this.MicroscopeControls = new XtMicroscopeControlsViewModel(this.MicroscopeManager, serviceFactory);
            this.ViewerContextMenu = new ViewerContextMenuViewModel(serviceFactory, this.AppSettings, this.MicroscopeManager, this, this.TileLayerManager, this.TileLayerDataCache);
            this.LayerTreeContextMenu = new LayerTreeTileLayerContextMenuViewModel(serviceFactory, this.AppSettings, this.MicroscopeManager, this.TileLayerManager, this, this.TileLayerDataCache);
        }

        public Guid PluginGuid
        {
            // Comes from a static holder, so every instance reports the same value. That value is
            // also passed to each tile-set editor.
            get { return PluginGuidHolder.Guid; }
        }

        public XtAppSettings AppSettings { get; private set; }

        public XtMicroscopeManager MicroscopeManager { get; private set; }

        public INavCamManager NavCamManager { get; private set; }

        public LayerDataCache<XtAcquisitionParameters> TileLayerDataCache { get; private set; }

        public XtTileLayerManager TileLayerManager { get; private set; }

        public PluginMainMenuViewModel MainMenu { get; private set; }

        public ToolbarViewModel Toolbar { get; private set; }

        public PluginPanelViewModel Panel { get; private set; }

        public XtMicroscopeControlsViewModel MicroscopeControls { get; private set; }

        public ViewerContextMenuViewModel ViewerContextMenu { get; private set; }

        public LayerTreeTileLayerContextMenuViewModel LayerTreeContextMenu { get; private set; }

        /// <summary>
        /// The editor of a tile layer the plug-in serves; the layer gets XT parameters if it has
        /// none yet. The view is the host's dialog for GDI parameters that setup left out.
        /// </summary>
        public TileSetEditViewModel CreateTileSetEditViewModel(ITileLayer tileLayer, Control gdiMissingParamsView)
        {
            // Called first so that the limits and editor built next find parameters for the layer.
            // Its return value is not needed here.
            this.TileLayerDataCache.GetOrCreateParameters(tileLayer);
            // Each editor gets its own limits object, which subscribes to the microscope manager's
            // limit events when it is constructed.
            var limits = new XtTileLayerLimits(tileLayer, this.MicroscopeManager, this.TileLayerDataCache);
            return new TileSetEditViewModel(this.MicroscopeManager, this.TileLayerManager, this.serviceFactory, tileLayer, limits, this.AppSettings, this.TileLayerDataCache, gdiMissingParamsView, this.PluginGuid);
        }

        public XtTileSetTemplateViewModel CreateTileSetTemplateViewModel(ITileSetTemplate template)
        {
            // Unlike the editor, the template view model gets neither the cache nor the limits,
            // only the microscope manager and the factory.
            return new XtTileSetTemplateViewModel(this.MicroscopeManager, template, this.serviceFactory);
        }
    }
}
