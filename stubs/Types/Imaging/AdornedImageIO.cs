// Stand-in for the maker's Rendario.Imaging.IO library: saving images as TIFF files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BitMiracle.LibTiff.Classic;

namespace Rendario.Imaging.IO
{
    /// <summary>
    /// Saves adorned images as files.
    /// </summary>
    public static class AdornedImageIO
    {
        /// <summary>
        /// Writes the image as an uncompressed baseline TIFF, 8-bit grayscale in one strip,
        /// replacing any file at path. Metadata, when present, goes into the ImageDescription
        /// tag as "key=value" lines.
        /// </summary>
        public static void Save(string path, AdornedImage image)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            byte[] pixels = image.Pixels;
            if (pixels == null)
            {
                throw new ObjectDisposedException("image", "The image has been disposed.");
            }

            using (Tiff tiff = Tiff.Open(path, "w"))
            {
                if (tiff == null)
                {
                    throw new IOException(string.Format("Cannot open \"{0}\" for writing.", path));
                }

                tiff.SetField(TiffTag.IMAGEWIDTH, image.Width);
                tiff.SetField(TiffTag.IMAGELENGTH, image.Height);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
                tiff.SetField(TiffTag.ROWSPERSTRIP, image.Height);
                tiff.SetField(TiffTag.XRESOLUTION, 1.0);
                tiff.SetField(TiffTag.YRESOLUTION, 1.0);
                tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.NONE);

                string description = DescribeMetadata(image.Metadata);
                if (description != null)
                {
                    tiff.SetField(TiffTag.IMAGEDESCRIPTION, description);
                }

                byte[] row = new byte[image.Width];
                for (int y = 0; y < image.Height; y++)
                {
                    Buffer.BlockCopy(pixels, y * image.Width, row, 0, image.Width);
                    if (!tiff.WriteScanline(row, y))
                    {
                        throw new IOException(string.Format("Cannot write row {0} to \"{1}\".", y, path));
                    }
                }

                if (!tiff.WriteDirectory())
                {
                    throw new IOException(string.Format("Cannot finish \"{0}\".", path));
                }
            }
        }

        /// <summary>
        /// The metadata as "key=value" lines, or null when there is none.
        /// </summary>
        private static string DescribeMetadata(IDictionary<string, string> metadata)
        {
            if (metadata == null || metadata.Count == 0)
            {
                return null;
            }

            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in metadata)
            {
                if (text.Length > 0)
                {
                    text.Append('\n');
                }

                text.Append(entry.Key).Append('=').Append(entry.Value);
            }

            return text.ToString();
        }
    }
}
