/*
 * Serializes WPF brushes into a ByteBuffer and rebuilds them from it, starting each entry with a
 * tag byte: 255 for null, 0 for a solid color, 1 for a linear gradient and 2 for an image brush.
 * SaveBrush and LoadBrush must write and read fields in exactly the same order, because the buffer
 * carries no field names. Image brushes carry their bitmap in one of two ways: inline as BMP
 * bytes, or as a path to a BMP file that is written alongside the buffer. Private helpers do the
 * encoding, decoding and file access.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

using cssys;

namespace ColorDialog {
    public static class BrushUtil {
        /// <summary>
        /// Brush types other than the three handled write nothing and return false. Returns false
        /// also when an image brush cannot be written to the given file path.
        /// </summary>
        public static bool SaveBrush(Brush brush, ByteBuffer buf, string saveImageBrushToFilePath) {
            // A null brush is stored as the tag alone, which is how LoadBrush can hand back null.
            if (brush == null) {
                buf.PutByte(255);
            }
            else if (brush is LinearGradientBrush) {
                LinearGradientBrush grad = (LinearGradientBrush)brush;
                buf.PutByte(1);
                buf.PutDouble(grad.StartPoint.X);
                buf.PutDouble(grad.StartPoint.Y);
                buf.PutDouble(grad.EndPoint.X);
                buf.PutDouble(grad.EndPoint.Y);
                // The stop count is written as a short, and LoadBrush reads exactly that many
                // offset and color pairs after it.
                buf.PutShort((short)grad.GradientStops.Count);
                foreach (GradientStop gs in grad.GradientStops) {
                    buf.PutDouble(gs.Offset);
                    // Colors are stored in their SRGBA string form, which LoadBrush parses back
                    // through SRGBA.FromObject.
                    buf.PutString(SSys.SRGBA.FromObject(gs.Color).ToString());
                }
            }
            else if (brush is SolidColorBrush) {
                SolidColorBrush sld = (SolidColorBrush)brush;
                buf.PutByte(0);
                buf.PutString(SSys.SRGBA.FromObject(sld.Color).ToString());
            }
            else if (brush is ImageBrush) {
                ImageBrush img = (ImageBrush)brush;
                buf.PutByte(2);
                var src = img.ImageSource as BitmapImage;
                // Stretch enum values fit in one byte, and LoadBrush casts the byte back to
                // Stretch.
                buf.PutByte((byte)img.Stretch);
                buf.PutDouble(img.Viewport.Width);
                buf.PutDouble(img.Viewport.Height);
                // With no path, the flag is true and the encoded image bytes follow it. Otherwise
                // the flag is false, only the path goes into the buffer, and the bitmap goes to
                // that file. If the file write fails, the tag, settings and path are already in
                // the buffer when false is returned.
                if (saveImageBrushToFilePath == null) {
                    buf.PutBool(true);
                    var arr = GetImageBytes(src);
                    buf.PutBytes(arr);
                } else {
                    buf.PutBool(false);
                    buf.PutString(saveImageBrushToFilePath);
                    if (!SaveImage(src, saveImageBrushToFilePath)) {
                        return false;                        
                    }
                }
            }
            else {
                return false;
            }
            return true;
        }

        public static Brush LoadBrush(ByteBuffer buf) {
            // The tag byte picks the branch, and any tag that SaveBrush does not write throws
            // NotSupportedException.
            switch (buf.GetByte()) {
                default:
                    throw new NotSupportedException();

                case 255: {
                        return null;
                    }

                case 0: {
                        return SSys.SDrawing.ColorBrush(buf.GetString());
                    }

                case 1: {
                        LinearGradientBrush gbrush = new LinearGradientBrush();
                        gbrush.StartPoint =  new Point(buf.GetDouble(), buf.GetDouble());
                        gbrush.EndPoint =  new Point(buf.GetDouble(), buf.GetDouble());
                        int count = buf.GetShort();
                        for (int i = 0; i < count; i++) {
                            GradientStop gstop = new GradientStop();
                            gstop.Offset = buf.GetDouble();
                            gstop.Color = SSys.SRGBA.FromObject(buf.GetString()).Color;
                            gbrush.GradientStops.Add(gstop);
                        }

                        return gbrush;
                    }

                case 2: {
                        ImageBrush img = new ImageBrush();
                        // TileMode is not stored, so it is always set to Tile. The viewport always
                        // starts at 0,0, and only its width and height are read back.
                        img.TileMode = TileMode.Tile;
                        img.Stretch = (Stretch)buf.GetByte();
                        
                        img.Viewport = new Rect(0, 0, buf.GetDouble(), buf.GetDouble());
                        if (buf.GetBool()) {
                            var br = GetImageFromBytes(buf.GetBytes());
                            img.ImageSource = br;
                        } else {
                            var br = LoadImage(buf.GetString());
                            // A missing or unreadable image file yields null, the same result as a
                            // stored null brush.
                            if (br == null) return null;
                            img.ImageSource = br;
                        }
                        return img;
                    }
            }
        }

        /// <summary>
        /// Encodes the bitmap as BMP in memory, so embedded images come back as BMP whatever their
        /// source format was.
        /// </summary>
        private static byte[] GetImageBytes(BitmapImage image)
        {
            using (var stream = new MemoryStream()) {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(image));
                enc.Save(stream);
                return stream.ToArray();
            }
        }

        private static bool SaveImage(BitmapImage image, string path)
        {
            // Any failure while opening the file or encoding is swallowed and reported as false.
            try {
                // Create truncates an existing file, so no old trailing bytes stay behind.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                    BmpBitmapEncoder enc = new BmpBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(image));
                    enc.Save(stream);
                }
                return true;
            } catch {}
            return false;
        }

        private static BitmapImage GetImageFromBytes(byte[] bytes)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes)) 
            {
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, which lets the stream be disposed
                // right after it. Freeze makes the bitmap read-only and usable from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
            }
            return image;
        }

        private static BitmapImage LoadImage(string path)
        {
            // Unlike GetImageFromBytes, failures here are caught and turned into null, which
            // LoadBrush passes on.
            try {
                var image = new BitmapImage();
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) 
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.CreateOptions = BitmapCreateOptions.None;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                }
                return image;
            } catch {}
            return null;
        }
    }
}
