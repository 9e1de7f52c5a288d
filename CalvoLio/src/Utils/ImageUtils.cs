using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CalvoLio.Data;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Utils;

namespace CalvoLio.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// The centred square of the bitmap, as wide as its shorter side.
        /// </summary>
        public static BitmapSource SquareCrop(BitmapSource source)
        {
            int size = Math.Min(source.PixelWidth, source.PixelHeight);
            return new CroppedBitmap(source, new Int32Rect((source.PixelWidth - size) / 2, (source.PixelHeight - size) / 2, size, size));
        }

        /// <summary>
        /// Downloads the image into the image cache on a worker thread, then hands it to the callback
        /// on the dispatcher.
        /// </summary>
        public static void LoadImageUrlOnThread(string url, Dispatcher dispatcher, Action<BitmapImage> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    string path = StorageUtils.GetCachedImagePath(url);
                    if (!File.Exists(path))
                    {
                        using (MemoryStream stream = ImageApi.Download(Authorization.GetAuthorization().GetApiAuthentication(), url, path))
                        {
                            if (stream == null)
                            {
                                return;
                            }
                            // Written aside first, so a reader never sees half a file; the name is
                            // unique, as two rows may fetch the same URL at once.
                            string part = path + "." + Guid.NewGuid().ToString("N");
                            File.WriteAllBytes(part, stream.ToArray());
                            File.Move(part, path, true);
                        }
                    }
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.UriSource = new Uri(path);
                            bitmap.EndInit();
                            callback(bitmap);
                        }
                        catch (Exception e)
                        {
                            SmugLog.GetLogger().LogError("Unable to show image " + path, e);
                        }
                    }));
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError("Unable to load image " + url, e);
                }
            });
        }
    }
}
