using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.XT.Manager
{
    /// <summary>
    /// The plug-in's fixed identity.
    /// </summary>
    public static class PluginGuidHolder
    {
        public static readonly Guid Guid = new Guid("6b1f3c2e-84d5-4a7f-9e0b-2c6d1a9f5e37");
    }

    /// <summary>
    /// Grabs one preview image with the given parameters, at the given stage position or, when
    /// none is given, where the stage is.
    /// </summary>
    public class XtPreviewJob : IJob
    {
        public XtPreviewJob()
        {
            this.DisplayName = "Preview";
        }

        public string DisplayName { get; set; }

        public XtAcquisitionParameters AcquisitionParameters { get; set; }

        public Position? StagePosition { get; set; }
    }

    /// <summary>
    /// Previews some tiles of a tile layer; each point is (column, row).
    /// </summary>
    public class XtPreviewTileJob : IJob
    {
        public string DisplayName { get; set; }

        public Guid TileLayerGuid { get; set; }

        public IList<System.Drawing.Point> Tiles { get; set; }
    }

    /// <summary>
    /// Acquires the tiles of a tile layer.
    /// </summary>
    public class XtTileSetAcquistionJob : IJob
    {
        public string DisplayName { get; set; }

        public Guid TileLayerGuid { get; set; }

        /// <summary>
        /// Bytes the acquisition will write.
        /// </summary>
        public long DataSpaceNeeded { get; set; }
    }

    /// <summary>
    /// Takes a NavCam image.
    /// </summary>
    public class NavCamAcquisitionJob : IJob
    {
        public NavCamAcquisitionJob()
        {
            this.DisplayName = "NavCam image";
        }

        public string DisplayName { get; set; }
    }

    public static class XtPreviewJobEngine
    {
        /// <summary>
        /// The project group a beam's preview images go into.
        /// </summary>
        public static string GetPreviewGroupDescriptor(BeamType beamType)
        {
            return string.Format("XT Preview ({0})", beamType);
        }
    }
}
