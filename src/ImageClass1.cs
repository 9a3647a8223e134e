/*
 * Gives byte-level access to a Bitmap's pixels. setImage stores the bitmap, and LockBits pins its
 * memory and copies the row stride into the static FilterClass.stride. GetRGBData and setRGBData
 * copy the locked bytes out and back, and UnlockBits releases the lock. The byte methods and
 * UnlockBits all rely on the lock taken by LockBits.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Picture_Improve_Filter_6
{
    class ImageClass1
    {
        #region Fields

        Bitmap bmp;
        BitmapData bmpData;

        public int Depth { get; set; }

        public int Width
        {
            get { return bmp.Width; }
        }

        public int Height
        {
            get { return bmp.Height; }
        }

        #endregion


        #region Public Methods

        public void setImage(Bitmap bmp)
        {
            this.bmp = bmp;
        }

        // Locks the whole bitmap in its own pixel format; returns 0 when there is no bitmap.
        public int LockBits()
        {
            if (bmp == null)
                return 0;

            bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            Depth = Image.GetPixelFormatSize(bmpData.PixelFormat);
            FilterClass.stride = bmpData.Stride;
            return 1;
        }

        public byte[] GetRGBData()
        {
            // Stride counts row padding, so a 5-pixel 24bpp row holds 15 colour bytes in a 16-byte
            // stride.
            byte[] rgbValues = new byte[bmpData.Stride * bmp.Height];
            Marshal.Copy(bmpData.Scan0, rgbValues, 0, rgbValues.Length);
            return rgbValues;
        }

        public void setRGBData(byte[] rgbValues)
        {
            // Expects the array from GetRGBData, whose length matches the locked buffer.
            Marshal.Copy(rgbValues, 0, bmpData.Scan0, rgbValues.Length);
        }

        public void UnlockBits()
        {
            bmp.UnlockBits(bmpData);
        }

        #endregion
    }
}
