// Stand-in for the maker's Rendario.Imaging.IO library: saving images as TIFF files.
using System;
using System.IO;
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
        /// replacing any file at path.
        /// </summary>
        public static void Save(string path, AdornedImage image)
        {
            byte[] pixels = image.Pixels;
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
    }
}
