/*
 * Formats byte counts as readable sizes such as "1.50kB" when String.Format is given this provider
 * and a format beginning with "fs". GetFormat hands back the instance as the formatter, and Format
 * then runs once per placeholder. App is an empty partial class.
 */
using System;
using System.Windows;

namespace SimPad_Audio_Editor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }

    /// <summary>
    /// Use as String.Format(new FileSizeFormatProvider(), "{0:fs1}", bytes). Any other format, or
    /// any argument that is not a number, falls through to ordinary formatting.
    /// </summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private const string fileSizeFormat = "fs";
        private const decimal OneKiloByte = 1024M;
        private const decimal OneMegaByte = OneKiloByte * 1024M;
        private const decimal OneGigaByte = OneMegaByte * 1024M;

        #region IFormatProvider Members

        public object GetFormat(Type formatType)
        {

            if (formatType == typeof(ICustomFormatter)) return this;
            return null;
        }

        #endregion

        #region ICustomFormatter Members

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format == null || !format.StartsWith(fileSizeFormat))
            {
                return defaultFormat(format, arg, formatProvider);
            }

            // Strings pass through unchanged rather than being parsed as numbers by
            // Convert.ToDecimal.
            if (arg is string)
            {
                return defaultFormat(format, arg, formatProvider);
            }

            decimal size;

            try
            {
                size = Convert.ToDecimal(arg);
            }
            catch (System.InvalidCastException)
            {
                return defaultFormat(format, arg, formatProvider);
            }

            string suffix;
            // The comparisons are strict, so exactly 1024 stays in bytes: "fs" gives "1,024.00 B",
            // while 1536 gives "1.50kB".
            if (size > OneGigaByte)
            {
                size /= OneGigaByte;
                suffix = "GB";
            }
            else if (size > OneMegaByte)
            {
                size /= OneMegaByte;
                suffix = "MB";
            }
            else if (size > OneKiloByte)
            {
                size /= OneKiloByte;
                suffix = "kB";
            }
            else
            {
                suffix = " B";
            }

            // Digits after "fs" set the decimal places: "fs1" gives N1 and 1536 prints "1.5kB". A
            // bare "fs" uses two places.
            string precision = format.Substring(fileSizeFormat.Length);
            if (String.IsNullOrEmpty(precision)) precision = "2";
            return String.Format("{0:N" + precision + "}{1}", size, suffix);

        }

        private static string defaultFormat(string format, object arg, IFormatProvider formatProvider)
        {
            // IFormattable values keep the caller's format and provider. Other values use
            // ToString, and null becomes an empty string.
            IFormattable formattableArg = arg as IFormattable;
            if (formattableArg != null)
            {
                return formattableArg.ToString(format, formatProvider);
            }
            return arg == null ? String.Empty : arg.ToString();
        }

        #endregion
    }

}
