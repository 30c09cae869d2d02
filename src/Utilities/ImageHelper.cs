/*
 * Converts images between byte arrays, files, GDI+ Bitmaps and WPF BitmapSources. The
 * byte-decoding methods decode with System.Drawing, may scale the result to a fixed square through
 * KiResizeImage, and pass the Bitmap to TransForm. TransForm creates a GDI HBITMAP, wraps it as a
 * BitmapSource and frees the handle through the gdi32 DeleteObject import. GetImage crops the
 * centred square of an image file and scales it. GetBitmap and GetByteData turn a Bitmap back into
 * bytes, either as a BMP file or as raw pixel rows. Several methods catch exceptions and return
 * null or a default image instead of throwing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;


namespace PhoneBrowseUI.Utilities
{
    public static  class ImageHelper
    {
        /// <summary>
        /// Frees the GDI object behind an HBITMAP handle. TransForm calls it for each handle made
        /// by GetHbitmap, because those handles are not released by the garbage collector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32")]
        static extern int DeleteObject(IntPtr o);

        //获取程序图标
        public static BitmapSource GetIconBitMapSource(byte[] IconByte,bool IconImage)
        {
            // IconImage true keeps the decoded size, and false scales the image to 42x42. Null
            // bytes, empty bytes and any decode failure all produce the default app image
            // resource.
            BitmapSource bitmapSource = null;

            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    System.Drawing.Image img = null;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(IconByte))
                    {
                        ms.Write(IconByte, 0, IconByte.Length);
                        img = System.Drawing.Image.FromStream(ms, true);
                        // Copying into a new Bitmap detaches the pixels from the stream before the
                        // using block disposes it.
                        Bitmap bitmap = new Bitmap(img);
                        if (!IconImage)
                        {
                            // If resizing fails, KiResizeImage returns null. TransForm then
                            // returns null, and bitmap.Dispose below throws, so the catch supplies
                            // the default image.
                            bitmap = KiResizeImage(bitmap, 42, 42, 0);
                        }
                        bitmapSource = TransForm(bitmap);
                        bitmap.Dispose();
                    }

                }
                else
                {
                    bitmapSource =
                        new BitmapImage(
                            new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
                }
            }
            catch (Exception)
            {
                // Any failure during decoding or conversion gives the same default image as empty
                // input, so bad bytes do not give the caller null.
                bitmapSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/app_default2.png"));
            }
            return bitmapSource;
        }

        //获取图片数据
        public static byte[] GetPictureData(string imagepath)
        {
            // Reads the whole file into one array with a single Read call. A missing, locked or
            // unreadable file gives null.
            byte[] bytes = null;
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(imagepath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
            }
            catch
            {
                bytes = null;
            }
            return bytes;
        }


        //图片信息
        public static BitmapSource GetBitMapSource(byte[] IconByte)
        {
            // Decodes like GetIconBitMapSource but always scales to 68x68. Null bytes, empty bytes
            // or any failure give null, not a default image.
            BitmapSource bitmapSource = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    System.Drawing.Image img=null;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(IconByte))
                    {
                        ms.Write(IconByte, 0, IconByte.Length);
                        img = System.Drawing.Image.FromStream(ms, true);                      

                        Bitmap bitmap = new Bitmap(img);
                        bitmap = ImageHelper.KiResizeImage(bitmap, 68, 68, 0);
                        bitmapSource = TransForm(bitmap);
                        bitmap.Dispose();
                    }
                }
                
            }
            catch (Exception)
            {
                bitmapSource = null;
            }
            return bitmapSource;

        }

        /// <summary>
        /// Stretches the whole source into newW by newH without keeping the aspect ratio, so a
        /// 100x50 image drawn into 68x68 is stretched vertically. Mode is never read. The 16bpp
        /// RGB555 target has no alpha channel, so transparency is lost. Any failure gives null.
        /// </summary>
        public static Bitmap KiResizeImage(Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                Bitmap b = new Bitmap(newW, newH, PixelFormat.Format16bppRgb555);
                Graphics g = Graphics.FromImage(b);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH),new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.GraphicsUnit.Pixel);
                // Draws a one-pixel white line on the top and left edges of the result. The right
                // and bottom sides sit at the source's width and height, so they land inside the
                // result only when the source is smaller than the target.
                g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.White), 0, 0, bmp.Width, bmp.Height);
                g.Dispose();

                return b;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Consumes its argument: the Bitmap is disposed after conversion. Any failure, including a
        /// null argument, gives null.
        /// </summary>
        public static BitmapSource TransForm(Bitmap BitMapImg)
        {
            BitmapSource bitmapSource = null;
            try
            {
                IntPtr pImage = BitMapImg.GetHbitmap();
                // GetHbitmap creates a separate GDI bitmap that the caller owns, so it is deleted
                // once the BitmapSource has been made from it.
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(pImage, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                BitMapImg.Dispose();
                //释放内存
                DeleteObject(pImage); 
                
            }
            catch (Exception ex)
            {
            }
            return bitmapSource;

        }


        //获取byte数据
        public static byte[] GetBitmap(Bitmap map)
        {
            // Encodes the image as a complete BMP file, headers included. If Save throws, the
            // bytes already written are still returned, possibly an empty array, not null.
            byte[] streamByte = null;
            if (map == null)
            {
                return null;
            }
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            try
            {
                map.Save(memStream, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception)
            {
                streamByte = null;
            }
            streamByte = memStream.ToArray();
            memStream.Close();
            return streamByte;
        }

        public static byte[] GetByteData(System.Drawing.Bitmap bmp)
        {
            if (bmp == null)
            {
                return null;
            }
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
            // Copies the raw pixel rows in the bitmap's own pixel format, including row padding. A
            // 10x2 image at 24bpp has a stride of 32 (30 bytes rounded up to a multiple of 4),
            // giving 64 bytes.
            byte[] Byte1 = new byte[data.Stride * data.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, Byte1, 0, Byte1.Length);
            bmp.UnlockBits(data);
            return Byte1;

        }

        /// <summary>
        /// Returns a width-by-width bitmap made from the centred square of the file. An empty path,
        /// a negative width or an unreadable file gives null. A width of 0 passes the check, but
        /// new Bitmap(0, 0) then throws ArgumentException.
        /// </summary>
        public static Bitmap GetImage(string path, int width)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (width < 0)
            {
                return null;
            }

            Image img = null;
            try
            {
                img = Image.FromFile(path);
            }
            catch (Exception)
            {
                img = null;
            }
            if (img == null)
            {
                return null;
            }
            int pictureX = 0, pictureY = 0, pictureWidth = 0;

            // For a 300x500 portrait image the crop is (0, 100, 300, 300). For a 500x300 landscape
            // image it is (100, 0, 300, 300). The square's side is always the shorter edge.
            if (img.Height > img.Width)
            {
                pictureWidth = img.Width;
                pictureY = (img.Height - img.Width) / 2;
                pictureX = 0;
            }
            else
            {
                pictureWidth = img.Height;
                pictureX = ((img.Width - img.Height) / 2);
                pictureY = 0;
            }
            Bitmap tempbitmap = new Bitmap(width, width);

            Graphics g = Graphics.FromImage(tempbitmap);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

            try
            {
                g.DrawImage(img, new Rectangle(0, 0, width, width), new Rectangle(pictureX, pictureY, pictureWidth, pictureWidth), System.Drawing.GraphicsUnit.Pixel);            
            }
            catch (Exception)
            {
                // A failed draw gives null, but the source image and the Graphics object are still
                // disposed below. Disposing the image releases the lock that Image.FromFile holds
                // on the file.
                tempbitmap = null;
            }
            img.Dispose();
            g.Dispose();
            return tempbitmap;
        }
    }
}
