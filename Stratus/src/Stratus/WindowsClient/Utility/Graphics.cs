/*
 * Converts a base64-encoded image into base64 BMP data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Stratus.WindowsClient.Utility {
    internal static class Graphics {
        public static string ConvertToBitmap(string jpeg) {
            Bitmap bitmap;
            using (var ms = new MemoryStream(Convert.FromBase64String(jpeg))) {
                // The image is copied into a new Bitmap before the stream is disposed, because
                // GDI+ needs the stream open while the image read from it is used.
                bitmap = new Bitmap(Image.FromStream(ms)); // make photo bitmap from jpeg
            }

            var bitmapMemoryStream = new MemoryStream();
            bitmap.Save(bitmapMemoryStream, ImageFormat.Bmp);
            var bitmapBytes = bitmapMemoryStream.ToArray();
            return Convert.ToBase64String(bitmapBytes);
        }
    }
}
