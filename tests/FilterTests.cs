/*
 * Runs the filters end to end on small generated bitmaps and checks exact or bounded pixel
 * results, plus the command-line entry and the static helpers. Each test builds an image with
 * MakeImage and sets FilterClass properties through Filter, which drives FilterClass and
 * ImageClass1 in Program's order. It then reads pixels back with GetPixel, Row or
 * AssertEveryPixel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Picture_Improve_Filter_6;
using Xunit;

namespace Picture_Improve_Filter_6.Tests
{
    // One class, so that the tests run one after another: FilterClass.stride is static.
    public class FilterTests
    {
        static Bitmap MakeImage(int width, int height, PixelFormat format, Func<int, int, Color> pixel)
        {
            Bitmap bmp = new Bitmap(width, height, format);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bmp.SetPixel(x, y, pixel(x, y));
            return bmp;
        }

        // Joins FilterClass and ImageClass1 as Program does.
        static Bitmap Filter(Bitmap bmp, Action<FilterClass> settings)
        {
            FilterClass filter = new FilterClass();
            filter.SetImage(bmp);
            settings(filter);
            ImageClass1 image = new ImageClass1();
            image.setImage(bmp);
            // A return of 1 means the bitmap was locked; the filtered pixels end up in the same
            // bitmap, which is returned.
            Assert.Equal(1, filter.startFilter(image));
            filter.StopFilter(image);
            return bmp;
        }

        static int[] Row(Bitmap bmp, int y)
        {
            // Only the red channel is read, which is enough for the grey images it is used on.
            return Enumerable.Range(0, bmp.Width).Select(x => (int)bmp.GetPixel(x, y).R).ToArray();
        }

        static void AssertEveryPixel(Color expected, Bitmap bmp)
        {
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    Assert.Equal(expected.ToArgb(), bmp.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void Brightness_AddsToEveryChannelOfEveryPixel()
        {
            // With bright=40 each channel rises by 51 here, so 200, 180, 100 become 251, 231, 151;
            // in the one-pixel case 230 clips to 255.
            AssertEveryPixel(Color.FromArgb(251, 231, 151), Filter(MakeImage(6, 4, PixelFormat.Format32bppArgb, (x, y) => Color.FromArgb(200, 180, 100)), f => f.bright = 40));

            Assert.Equal(255, Filter(MakeImage(1, 1, PixelFormat.Format32bppArgb, (x, y) => Color.FromArgb(230, 0, 0)), f => f.bright = 40).GetPixel(0, 0).R);
        }

        [Fact]
        public void Contrast_StretchesAroundMidGrey()
        {
            // cont=20 leaves 128 in place, pushes 200 up to 215 and pulls 50 down to 33.
            AssertEveryPixel(Color.FromArgb(215, 33, 128), Filter(MakeImage(5, 3, PixelFormat.Format24bppRgb, (x, y) => Color.FromArgb(200, 50, 128)), f => f.cont = 20));
        }

        [Fact]
        public void NoiseFilter_SmoothsEachHalfAndKeepsTheEdge()
        {
            Random random = new Random(1);
            Bitmap bmp = MakeImage(10, 6, PixelFormat.Format24bppRgb, (x, y) =>
            {
                // The seeded random varies the left half around 60 and the right half around 180,
                // by up to 12 each.
                int v = (x < 5 ? 60 : 180) + random.Next(-12, 13);
                return Color.FromArgb(v, v, v);
            });
            Func<Bitmap, int, int[]> half = (b, start) => Enumerable.Range(0, 6).SelectMany(y => Row(b, y).Skip(start).Take(5)).ToArray();
            int darkBefore = half(bmp, 0).Max() - half(bmp, 0).Min();
            int lightBefore = half(bmp, 5).Max() - half(bmp, 5).Min();

            Filter(bmp, f => f.noise = 3);

            Assert.True(half(bmp, 0).Max() - half(bmp, 0).Min() < darkBefore);
            Assert.True(half(bmp, 5).Max() - half(bmp, 5).Min() < lightBefore);
            // The halves must stay apart, so smoothing does not blur across the edge at x = 5.
            Assert.True(half(bmp, 0).Max() < 80 && half(bmp, 5).Min() > 160);
        }

        [Fact]
        public void Sharpen_RaisesTheEdgeAndLeavesFlatPartsAndBorders()
        {
            Func<int, int, Color> edge = (x, y) => x < 3 ? Color.FromArgb(60, 60, 60) : Color.FromArgb(180, 180, 180);

            Bitmap bmp = Filter(MakeImage(7, 4, PixelFormat.Format24bppRgb, edge), f => { f.sharp = 3; f.faktor = 1; });
            // Row 1 is inside the image; the pixels beside the edge overshoot, 60 to 21 and 180 to
            // 218, while flat pixels and the border columns keep their values.
            Assert.Equal(new[] { 60, 60, 21, 218, 180, 180, 180 }, Row(bmp, 1));

            bmp = Filter(MakeImage(7, 4, PixelFormat.Format24bppRgb, edge), f => { f.sharp = 3; f.faktor = 2; });
            // A larger faktor drives the dark side of the edge down to 0.
            Assert.Equal(0, bmp.GetPixel(2, 1).R);
        }

        [Fact]
        public void HDRFake_DarkensDarkAndLightensLightGrey()
        {
            Func<int, Action<FilterClass>> hdr = linear => f => { f.hdrFac = 1; f.mixOverlay = 50; f.mixLinear = linear; };

            // With both mixes at 50, grey 50 drops to 25 and grey 200 rises to 227; with mixLinear
            // 0, grey 200 stays 200. The centre pixel is read, away from the border.
            Assert.Equal(25, Filter(MakeImage(16, 16, PixelFormat.Format24bppRgb, (x, y) => Color.FromArgb(50, 50, 50)), hdr(50)).GetPixel(8, 8).R);
            Assert.Equal(227, Filter(MakeImage(16, 16, PixelFormat.Format24bppRgb, (x, y) => Color.FromArgb(200, 200, 200)), hdr(50)).GetPixel(8, 8).R);
            Assert.Equal(200, Filter(MakeImage(16, 16, PixelFormat.Format24bppRgb, (x, y) => Color.FromArgb(200, 200, 200)), hdr(0)).GetPixel(8, 8).R);
        }

        [Fact]
        public void GaussianFilter_ShapesTheLumaTowardMeanAndSigma()
        {
            // A grey ramp from 0 to 186; x = 32 gives 32 * 186 / 63 = 94.
            Bitmap bmp = MakeImage(64, 16, PixelFormat.Format24bppRgb, (x, y) => Color.FromArgb(x * 186 / 63, x * 186 / 63, x * 186 / 63));
            // An off-grey pixel that the last assert expects to come through unchanged.
            bmp.SetPixel(0, 0, Color.FromArgb(0, 0, 8));

            Filter(bmp, f => { f.usegauss = true; f.mean = 128; f.sigma = 40; });

            // BT.601 luma over all 1024 pixels.
            double[] luma = Enumerable.Range(0, 16).SelectMany(y => Enumerable.Range(0, 64).Select(x => bmp.GetPixel(x, y))).Select(c => 0.299 * c.R + 0.587 * c.G + 0.114 * c.B).ToArray();
            double mean = luma.Average();
            double sigma = Math.Sqrt(luma.Select(l => (l - mean) * (l - mean)).Average());
            // Both must land within 4 of the requested mean 128 and sigma 40.
            Assert.InRange(mean, 124, 132);
            Assert.InRange(sigma, 36, 44);
            Assert.Equal(bmp.GetPixel(63, 14).ToArgb(), bmp.GetPixel(63, 15).ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 8).ToArgb(), bmp.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void Start_WritesTheFilteredImageAndRejectsBadArguments()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string input = Path.Combine(folder, "in.png");
            string output = Path.Combine(folder, "out.png");
            MakeImage(5, 3, PixelFormat.Format24bppRgb, (x, y) => Color.FromArgb(10 * x, 100, 230)).Save(input, ImageFormat.Png);

            Assert.Equal(0, Program.Main(new[] { input, output, "bright=40" }));
            using (Bitmap result = new Bitmap(output))
            {
                // Pixel (4, 2) starts as 40, 100, 230; bright=40 adds 51 and clips blue to 255.
                Assert.Equal(Color.FromArgb(91, 151, 255).ToArgb(), result.GetPixel(4, 2).ToArgb());
            }

            // Too few arguments and a name that is not a FilterClass property both give exit code
            // 1.
            Assert.Equal(1, Program.Main(new[] { input }));
            Assert.Equal(1, Program.Main(new[] { input, output, "shine=3" }));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StartFilter_WithoutBitmap_ReturnsZero()
        {
            Assert.Equal(0, new FilterClass().startFilter(new ImageClass1()));
        }

        [Fact]
        public void Helpers_ConvertColoursAndBlend()
        {
            double hue, saturation, value;
            FilterClass.ColorToHSV(Color.FromArgb(200, 100, 50), out hue, out saturation, out value);
            Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), FilterClass.ColorFromHSV(hue, saturation, value).ToArgb());

            Assert.Equal(156, FilterClass.overlay(200, 100));
            Assert.Equal(244, FilterClass.linearLight(200, 100));
        }

        [Fact]
        public void MostUsedColor_PicksTheLargestGroupOfSimilarColours()
        {
            FilterClass filter = new FilterClass();

            Color[] colours = { Color.Blue, Color.FromArgb(200, 10, 10), Color.Green, Color.FromArgb(202, 10, 10), Color.FromArgb(204, 10, 10) };
            // The three near reds differ by at most 4 in red and form the largest group; the
            // expected result is 202, 10, 10.
            Assert.Equal(Color.FromArgb(202, 10, 10).ToArgb(), filter.MostUsedColor(colours).ToArgb());

            // With no two colours alike, the first one, red, is expected.
            Assert.Equal(Color.Red.ToArgb(), filter.MostUsedColor(new[] { Color.Red, Color.Green, Color.Blue }).ToArgb());
        }
    }
}
