/*
 * Tests TiffWriter.SaveAsTIFF by saving pinned byte buffers to temporary files and reading them
 * back with LibTiff.Net. Two cases check the tags and every scanline for 8-bit grayscale and
 * 16-bit RGB. A third checks that a null pixel pointer throws and leaves the file unlocked.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using Xunit;

namespace TIFFLIB.Tests
{
    public class TiffWriterTests
    {
        [Fact]
        public void SavesGrayscale8Bit()
        {
            SaveAndCheck(0, 5, 3, 8, 1, Photometric.MINISBLACK);
        }

        [Fact]
        public void SavesRgb16Bit()
        {
            // For 4 by 3 pixels with 16 bits and 3 samples, rowBytes is 4 * 2 * 3 = 24, giving a
            // 72-byte buffer.
            SaveAndCheck(1, 4, 3, 16, 3, Photometric.RGB);
        }

        [Fact]
        public void ReleasesFileWhenPixelBufferIsNull()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
            Assert.Throws<ArgumentNullException>(() => new TiffWriter().SaveAsTIFF(path, 0, 5, 3, 8, IntPtr.Zero));
            // Opening with FileShare.None fails if the file is missing or still held open, so this
            // shows the file was created and released despite the throw.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            File.Delete(path);
        }

        // Saves an xs by ys image whose bytes all differ through TiffWriter, then reads it back with LibTiff.
        private static void SaveAndCheck(int bColor, int xs, int ys, Int16 nDataBits, int samples, Photometric photometric)
        {
            int rowBytes = xs * (nDataBits / 8) * samples;
            byte[] buf = new byte[rowBytes * ys];
            for (int i = 0; i < buf.Length; ++i)
                buf[i] = (byte)(i + 1);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
            // Pinning stops the GC from moving buf while its address is passed; the finally block
            // releases the pin even if saving throws.
            GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            try
            {
                new TiffWriter().SaveAsTIFF(path, bColor, xs, ys, nDataBits, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }

            using (Tiff tif = Tiff.Open(path, "r"))
            {
                Assert.NotNull(tif);
                Assert.Equal(xs, tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(ys, tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
                Assert.Equal(samples, tif.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt());
                Assert.Equal(nDataBits, tif.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                Assert.Equal(photometric, (Photometric)tif.GetField(TiffTag.PHOTOMETRIC)[0].ToInt());

                byte[] row = new byte[tif.ScanlineSize()];
                // Rows must carry no padding, so each row can be compared at offset y * rowBytes.
                Assert.Equal(rowBytes, row.Length);
                for (int y = 0; y < ys; ++y)
                {
                    Assert.True(tif.ReadScanline(row, y));
                    Assert.Equal(buf.AsSpan(y * rowBytes, rowBytes).ToArray(), row);
                }
            }
            File.Delete(path);
        }
    }
}
