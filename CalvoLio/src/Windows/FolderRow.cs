/*
 * Holds one row's display data: a path, a label, an image, and a flag for uploading RAW files, all
 * as settable properties.
 */
using System.Windows;
using CalvoLio.Windows;
using CalvoLio.Library.Data;
using CalvoLio.Data;
using System.IO;
using System.Windows.Media.Imaging;
using MetroLog;

namespace CalvoLio.Windows
{
    public class FolderRow
    {
        public FolderRow() { }

        public string Path { get; set; }

        public string Label { get; set; }

        public BitmapImage ImageData { get; set; }

        public bool UploadRAW { get; set; }
    }
}
