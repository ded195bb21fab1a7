// Stand-in for the maker's GDI Version2 interface library: the plain setup result class.
using System;
using System.Collections.Generic;

namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// A plain <see cref="ISetupActivityResult"/>; the field width and resolutions start as null
    /// and are set after construction.
    /// </summary>
    public class SetupActivityResult : ISetupActivityResult
    {
        private readonly ActivityResult result;
        private readonly Dictionary<string, object> customParameters;
        private readonly string messageString;
        private readonly Exception exception;
        private double? horizontalFieldWidthMeters;
        private int? horizontalResolution;
        private int? verticalResolution;

        /// <summary>Creates a result with no field width or resolution.</summary>
        public SetupActivityResult(
            ActivityResult result,
            Dictionary<string, object> customParameters,
            string messageString,
            Exception exception)
        {
            this.result = result;
            this.customParameters = customParameters;
            this.messageString = messageString;
            this.exception = exception;
        }

        /// <summary>Whether the setup succeeded, was interrupted or failed.</summary>
        public ActivityResult Result
        {
            get { return this.result; }
        }

        /// <summary>Custom parameters to keep for the next setup.</summary>
        public Dictionary<string, object> CustomParameters
        {
            get { return this.customParameters; }
        }

        /// <summary>Horizontal field width of one tile in meters, or null.</summary>
        public double? HorizontalFieldWidthMeters
        {
            get { return this.horizontalFieldWidthMeters; }
            set { this.horizontalFieldWidthMeters = value; }
        }

        /// <summary>Tile width in pixels, or null.</summary>
        public int? HorizontalResolution
        {
            get { return this.horizontalResolution; }
            set { this.horizontalResolution = value; }
        }

        /// <summary>Tile height in pixels, or null.</summary>
        public int? VerticalResolution
        {
            get { return this.verticalResolution; }
            set { this.verticalResolution = value; }
        }

        /// <summary>A message for the user, mainly for errors.</summary>
        public string MessageString
        {
            get { return this.messageString; }
        }

        /// <summary>The exception behind an error, or null.</summary>
        public Exception Exception
        {
            get { return this.exception; }
        }
    }
}
