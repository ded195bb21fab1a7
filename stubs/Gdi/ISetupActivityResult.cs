// Stand-in for the maker's GDI Version2 interface library: the outcome of a setup activity.
using System;
using System.Collections.Generic;

namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// What a setup run produced. The field width and resolutions may be left out (null); the
    /// caller then asks the user for them.
    /// </summary>
    public interface ISetupActivityResult
    {
        /// <summary>Whether the setup succeeded, was interrupted or failed.</summary>
        ActivityResult Result { get; }

        /// <summary>Custom parameters to keep for the next setup.</summary>
        Dictionary<string, object> CustomParameters { get; }

        /// <summary>Horizontal field width of one tile in meters, or null if not provided.</summary>
        double? HorizontalFieldWidthMeters { get; }

        /// <summary>Tile width in pixels, or null if not provided.</summary>
        int? HorizontalResolution { get; }

        /// <summary>Tile height in pixels, or null if not provided.</summary>
        int? VerticalResolution { get; }

        /// <summary>A message for the user, mainly for errors.</summary>
        string MessageString { get; }

        /// <summary>The exception behind an error, or null.</summary>
        Exception Exception { get; }
    }
}
