/*
 * Runs a chain of pixel filters over the raw bytes of an ImageClass1 image, in which each pixel
 * takes Depth/8 bytes in blue, green, red order, plus an alpha byte that filters set to 255 when
 * there are four. startFilter locks the image, copies its bytes into a working array, unlocks it,
 * and then runs whichever filters the instance settings enable, always in the same order.
 * StopFilter writes that array back into the image. Row offsets come from the static stride, which
 * must be set before filtering. The Gaussian filter also needs a Bitmap from SetImage to size its
 * buffer. Static helpers supply blend modes, HSV conversion and color distance.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Picture_Improve_Filter_6
{
    /// <summary>
    /// Each filter reads and writes the shared rgbValues array, so every filter sees the output of
    /// the ones run before it in startFilter.
    /// </summary>
    class FilterClass
    {
        #region static Fields

        /// <summary>
        /// Static, so every FilterClass instance shares one row length in bytes; all position math
        /// uses y * stride + x * bytesPerPixel.
        /// </summary>
        private static int _stride;
        private static int _Ipointer;
        /// <summary>
        /// Number of levels in one 8-bit channel; sizes the histograms and the colorFunc lookup
        /// table.
        /// </summary>
        private const int colorsCount = 256;

        public static int stride
        {
            get { return _stride; }
            set { _stride = value; }
        }

        public static int Ipointer
        {
            get { return _Ipointer; }
            set { _Ipointer = value; }
        }

        #endregion

        #region Instancefields

        /// <summary>
        /// Brightness setting: makeBrightness adds bright / 200 * 255 to each channel, so 100 adds
        /// about 127.5 and -100 subtracts it.
        /// </summary>
        public double bright { get; set; }
        /// <summary>
        /// Contrast setting, turned into the factor ((100 + cont/2) / 100) squared by makeContrast;
        /// 0 skips the step.
        /// </summary>
        public double cont { get; set; }
        public double gaus { get; set; }
        /// <summary>
        /// Side length of the square neighbourhood in customSharpen; 0 or less skips sharpening.
        /// </summary>
        public int sharp { get; set; }
        /// <summary>
        /// Target mean grey level and spread for the Gaussian histogram that makeGaussianFilter
        /// matches the image to when usegauss is set.
        /// </summary>
        public int mean { get; set; }
        public int sigma { get; set; }
        public bool usegauss { get; set; }

        /// <summary>
        /// Non-zero runs the noise filter; the values 3 to 6 also pick its kernel size and
        /// strengths in InitNoiseFilter and the tolerance in MostUsedColor.
        /// </summary>
        public int noise { get; set; }

        /// <summary>
        /// Strength of customSharpen: the averaged grey difference is multiplied by it before being
        /// added to the pixel's grey value.
        /// </summary>
        public double faktor { get; set; }
        /// <summary>
        /// Any value above 0 turns on HDRFake; mixOverlay and mixLinear are the percentages (0 to
        /// 100) used there by MixTwoColor.
        /// </summary>
        public int hdrFac { get; set; }
        public int mixOverlay { get; set; }
        public int mixLinear { get; set; }

        #endregion


        #region Fields

        //image bits & rgb data
        public int Depth { get; set; }
        /// <summary>
        /// Only its Width and Height are read by makeGaussianFilter, and customNoiseFilter hands it
        /// to the image object.
        /// </summary>
        Bitmap bmp;
        /// <summary>
        /// rgbValues is the private working copy that every filter edits; origPixel keeps the array
        /// that was passed to setBitmapData.
        /// </summary>
        byte[] rgbValues;
        byte[] origPixel;

        //noise filter data
        private double[,] spatialFunc;
        /// <summary>
        /// Lookup tables for the bilateral noise filter, built by InitNoiseFilter. spatialFunc
        /// weights a neighbour by its offset, and colorFunc weights it by the difference between
        /// two channel values.
        /// </summary>
        private double[,] colorFunc;
        /// <summary>
        /// Defaults only: InitNoiseFilter overwrites kernelSize, spatialFactor and colorFactor
        /// before every noise run, but it leaves spatialPower and colorPower as set here.
        /// </summary>
        private int kernelSize = 9;
        private double spatialFactor = 10;
        private double spatialPower = 2;
        private double colorFactor = 50;
        private double colorPower = 0.5;

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns 0 without touching anything if LockBits does not report 1. Otherwise it copies
        /// the bytes and releases the lock before any filtering, so all work happens on rgbValues
        /// alone. The filters then run in a fixed order: noise, sharpen, HDR, Gaussian histogram,
        /// brightness, contrast. Each one starts from the output of the last, so reordering these
        /// blocks changes the result. The caller must call StopFilter to put the result back into
        /// the image.
        /// </summary>
        public int startFilter(ImageClass1 obj)
        {

            if (obj.LockBits() == 1)
            {
                Depth = obj.Depth;
                setBitmapData(obj.GetRGBData());

                obj.UnlockBits();

                if (noise != 0){
                    // The lookup tables must be built before NoiseFilter reads them, and they
                    // depend on the current noise level.
                    InitNoiseFilter();
                    NoiseFilter(obj);
                }

                if (sharp > 0)
                    customSharpen(obj);

                if (hdrFac > 0)
                    HDRFake(obj);

                if (usegauss)
                {
                    makeGaussianFilter(obj);
                }

                if (this.bright != 0)
                {
                    makeBrightness();
                }
                if (this.cont != 0)
                {
                    makeContrast();
                }
                return 1;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Locks the image again and hands it the working array itself, not a copy, so later edits
        /// to rgbValues stay visible to anything that kept the reference.
        /// </summary>
        public void StopFilter(ImageClass1 obj)
        {
            obj.LockBits();
            obj.setRGBData(getBitmapData());
            obj.UnlockBits();
        }


        public void SetImage(Bitmap bmp)
        {
            this.bmp = bmp;
        }

        public Bitmap GetImage()
        {
            return this.bmp;
        }

        #endregion


        #region private Methods

        //set image bits, bitmap and rgb data

        public void setBitmapData(byte[] rgbArray)
        {
            // Filters write into this copy, so the caller's array is left as it was until
            // StopFilter sends the result back.
            rgbValues = new byte[rgbArray.Length];
            Array.Copy(rgbArray, rgbValues, rgbArray.Length);
            origPixel = rgbArray;
        }

        //get image bits

        public byte[] getBitmapData()
        {
            // Returns the working array itself, so the caller and this object share it.
            return this.rgbValues;
        }

        //apply Contrast with histogramm manipulation

        private int[,] overlayContrast(int[,] GreyArray, double kont)
        {
            int xLength = GreyArray.GetLength(0);       // getting image size
            int yLength = GreyArray.GetLength(1);
            double tmp;
            double contrast = 0;

            // Turns the slider value into a factor that stretches values around mid-grey. For
            // example, kont 20 gives 1.1, squared to 1.21, so 200 maps to ((200/255 - 0.5) * 1.21
            // + 0.5) * 255, about 215.
            contrast = ((100 + (kont / 2)) / 100);
            contrast *= contrast;

            for (int yCount = 0; yCount < yLength; yCount++)
            {
                for (int xCount = 0; xCount < xLength; xCount++)
                {

                    tmp = GreyArray[xCount, yCount] / 255.0;
                    tmp -= 0.5;
                    tmp *= contrast;
                    tmp += 0.5;
                    tmp *= 255;


                    if (tmp > 255)
                        tmp = 255;
                    else if (tmp < 0)
                        tmp = 0;

                    // Works in place: the array passed in is changed and also returned.
                    GreyArray[xCount, yCount] = (int)tmp;

                }
            }
            return GreyArray;
        }

        private void makeContrast()
        {
            double tmp_B;
            double tmp_G;
            double tmp_R;

            double contrast = 0;
            int numbytes = Depth / 8;       // number of bytes per pixel

            // Same curve as overlayContrast. For example, cont 50 gives 1.25 squared, 1.5625, so 0
            // falls to about -72 and is clamped to 0. A cont of -200 gives factor 0, which turns
            // every channel into 127.
            contrast = ((100 + (cont / 2)) / 100);
            contrast *= contrast;


            // Steps one whole pixel at a time and stops at the last complete pixel. Any row
            // padding between strides is treated as pixel bytes too.
            for (int counter = 0; counter <= rgbValues.Length - numbytes; counter += numbytes)
            {
                tmp_R = rgbValues[counter + 2];
                tmp_R = tmp_R / 255.0;
                tmp_R = tmp_R - 0.5;
                tmp_R = tmp_R * contrast;
                tmp_R = tmp_R + 0.5;
                tmp_R = tmp_R * 255;


                if (tmp_R > 255)
                    tmp_R = 255;
                else if (tmp_R < 0)
                    tmp_R = 0;


                tmp_G = rgbValues[counter + 1];
                tmp_G = tmp_G / 255.0;
                tmp_G = tmp_G - 0.5;
                tmp_G = tmp_G * contrast;
                tmp_G = tmp_G + 0.5;
                tmp_G = tmp_G * 255;

                if (tmp_G > 255)
                    tmp_G = 255;
                else if (tmp_G < 0)
                    tmp_G = 0;


                tmp_B = rgbValues[counter];
                tmp_B = tmp_B / 255.0;
                tmp_B = tmp_B - 0.5;
                tmp_B = tmp_B * contrast;
                tmp_B = tmp_B + 0.5;
                tmp_B = tmp_B * 255;

                if (tmp_B > 255)
                    tmp_B = 255;
                else if (tmp_B < 0)
                    tmp_B = 0;


                rgbValues[counter + 2] = (byte)tmp_R;
                rgbValues[counter + 1] = (byte)tmp_G;
                rgbValues[counter] = (byte)tmp_B;

                if (numbytes == 4)
                    rgbValues[counter + 3] = 255;
            }
        }


        //apply brightness

        private void makeBrightness()
        {
            double bright = 0;
            double tmp_R;
            double tmp_G;
            double tmp_B;

            int numbytes = Depth / 8;       // number of bytes per pixel
            // The local bright shadows the property, so this.bright is needed here. For example, a
            // setting of 100 adds 127.5, so a channel of 200 reaches 327.5 and is clamped to 255.
            bright = (this.bright / 200) * 255;

            for (int counter = 0; counter <= rgbValues.Length - numbytes; counter += numbytes)
            {
                tmp_B = rgbValues[counter];
                tmp_B += bright;

                if (tmp_B > 255)
                    tmp_B = 255;
                else if (tmp_B < 0)
                    tmp_B = 0;

                tmp_G = rgbValues[counter + 1];
                tmp_G += bright;

                if (tmp_G > 255)
                    tmp_G = 255;
                else if (tmp_G < 0)
                    tmp_G = 0;

                tmp_R = rgbValues[counter + 2];
                tmp_R += bright;

                if (tmp_R > 255)
                    tmp_R = 255;
                else if (tmp_R < 0)
                    tmp_R = 0;

                rgbValues[counter] = (byte)tmp_B;
                rgbValues[counter + 1] = (byte)tmp_G;
                rgbValues[counter + 2] = (byte)tmp_R;

                if (numbytes == 4)
                    rgbValues[counter + 3] = 255;
            }
        }
        
        //Apply gaussian Filter

        private void makeGaussianFilter(ImageClass1 obj)
        {

            // Maps the grey-level histogram of the image onto a Gaussian shape, then scales each
            // pixel's channels by how much its grey level moved, which keeps hue roughly the same.
            int height, width, bpos = 0, Wstride, pixellength, midpos = 0, absPos = 0;
            int[] val = null;
            int[] tmp;
            int[] levelMap;



            height = obj.Height;
            width = obj.Width;
            int ByteCount = Depth / 8;       // number of bytes per pixel
            Wstride = stride;
            midpos = width * height;        //image size in pixels
            // Offset of the last byte where a whole pixel still fits; positions past it are
            // skipped so that reading bpos + 2 stays inside the array.
            pixellength = rgbValues.Length - ByteCount;

            if (bmp != null)
            {
                // The grey buffer is sized from the Bitmap given to SetImage, not from obj, so the
                // two are expected to have the same dimensions.
                val = new int[bmp.Width * bmp.Height];
            }



            int x, y;

            if (ByteCount > 1)      //rgb
            {
                for (absPos = 0; absPos < midpos; absPos++)
                {
                    x = absPos % width;
                    y = absPos / width;
                    bpos = (y * Wstride) + (x * ByteCount);
                    if (bpos <= pixellength)
                    {
                        // Grey level from the standard luma weights 0.299, 0.587 and 0.114 applied
                        // to red, green and blue, always giving a value from 0 to 255, which is a
                        // valid histogram index.
                        val[absPos] = (int)(0.299 * rgbValues[bpos + 2] + 0.587 * rgbValues[bpos + 1] + 0.114 * rgbValues[bpos]);
                    }
                }
            }
            else        //gray
            {
                for (absPos = 0; absPos < midpos; absPos++)
                {
                    x = absPos % width;
                    y = absPos / width;
                    bpos = (y * Wstride) + (x * ByteCount);
                    if (bpos <= pixellength)
                    {
                        val[absPos] = rgbValues[bpos];
                    }
                }
            }

            tmp = createHistogram(val);
            int[] gaussHistogram = createGaussHistogram(this.mean, this.sigma);

            // levelMap[g] is the grey level that g should become so that the image histogram
            // follows the Gaussian target.
            levelMap = matchHistogram(tmp, gaussHistogram);

            if (ByteCount > 1)      //rgb
            {
                for (absPos = 0; absPos < midpos; absPos++)
                {
                    x = absPos % width;
                    y = absPos / width;
                    bpos = (y * Wstride) + (x * ByteCount);
                    // Pixels with grey 0 are left as they are, because the scale ratio would
                    // divide by zero.
                    if (bpos <= pixellength && val[absPos] > 0)
                    {
                        int tmp1 = levelMap[val[absPos]];
                        int tmp2 = val[absPos];

                        // For example, grey 100 mapped to 150 gives ratio 1.5: a channel of 120
                        // becomes 180, and 200 becomes 300, which is clamped to 255.
                        double v_ratio = (double)tmp1 / tmp2;

                        int res = (int)(rgbValues[bpos] * v_ratio);

                        if (res > 255)
                            res = 255;
                        rgbValues[bpos] = (byte)res;

                        res = (int)(rgbValues[bpos + 1] * v_ratio);

                        if (res > 255)
                            res = 255;
                        rgbValues[bpos + 1] = (byte)res;

                        res = (int)(rgbValues[bpos + 2] * v_ratio);

                        if (res > 255)
                            res = 255;
                        rgbValues[bpos + 2] = (byte)res;

                        if (ByteCount == 4)
                            rgbValues[bpos + 3] = 255;
                    }
                }
            }
            else              // gray
            {   
                for (absPos = 0; absPos < midpos; absPos++)
                {
                    x = absPos % width;
                    y = absPos / width;
                    bpos = (y * Wstride) + (x * ByteCount);
                    if (bpos <= pixellength && val[absPos] > 0)
                    {
                        int tmp1 = levelMap[val[absPos]];
                        int tmp2 = val[absPos];

                        double v_ratio = (double)tmp1 / tmp2;

                        int res = (int)(rgbValues[bpos] * v_ratio);

                        if (res > 255)
                            res = 255;
                        rgbValues[bpos] = (byte)res;
                    }
                }
            }
        }

        //generate Gaussian Histogramm from Parameter

        private int[] createGaussHistogram(int mean, int sigma)
        {
            double tmp_mean, tmp_x, tmp_val;
            int x;
            int[] result = new int[colorsCount];
            // Uses integer math for 2 * sigma * sigma before widening to double.
            double SigmaSquare = 2 * sigma * sigma;

            for (x = 0; x < result.Length; x++)
            {
                tmp_mean = mean - x;
                // Gaussian height divided by sigma and scaled by 10000 so it fits in whole counts.
                // For example, mean 128 and sigma 10 give 1000 at x = 128. Only the shape matters,
                // because CDF normalises by the total.
                tmp_val = Math.Exp(-(tmp_mean * tmp_mean) / (SigmaSquare)) / (sigma);
                tmp_x = (tmp_val * 10000);
                result[x] = (int)tmp_x;
            }
            return result;
        }

        //create pixel histogram 

        private int[] createHistogram(int[] value)
        {
            int[] tmp = new int[colorsCount];

            for (int i = 0; i < value.Length; ++i)
            {
                // Every value must lie from 0 to 255, or the index is out of range.
                tmp[value[i]]++;   //Histogram[Bildpixel]=Anzahl der Bildpixel
            }
            return tmp;
        }

        // normal cumulative distribution function
        // source Internet

        private double[] CDF(int[] aArray)
        {
            double[] w_stat = new double[aArray.Length];
            int l = aArray.Length;

            int i = 0;
            int sum = 0;
            int tmp = 0;
            for (i = 0; i < l; i++)
            {
                sum += aArray[i];
            }

            tmp = aArray[0];

            if (sum != 0)
                w_stat[0] = (double)tmp / sum;

            for (i = 1; i < l; i++)
            {
                tmp += aArray[i];
                w_stat[i] = (double)tmp / sum;
            }
            return w_stat;
        }


        //Histogram Matching
        //source Internet
        private int[] matchHistogram(int[] hA, int[] hR)
        {
            double[] pA = CDF(hA);
            double[] pR = CDF(hR);

            int l = hA.Length;

            int[] F = new int[hA.Length];
            int i_m = 0;
            int j_m = 0;

            for (i_m = 0; i_m < l; i_m++)
            {
                j_m = l - 1;
                while (j_m >= 0 && pA[i_m] <= pR[j_m])
                {
                    F[i_m] = j_m;
                    j_m--;
                }
            }
            return F;
        }

        //Teststuff

        private void TestFilter()
        {
            int val = 0;
            int numBytes = Depth / 8;       // number of bytes per pixel

            for (int counter = 0; counter < rgbValues.Length; counter += numBytes)
            {
                val = rgbValues[counter];
                val += 25;

                if (val > 255)
                    val = 255;

                rgbValues[counter] = (byte)val;

                val = rgbValues[counter + 1];
                val += 25;

                if (val > 255)
                    val = 255;

                rgbValues[counter + 1] = (byte)val;

                val = rgbValues[counter + 2];
                val += 25;

                if (val > 255)
                    val = 255;

                rgbValues[counter + 2] = (byte)val;
            }
        }

        //convert Color to HSV
        //Source: internet

        public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = color.GetHue();
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }
        
        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hi picks one of six 60-degree sectors and f is the position within it. Hue 360 wraps
            // to sector 0 through % 6.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value *= 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            // For example, hue 90, saturation 1 and value 1 give hi 1 and f 0.5. q is
            // Convert.ToInt32(127.5), which rounds to the even 128, so the result is (128, 255,
            // 0).
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (hi == 0)
                return Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            else
                return Color.FromArgb(255, v, p, q);
        }
        
        //Sharpen with Blur Identification

        private void customSharpen(ImageClass1 obj)
        {
            int height, width, ByteCount, stride, position = 0, currentposition = 0, imagesize;
            int G_Value = 0, B_Value = 0, R_Value = 0, greyValue = 0;


            double OldValue, greymid;
            byte[] result = new byte[rgbValues.Length];
            double[] blur = new double[]{ 0.2, 0.3, 0.4, 0.6, 0.4, 0.3, 0.2, 
                                                      0.3, 0.4, 0.6, 0.8, 0.6, 0.4, 0.3,
                                                      0.4, 0.6, 0.8, 1, 0.8, 0.6, 0.4, 
                                                      0.6, 0.8, 1, 1, 1, 0.8, 0.6, 
                                                      0.4, 0.6, 0.8, 1, 0.8, 
                                                      0.6, 0.4, 0.3, 0.4, 0.6, 
                                                      0.8, 0.6, 0.4, 0.3, 0.2, 
                                                      0.3, 0.4, 0.6, 0.4, 0.3, 0.2 };
            // The 49 weights are addressed as a grid seven entries wide, with index 24 as its
            // middle.
            int blurcenter = 24;

            height = obj.Height;
            width = obj.Width;

            ByteCount = Depth / 8;       // number of bytes per pixel
            stride = FilterClass.stride;
            currentposition = 0;
            position = 0;

            int blurpos = 0;


            imagesize = width * height;
            int bpm_length = rgbValues.Length - ByteCount;

            for (int absPos = 0; absPos <= imagesize; absPos++)
            {
                int x_pos = absPos % width;
                int y_pos = absPos / width;


                currentposition = (y_pos * stride) + (x_pos * ByteCount);     //calculate position

                if (currentposition <= bpm_length)     //make sure that we only use located array pos
                {

                    B_Value = rgbValues[currentposition];
                    G_Value = rgbValues[currentposition + 1];
                    R_Value = rgbValues[currentposition + 2];

                    //calculate grey value 

                    greyValue = (int)(0.299 * rgbValues[currentposition + 2]
                        + 0.587 * rgbValues[currentposition + 1]
                        + 0.114 * rgbValues[currentposition]);


                    //soft  filter

                    OldValue = 0d;

                    int sharp_quad = sharp * sharp;

                    for (int kernalpos = 0; kernalpos < sharp_quad; kernalpos++)
                    {
                        int j1 = ((kernalpos % sharp) - (sharp / 2));
                        int y = kernalpos / sharp - sharp / 2;
                        // j1 and y are column and row offsets from the window centre. For example,
                        // sharp 3 at kernalpos 0 gives j1 = -1 and y = -1, so the weight index is
                        // 24 - 7 - 1 = 16.
                        position = (y + y_pos) * stride + (x_pos + j1) * ByteCount;

                        // The check position >= row start keeps columns left of x=0 from wrapping
                        // into the previous row, and x_pos + j1 < width those past the right edge
                        // from wrapping into the next row.
                        if (position >= 0 && position >= (y + y_pos) * stride && x_pos + j1 < width && position <= bpm_length)
                        {

                            // The neighbour's grey level uses the same luma weights as the centre
                            // pixel, so the difference is comparable.
                            greymid = 0.299 * rgbValues[position + 2]
                            + 0.587 * rgbValues[position + 1]
                            + 0.114 * rgbValues[position];

                            blurpos = blurcenter + (y * 7) + j1;

                            OldValue += ((greyValue - greymid) * blur[blurpos]);

                        }
                    }

                    OldValue = OldValue / (sharp_quad - 1);

                    // A positive average means the pixel is brighter than its weighted
                    // surroundings, so faktor pushes it brighter still. A negative average darkens
                    // it.
                    greymid = (greyValue + (OldValue * faktor));

                    // A black pixel has no ratio to scale by, so its channels pass through
                    // unchanged apart from clamping.
                    if (greyValue > 0)
                    {
                        double ratio = greymid / greyValue;
                        B_Value = (int)(B_Value * ratio);
                        G_Value = (int)(G_Value * ratio);
                        R_Value = (int)(R_Value * ratio);
                    }
                    if (B_Value > 255)
                    {
                        B_Value = 255;
                    }
                    else if (B_Value < 0)
                    {
                        B_Value = 0;
                    }
                    if (G_Value > 255)
                    {
                        G_Value = 255;
                    }


                    else if (G_Value < 0)
                    {
                        G_Value = 0;
                    }


                    if (R_Value > 255)
                    {
                        R_Value = 255;
                    }


                    else if (R_Value < 0)
                    {
                        R_Value = 0;
                    }


                    result[currentposition] = (byte)B_Value;
                    result[currentposition + 1] = (byte)G_Value;
                    result[currentposition + 2] = (byte)R_Value;
                    if (ByteCount == 4)
                        result[currentposition + 3] = (255);
                    greyValue = 0;
                    OldValue = 0d;


                }

            }

            // Bytes of result that no pixel wrote, such as row padding, are copied back as zero.
            Array.Copy(result, rgbValues, result.Length);


        }

        /// <summary>
        /// Works out tenth-of-image frame sizes, then returns for every value of noise without
        /// changing any state.
        /// </summary>
        private void FrameTest(ImageClass1 obj)
        {
            int height, width, frameheight, framewidth;

            height = obj.Height;
            width = obj.Width;


            frameheight = height / 10;
            framewidth = width / 10;


            int border = noise;

            if (border == 3)
            {
                return;
            }
            else if (border == 4)
            {
                return;
            }
            else if (border == 5)
            {
                return;
            }
        }

        /// <summary>
        /// Its only effect is to hand the stored Bitmap to the image object through setImage.
        /// </summary>
        private void customNoiseFilter(ImageClass1 obj)
        {
            int height, width, frameheight, framewidth;


            height = obj.Height;
            width = obj.Width;

            frameheight = height / 10;
            framewidth = width / 10;


            int border = noise;

            obj.setImage(this.bmp);
        }


        /// <summary>
        /// Maps a channel value from 0 to 255 onto the range 0 to 1 for the blend formulas.
        /// </summary>
        public static double normalize(int col)
        {
            return ((double)col) / 255;
        }

        //linear burn blending mode
        public static int linearBurn(int top, int bottom)
        {
            // Linear burn: the sum minus 255, floored at 0. For example, 100 and 200 give 45,
            // while 100 and 100 give 0.
            if (top + bottom < 255)
            {
                return 0;
            }
            else
            {
                return top + bottom - 255;
            }
        }

        //add image layer
        public static int add(int top, int bottom)
        {
            // Sum of the two channels, capped at 255.
            if (top + bottom > 255)
            {
                return 255;
            }
            else
            {
                return top + bottom;
            }
        }

        //linear dodge blending mode
        public static int linearDodge(int top, int bottom)
        {
            return add(top, bottom);
        }

        //overlay blending mode
        public static int overlay(int top, int bottom)
        {
            // Bottom at or above 128 uses the screen half and below 128 uses the multiply half.
            // For example, top 200 over bottom 100 gives 2*200*100/255 = 156, and top 100 over
            // bottom 200 gives about 188.
            if (bottom >= 128)
            {
                return (int)(255 * (1 - 2 * (1 - normalize(top)) * (1 - normalize(bottom))));
            }
            else
            {
                return 2 * top * bottom / 255;
            }
        }

        //linear light belnding mode
        public static int linearLight(int top, int bottom)
        {
            // Top below 128 burns with twice its value, and top at or above 128 dodges with twice
            // its excess over 128. For example, top 64 and bottom 100 give linearBurn(128, 100) =
            // 0, and top 192 and bottom 100 give add(128, 100) = 228.
            if (top < 128)
            {
                return linearBurn(2 * top, bottom);
            }
            else
            {
                return linearDodge(2 * (top - 128), bottom);
            }
        }

        //invert color
        public static int invertCol(int col)
        {
            return 255 - col;
        }

        //image oberhalb

        public int[,] ImageValueGrey(ImageClass1 obj)
        {
            int height, width, ByteCount, stride, currentposition = 0;
            int tmp;

            height = obj.Height;
            width = obj.Width;


            int[,] greyImage = new int[width, height];

            ByteCount = Depth / 8;       // number of bytes per pixel
            stride = FilterClass.stride;

            int bpm_length = rgbValues.Length - ByteCount;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    currentposition = (y * (stride) + x * (ByteCount));
                    if (currentposition <= bpm_length)
                    {

                        tmp = (int)(0.299 * rgbValues[currentposition + 2] + 0.587 * rgbValues[currentposition + 1] + 0.114 * rgbValues[currentposition]);
                        greyImage[x, y] = invertCol(tmp);
                    }
                }

            }
            return greyImage;

        }
        //Unscharf maskieren


        public int[,] UnsharpGreyImage(int[,] GreyArray)
        {
            int xLength = GreyArray.GetLength(0);
            int yLength = GreyArray.GetLength(1);

            int[,] GreyArrayEnd = new int[xLength, yLength];
            double tmp_value = 0;

            int bpos = 0;

            double[,] factor = new double[,]{{ 0.118, 0.11 , 0.118 },
                                           { 0.11 , 0.088, 0.11  },
                                           { 0.118, 0.11 , 0.118 }};

            for (int count = 0; count < 5; count++)
            {
                // The loops stop one short of the last row and column, so those cells of
                // GreyArrayEnd stay 0.
                for (int y = 0; y < yLength - 1; y++)
                {
                    for (int x = 0; x < xLength - 1; x++)
                    {
                        if (y - 1 > 0 && x - 1 > 0)
                        {
                            tmp_value += GreyArray[x - 1, y - 1] * factor[0, 0];
                            bpos++;
                        }
                        if (y - 1 > 0)
                        {
                            tmp_value += GreyArray[x, y - 1] * factor[0, 1];
                            bpos++;
                        }
                        if (y - 1 > 0 && x + 1 < xLength)
                        {
                            tmp_value += GreyArray[x + 1, y - 1] * factor[0, 2];
                            bpos++;
                        }

                        if (x - 1 > 0)
                        {
                            tmp_value += GreyArray[x - 1, y] * factor[1, 0];
                            bpos++;
                        }
                        if (x >= 0)
                        {
                            tmp_value += GreyArray[x, y] * factor[1, 1];
                            bpos++;
                        }
                        if (x + 1 < xLength)
                        {
                            tmp_value += GreyArray[x + 1, y] * factor[1, 2];
                            bpos++;
                        }

                        if (y + 1 < yLength && x - 1 > 0)
                        {
                            tmp_value += GreyArray[x - 1, y + 1] * factor[2, 0];
                            bpos++;
                        }
                        if (y + 1 < yLength)
                        {
                            tmp_value += GreyArray[x, y + 1] * factor[2, 1];
                            bpos++;
                        }
                        if (y + 1 < yLength && x + 1 < xLength)
                        {
                            tmp_value += GreyArray[x + 1, y + 1] * factor[2, 2];
                            bpos++;
                        }

                        tmp_value = (tmp_value > 255) ? 255 : (tmp_value < 0) ? 0 : tmp_value;

                        GreyArrayEnd[x, y] = (int)tmp_value;
                        tmp_value = 0;
                        bpos = 0;
                    }
                }
                Array.Copy(GreyArrayEnd, GreyArray, GreyArray.Length);
            }
            return GreyArrayEnd;
        }

        //Blending two colors

        public int MixTwoColor(int color1, int color2, int percent)
        {
            float re = 0;
            // Linear blend: percent 100 gives color1 and 0 gives color2. The product is divided as
            // an integer before the float assignment, so for example 200, 100 and 30 give 100 +
            // 3000/100 = 130. Only the upper limit is clamped.
            re = color2 + ((color1 - color2) * percent / 100);
            if ((int)re <= 255)
                return (int)re;
            else
                return 255;
        }

        //hdrify
        private void HDRFake(ImageClass1 obj)
        {
            int height, width, ByteCount;
            int maximum, stride, rel = 0;
            int R_Val = 0, G_Val = 0, B_Val = 0;
            int[] rgb = new int[3];


            byte[] result = new byte[rgbValues.Length];
            int[,] re;


            height = obj.Height;
            width = obj.Width;

            ByteCount = Depth / 8;       // number of bytes per pixel
            stride = FilterClass.stride;
            maximum = width * height;

            int bpm_length = rgbValues.Length - ByteCount;



            // re is indexed [x, y], matching the x_pos and y_pos worked out from t below.
            re = ImageValueGrey(obj);


            re = overlayContrast(re, 20);
            re = UnsharpGreyImage(re);

            for (int t = 0; t <= maximum; t++)
            {

                int x_pos = t % width;
                int y_pos = t / width;

                rel = (y_pos * stride) + (x_pos * ByteCount);



                if (rel <= bpm_length)
                {

                    B_Val = rgbValues[rel];
                    G_Val = rgbValues[rel + 1];
                    R_Val = rgbValues[rel + 2];



                    rgb[0] = overlay(re[x_pos, y_pos], R_Val);
                    rgb[1] = overlay(re[x_pos, y_pos], G_Val);
                    rgb[2] = overlay(re[x_pos, y_pos], B_Val);

                    rgb[0] = MixTwoColor(overlay(re[x_pos, y_pos], rgb[0]), R_Val, mixOverlay);
                    rgb[1] = MixTwoColor(overlay(re[x_pos, y_pos], rgb[1]), G_Val, mixOverlay);
                    rgb[2] = MixTwoColor(overlay(re[x_pos, y_pos], rgb[2]), B_Val, mixOverlay);

                    rgb[0] = MixTwoColor(linearLight(R_Val, rgb[0]), R_Val, mixLinear);
                    rgb[1] = MixTwoColor(linearLight(G_Val, rgb[1]), G_Val, mixLinear);
                    rgb[2] = MixTwoColor(linearLight(B_Val, rgb[2]), B_Val, mixLinear);

                    // rgb holds red, green and blue, and the bytes are in blue, green, red order.
                    result[rel + 2] = (byte)rgb[0];
                    result[rel + 1] = (byte)rgb[1];
                    result[rel ] = (byte)rgb[2];
                    if (ByteCount == 4)
                        result[rel + 3] = 255;



                }
            }
            Array.Copy(result, this.rgbValues, result.Length);

        }

        #endregion Private Methods

        #region NoiseFilter
        /// <summary>
        /// Bilateral smoothing applied to each channel separately. Each neighbour in the kernel is
        /// weighted by spatialFunc for its offset times colorFunc for how far its value lies from
        /// the centre value, and the new value is the weighted mean. Close, similar neighbours
        /// count most, so noise is averaged out while strong edges stay. Results go into a separate
        /// buffer so every pixel is computed from the original values.
        /// </summary>
        private void NoiseFilter(ImageClass1 obj)
        {
            int height = obj.Height;
            int width = obj.Width;


            byte[] result = new byte[rgbValues.Length];
            int ByteCount = Depth / 8;       // number of bytes per pixel
            int stride = FilterClass.stride;
            int current_position = 0;
            int other_position = 0;

            int r_value, g_value, b_value, val_r, val_g, val_b;


            Rectangle iRect;

            Rectangle kRect;

            // Create a rectangle to represent our image and a rectangle to represent our kernel
            iRect = new Rectangle(0, 0, width, height);        
            kRect = new Rectangle(0, 0, kernelSize, kernelSize);
            // Half the kernel width, so the window runs from x - offset to x + offset. For
            // example, kernelSize 9 gives offset 4.
            int offset = kernelSize / 2;

            int bpm_length = rgbValues.Length - ByteCount;
            // Loop through pixels in the image
            for (int y = iRect.Top; y <= iRect.Bottom; y++)
            {
                int y1 = y - offset;
                for (int x = iRect.Left; x <= iRect.Right; x++)
                {
                    current_position = y * stride + x * ByteCount;
                    double fFalloffB = 0;
                    double fFalloffG = 0;
                    double fFalloffR = 0;
                    double fColorSumB = 0;
                    double fColorSumG = 0;
                    double fColorSumR = 0;
                    double fGaussianSumB = 0;
                    double fGaussianSumG = 0;
                    double fGaussianSumR = 0;

                    // Positions past the last full pixel are skipped, including the extra row and
                    // column that the inclusive loop bounds reach.
                    if (current_position <= bpm_length)
                    {
                        // Grab the center pixel color
                        b_value = rgbValues[current_position];
                        g_value = rgbValues[current_position + 1];
                        r_value = rgbValues[current_position + 2];
                        int x1 = x - offset;
                        // Loop through values in the convolution mask
                        for (int i = kRect.Height; i != 0; )
                        {
                            --i;
                            for (int j = kRect.Width; j != 0; )
                            {
                                --j;
                                // Determine if we are inside the image bounds
                                if (((y1 + i) >= iRect.Top) && ((y1 + i) < iRect.Bottom) && ((x1 + j) >= iRect.Left) && ((x1 + j) < iRect.Right))
                                {
                                    // Grab the pixel color at the appropriate location
                                    other_position = (y1 + i) * stride + (x1 + j) * ByteCount;

                                    if (other_position <= bpm_length)
                                    {
                                        val_b = rgbValues[other_position];
                                        val_g = rgbValues[other_position + 1];
                                        val_r = rgbValues[other_position + 2];
                                        fFalloffB = spatialFunc[j, i] * colorFunc[val_b, b_value];
                                        fFalloffG = spatialFunc[j, i] * colorFunc[val_g, g_value];
                                        fFalloffR = spatialFunc[j, i] * colorFunc[val_r, r_value];
                                        // Increment the sums
                                        fGaussianSumB += fFalloffB;
                                        fGaussianSumG += fFalloffG;
                                        fGaussianSumR += fFalloffR;

                                        fColorSumB += fFalloffB * val_b;
                                        fColorSumG += fFalloffG * val_g;
                                        fColorSumR += fFalloffR * val_r;
                                    }
                                }
                            }
                        }

                        // Finally calculate the new pixel color
                        result[current_position] = (byte)(fColorSumB / fGaussianSumB);
                        result[current_position + 1] = (byte)(fColorSumG / fGaussianSumG);
                        result[current_position + 2] = (byte)(fColorSumR / fGaussianSumR);

                        if (ByteCount == 4)
                            result[current_position + 3] = 255;
                    }
                }
            }
            Array.Copy(result, this.rgbValues, result.Length);
        }
        #endregion

        #region SomeCalculation

        /// <summary>
        /// Picks a representative colour from a group. For each colour it counts the later entries
        /// within maxDiff of it, and the first colour with the highest count wins. Up to that many
        /// colours near the winner are then collected, sorted by packed ARGB value, and the middle
        /// one is returned. Higher noise levels allow a wider tolerance.
        /// </summary>
        public Color MostUsedColor(Color[] ColorArray)
        {
            Color m = Color.Empty;
            Color tmpM = Color.Empty;
            Color First = Color.Empty;
            Color Second = Color.Empty;
            int curOccar = 0;                       //current Occurence
            int Occar = 0;                          //last used Occurence
            int maxDiff;
            maxDiff = 0;
            if (noise == 3)
            {
                maxDiff = 30;
            }
            else if (noise == 4)
            {
                maxDiff = 20;
            }
            else if (noise == 5)
            {
                maxDiff = 12;
            }
            else if (noise == 6)
            {
                maxDiff = 10;
            }
            else
                maxDiff = 5;

            for (int i = 0; i < ColorArray.Length; i++)
            {
                curOccar = 0;
                First = ColorArray[i];
                for (int j = i + 1; j < ColorArray.Length; j++)
                {
                    Second = ColorArray[j];
                    if (ColorDistance(First, Second) <= maxDiff)
                    {
                        curOccar++;
                        // Strictly greater, so on a tie the earlier colour keeps the win.
                        if (curOccar > Occar)
                        {
                            Occar = curOccar;
                            tmpM = First;
                        }
                    }
                }
            }
            // If no two colours are within maxDiff, every colour stands alone and the first wins.
            if (Occar == 0)
                return ColorArray[0];
            // Occar counts neighbours after the winner, not the winner itself, so arrpos < Occar
            // caps the collection at that size even though more colours may match.
            int[] colorDif = new int[Occar];
            int arrpos = 0;
            for (int i = 0; i < ColorArray.Length; i++)
            {
                if (ColorDistance(tmpM, ColorArray[i]) <= maxDiff && arrpos < Occar)
                {
                    colorDif[arrpos] = ColorArray[i].ToArgb();
                    arrpos++;
                }
            }

            // Sorting packed ARGB integers orders by alpha, then red, green and blue, so the
            // median follows that order rather than each channel separately.
            Array.Sort(colorDif);

            m = Color.FromArgb(colorDif[colorDif.Length / 2]);

            return m;
        }

        /// <summary>
        /// Straight-line RGB distance, cut down to an int. For example, (0,0,0) and (3,4,0) are 5
        /// apart.
        /// </summary>
        public static int ColorDistance(Color color1, Color color2)
        {
            return (int)Math.Sqrt((color1.R - color2.R) * (color1.R - color2.R) + (color1.G - color2.G) * (color1.G - color2.G) + (color1.B - color2.B) * (color1.B - color2.B));
        }

        private void InitSpatialFunc()
        {
            // The table is reallocated only when the kernel size changes; otherwise the existing
            // array is refilled.
            if (spatialFunc == null || spatialFunc.Length != (kernelSize * kernelSize))
            {
                spatialFunc = new double[kernelSize, kernelSize];
            }

            int offset = kernelSize / 2;

            for (int y = 0; y < kernelSize; y++)
            {
                int y1 = y - offset;
                int y1q = y1 * y1;
                for (int x = 0; x < kernelSize; x++)
                {
                    int x1 = x - offset;
                    int x1q = x1 * x1;
                    // Works out to exp(-0.5 * (squared distance / spatialFactor)^(spatialPower /
                    // 2)), which for the default power of 2 is exp(-0.5 * d² / spatialFactor). For
                    // example, the corner of a 9-wide kernel has d² 32, and with spatialFactor 8
                    // that gives exp(-2), about 0.135.
                    spatialFunc[y, x] = System.Math.Exp(-0.5 * System.Math.Pow(System.Math.Sqrt((y1q + x1q) / spatialFactor), spatialPower));
                }
            }
        }

        private void InitColorFunc()
        {
            // Allocated once at 256 by 256 and refilled on every call, because colorFactor may
            // have changed.
            if (colorFunc == null)
            {
                colorFunc = new double[colorsCount, colorsCount];
            }

            for (int i = 0; i < colorsCount; i++)
            {
                for (int j = 0; j < colorsCount; j++)
                {
                    // For example, with colorFactor 2 and a difference of 8: (8/2)^0.5 = 2, so the
                    // weight is exp(-1), about 0.37. Equal values always get weight 1.
                    colorFunc[i, j] = System.Math.Exp(-0.5 * System.Math.Pow(System.Math.Abs(i - j) / colorFactor, colorPower));
                }
            }
        }

        /// <summary>
        /// Noise levels 3 to 6 pick larger kernels with wider spatial and colour factors, so higher
        /// levels smooth harder. Any other value uses a 9-wide kernel. Both tables are rebuilt
        /// afterwards, so this must run before NoiseFilter.
        /// </summary>
        private void InitNoiseFilter()
        {
            // filter information
            if (noise == 3)
            {
                kernelSize = 7;
                colorFactor = 1;
                spatialFactor = 3;
            }
            else if (noise == 4)
            {
                kernelSize = 9;
                colorFactor = 2;
                spatialFactor = 8;
            }
            else if (noise == 5)
            {
                kernelSize = 13;
                colorFactor = 4;
                spatialFactor = 20;
            }
            else if (noise == 6)
            {
                kernelSize = 15;
                colorFactor = 10;
                spatialFactor = 70;
            }
            else
            {
                kernelSize = 9;
                colorFactor = 2;
                spatialFactor = 4;
            }

            // initialize functions
            InitSpatialFunc();
            InitColorFunc();
        }
        #endregion
    }
}
