/*
 * Checks that String.Format with FileSizeFormatProvider turns integer byte counts under the "fs"
 * specifier into unit-suffixed text. The constructor switches to the invariant culture and Dispose
 * restores the saved one, so each test runs under the invariant culture.
 */
using System;
using System.Globalization;
using SimPad_Audio_Editor;
using Xunit;

namespace SimPad_Audio_Editor.Tests
{
    /// <summary>
    /// Formats sizes the way Add_Click and conversionList_Drop do. The invariant culture keeps the
    /// expected text the same on every machine.
    /// </summary>
    public class FileSizeFormatProviderTests : IDisposable
    {
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public FileSizeFormatProviderTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
        }

        private static string format(string format, object arg)
        {
            return String.Format(new FileSizeFormatProvider(), format, arg);
        }

        [Fact]
        public void StepsUpOnlyAboveEachThreshold()
        {
            Assert.Equal("1,024.00 B", format("{0:fs}", 1024));
            // 1024 stays in bytes, but 1025 steps up: 1025 / 1024 ≈ 1.001, shown with two decimals
            // as "1.00kB".
            Assert.Equal("1.00kB", format("{0:fs}", 1025));
            Assert.Equal("1,024.00kB", format("{0:fs}", 1024 * 1024));
            Assert.Equal("1,024.00MB", format("{0:fs}", 1024 * 1024 * 1024));
            // 2147483647 / 1024³ ≈ 1.99999999907, which rounds to two decimals as 2.00.
            Assert.Equal("2.00GB", format("{0:fs}", 2147483647));
        }

        [Fact]
        public void DigitsAfterFsSetTheDecimals()
        {
            // 1536 / 1024 = 1.5, and "fs1" keeps one decimal.
            Assert.Equal("1.5kB", format("{0:fs1}", 1536));
        }

        [Fact]
        public void OtherFormatsAndStringsFallBack()
        {
            Assert.Equal("1,536", format("{0:N0}", 1536));
            Assert.Equal("1536", format("{0}", 1536));
            // A string argument is not treated as a size even with "fs".
            Assert.Equal("1536", format("{0:fs}", "1536"));
        }
    }
}
