/*
 * Lets the user pick one of the microscope's four quads by showing a thumbnail of each. On
 * construction it copies every quad's image, writes it to a temporary file, reads it back as a
 * scaled bitmap and wraps it in a QuadImage. Each QuadImage's Selected event sets
 * SelectedQuadNumber. The caller reads SelectedQuadNumber after the dialog and then calls
 * CleanupImages, which detaches the handlers and deletes the temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Imaging.IO;
using Rendario.Logging;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class SelectQuadImageViewModel : ViewModelBase
    {
        public SelectQuadImageViewModel(IXtMicroscopeManager xtMicroscopeManager, XtAppSettings xtAppSettings, IServiceFactory factory)
        {
            this.xtMicroscopeManager = xtMicroscopeManager as XtMicroscopeManager;
            this.xtAppSettings = xtAppSettings;
            serviceFactory = factory;

            // quadImagePaths and quadImages are filled in step: index i holds quad i + 1, and a
            // path is null when that quad had no image.
            quadImagePaths = new List<string>(4);
            quadImages = new List<QuadImage>(4); // empty 

            ReloadImages();
        }

        public void ReloadImages()
        {
            // Clearing first means a reload discards the old thumbnails and deletes their files
            // instead of appending a second set.
            CleanupImages();
            for (var i = 0; i < 4; ++i)
            {
                using (var image = xtMicroscopeManager.CopyImageFromXTUI(this, 1 + i, true))
                {
                    BitmapSource bitmapImage = null;
                    string fullPath = null;
                    if (image != null)
                    {
                        fullPath = Path.GetTempFileName();
                        AdornedImageIO.Save(fullPath, image);
                        bitmapImage = ReadImage(fullPath);
                    }
                    // A quad without an image still gets an entry that is disabled and labelled,
                    // for example, "Quad 3 N/A", so a completed reload leaves four items.
                    var quadImage = new QuadImage(i + 1, bitmapImage, string.Format("Quad {0}{1}", 1 + i, bitmapImage == null ? " N/A" : string.Empty), bitmapImage != null);
                    quadImagePaths.Add(fullPath);
                    quadImage.Selected += quadImage_Selected;
                    quadImages.Add(quadImage);
                }
            }
        }

        public void CleanupImages()
        {
            // Resetting the selection here is why callers must read SelectedQuadNumber before
            // cleaning up.
            SelectedQuadNumber = 0;
            foreach (QuadImage quadImage in quadImages)
                quadImage.Selected -= quadImage_Selected;
            quadImages.Clear();
            foreach (string path in quadImagePaths)
                if (path != null)
                    try
                {
                        // A file that cannot be deleted is logged and skipped, so the remaining
                        // files are still attempted and the path list is cleared regardless.
                        File.Delete(path);
                }
                catch (Exception ex)
                {
                    Log.WriteException(string.Format("Cannot delete file {0}", path), "Developer2", "SelectQuadImageViewModel", ex);
                }
            quadImagePaths.Clear();
        }

        private void quadImage_Selected(object sender, EventArgs e)
        {
            SelectedQuadNumber = (sender as QuadImage).QuadNumber;
        }

        private BitmapSource ReadImage(string fullPath)
        {
            // OnLoad decodes the whole file into memory at once, which lets CleanupImages delete
            // the temporary file while the thumbnail is still shown.
            var decoder = new TiffBitmapDecoder(new Uri(fullPath), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // Scales every thumbnail to 200 pixels wide with the same factor on both axes; a
            // 1024-pixel-wide frame gives 200 / 1024 ≈ 0.195, so 884 rows become about 173.
            var scale = (double)(200) / decoder.Frames[0].PixelWidth;

            var transformedBmp = new TransformedBitmap();
            transformedBmp.BeginInit();
            transformedBmp.Source = decoder.Frames[0];
            transformedBmp.Transform = new ScaleTransform(scale, scale);
            transformedBmp.EndInit();
            return transformedBmp;
        }

        public IList<QuadImage> QuadImages { get { return quadImages; } }

        public int SelectedQuadNumber
        {
            get { return selectedQuadNumber; }
            private set 
            {
                if (selectedQuadNumber != value)
                {
                    selectedQuadNumber = value;
                    OnPropertyChanged("SelectedQuadNumber");
                }
            }
        }

        private XtMicroscopeManager xtMicroscopeManager;
        private XtAppSettings xtAppSettings;
        private IServiceFactory serviceFactory;

        private List<string> quadImagePaths;
        private List<QuadImage> quadImages;
        private int selectedQuadNumber;
    }

    /// <summary>
    /// Holds one quad's thumbnail, label and enabled flag; its command only raises Selected and
    /// does not check Enabled itself.
    /// </summary>
    public class QuadImage
    {
        public QuadImage(int quadNumber, ImageSource image, string text, bool enabled)
        {
            QuadNumber = quadNumber;
            Image = image;
            Text = text;
            Enabled = enabled;
        }

        public int QuadNumber { get; private set; }
        public ImageSource Image { get; private set; }
        public string Text { get; private set; }
        public bool Enabled { get; private set; }

        #region SelectCommand

        public System.Windows.Input.ICommand SelectCommand
        {
            get { return selectCommand ?? (selectCommand = new RelayCommand(param => Select())); }
        }

        private void Select()
        {
            OnSelected();
        }

        public event EventHandler Selected;
        private void OnSelected()
        {
            EventHandler handler = Selected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        private System.Windows.Input.ICommand selectCommand;
    }
}
