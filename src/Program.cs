/*
 * Command-line entry that loads the input image and applies setting=value pairs to the matching
 * public FilterClass properties. It then runs startFilter and StopFilter on the same bitmap and
 * saves it to the output path. It returns 1 on too few arguments, an unknown or value-less
 * setting, or a zero from startFilter.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace Picture_Improve_Filter_6
{
    class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Picture_Improve_Filter_6.exe <input image> <output image> [setting=value ...]");
                return 1;
            }

            Bitmap bmp = new Bitmap(args[0]);
            FilterClass filter = new FilterClass();
            filter.SetImage(bmp);

            for (int i = 2; i < args.Length; i++)
            {
                // Splitting into at most two parts keeps any later '=' inside the value.
                string[] setting = args[i].Split(new char[] { '=' }, 2);
                PropertyInfo property = typeof(FilterClass).GetProperty(setting[0], BindingFlags.Public | BindingFlags.Instance);
                if (property == null || setting.Length < 2)
                {
                    Console.Error.WriteLine("unknown setting: " + args[i]);
                    return 1;
                }
                property.SetValue(filter, Convert.ChangeType(setting[1], property.PropertyType, CultureInfo.InvariantCulture));
            }

            ImageClass1 image = new ImageClass1();
            image.setImage(bmp);
            if (filter.startFilter(image) == 0)
            {
                Console.Error.WriteLine("the bits could not be locked");
                return 1;
            }
            filter.StopFilter(image);

            // RawFormat keeps the input's file format, whatever the output name says.
            bmp.Save(args[1], bmp.RawFormat);
            return 0;
        }
    }
}
