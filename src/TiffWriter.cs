using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TIFFLIB
{
    /// <summary>
    /// Writes a little-endian TIFF with one IFD. Tags must be written in ascending tag number, and
    /// the bytes after the IFD must be written in the same order as the offsets computed here.
    /// </summary>
    public class TiffWriter
    {
        private void WriteTag(BinaryWriter w, ushort usTagNum, ushort usDataType, int dwCount, int dwValue)
        {
            w.Write(usTagNum);
            w.Write(usDataType);
            w.Write(dwCount);
            w.Write(dwValue);
        }

        public void SaveAsTIFF(string dlgFileName, int bColor, int xs, int ys, Int16 nDataBits, IntPtr pBuf)
        {
            
            // FileMode.Create overwrites any existing file.
            using FileStream stream = new FileStream(dlgFileName, FileMode.Create);
            BinaryWriter w = new BinaryWriter(stream);

            byte[] bytes = new byte[2] { (byte)'I', (byte)'I' };
	        w.Write(bytes, 0, 2);
	        w.Write((UInt16)42);			// magic number
	        w.Write((Int32)8);				// '0th IFD -- 8 is the first header byte

	        // Must equal the number of WriteTag calls below (17), because every offset after the
	        // IFD is computed from this count.
	        Int16 nTags = 17;
	        w.Write((UInt16)nTags);						// number of Tags

	        int dataOffset = 10;			// which points to the start of the 0th IFD
	        // 12 bytes per tag plus the 4-byte next-IFD pointer, so 17 tags give 208 and the data
	        // after the IFD starts at 10 + 208 = 218.
	        int HEADER_SIZE = nTags*12 + 4;

	        // SAVE THE HEADER
	        // -----------------------------------
	        // Each WriteTag takes 12 bytes to write

	        int dwExtraBytes = 0;		// additional bytes assigned to tag 273
	        // Room for the X and Y resolution RATIONALs, 8 bytes each, which precede the strip
	        // tables.
	        int dwResolutionBytes = 16;
	        int dwSamplesPerPixel = 1;		// number of channels
	        if (bColor == 1)
		        dwSamplesPerPixel = 3;

	        // 254 subfile type
	        // 0 = FULLIMAGE, 1 = REDUCEDIMAGE 2 = PAGE
	        WriteTag(w, 254, 4, 1, 0);

	        // 255 subfile type
	        WriteTag(w, 255, 3, 1, 1);

	        // 256 width
	        WriteTag(w, 256, 3, 1, xs);

	        // 257 height
	        WriteTag(w, 257, 3, 1, ys);

	        // 258 bits per pixel/per composite pixel (if multichannel)
            if (bColor == 0)
            {
                WriteTag(w, 258, 3, 1, nDataBits);
            }
            else
            {  // 24  (16,16,16)
                // Three SHORT values do not fit in the 4-byte value field, so this tag points to
                // them at offset 218.
                int dwBitsPerPixelOffset = dataOffset + HEADER_SIZE;

                WriteTag(w, 258, 3, 3, dwBitsPerPixelOffset);
                // Three 2-byte BitsPerSample values written after the IFD shift every later offset
                // by 6.
                dwExtraBytes = 6;
            }

	        // 259 compression
	        WriteTag(w, 259, 3, 1, 1);

	        // 262 PhotometricInterpretation -- set to 2 for color, 1 for grayscale
	        // first 1 refers to type of TAG
	        // second 1 refers to the datatype value of being a SHORT
	        // third 1 has to do with the count of values for byte, short, ascii types
	        // last 1 is the value (grayscale)
            if (bColor == 0)
            {
                WriteTag(w, 262, 3, 1, 1);
            }
            else
            {
                WriteTag(w, 262, 3, 1, 2);
            }

	        // 266 FillOrder
	        WriteTag(w, 266, 3, 1, 1);

	        // 273 StripOffsets -- location of strips
	        int dwStripOffsetsOffset = dataOffset + HEADER_SIZE + dwExtraBytes + dwResolutionBytes;
	        // For colour the offset table starts at 218 + 6 + 16 = 240, and the strip byte counts
	        // follow it at 240 + 4*ys.
	        int dwStripOffset = dwStripOffsetsOffset;

            if (bColor == 0)
            {
                WriteTag(w, 273, 4, 1, dwStripOffsetsOffset);
            }
            else
            {

                // One strip per row, so the count is ys and the value points to the offset table.
                WriteTag(w, 273, 4, ys, dwStripOffsetsOffset);
            }

	        // 274 Orientation
	        WriteTag(w, 274, 3, 1, 1);

	        // 277 Samples per Pixel
	        WriteTag(w, 277, 3, 1, dwSamplesPerPixel);

	        // 278 Rows per strip
	        WriteTag(w, 278, 3, 1, bColor == 1 ? 1 : ys);

	        // 279 bytes per strip
            int totalValues = xs*ys*(nDataBits/8)*dwSamplesPerPixel;
	        int dwStripByteCountsOffset = dwStripOffsetsOffset + (ys * 4);

            if (bColor == 0)
            {
                // Grayscale is a single strip, so the byte count is stored inline.
                WriteTag(w, 279, 4, 1, totalValues);
            }
            else
            {
                WriteTag(w, 279, 4, ys, dwStripByteCountsOffset);
            }

	        // 282 XResolution -- points to other values
	        int dwXResOffset = dataOffset + HEADER_SIZE + dwExtraBytes;
	        WriteTag(w, 282, 5, 1, dwXResOffset);

	        // 283 YResolution -- points to other values
	        WriteTag(w, 283, 5, 1, dwXResOffset + 8);

	        // 284 PlanarConfiguration 1 = Chunky Format, 2 = Planar Format
	        WriteTag(w, 284, 3, 1, 1);

	        // 296 ResolutionUnit 1 = None, 2 = inch, 3 = centimeter
	        WriteTag(w, 296, 3, 1, 1);

	        // next tag is blank
	        w.Write((UInt32)0);

	        // Writing these bytes here, before the resolutions, matches dwXResOffset, which adds
	        // dwExtraBytes.
	        if (bColor == 1)
	        {
		        w.Write(nDataBits);  
		        w.Write(nDataBits);
		        w.Write(nDataBits);
	        }

	        Int32 resolutionNumerator = 150;	// X and Y resolution -- points
	        Int32 resolutionDenominator = 1;
	        w.Write(resolutionNumerator);       // Numerator
	        w.Write(resolutionDenominator);			// Denominator

	        w.Write(resolutionNumerator);
	        w.Write(resolutionDenominator);

	        // Variable Strip Locations and Sizes
	        //
	        if (bColor == 1)	// we do this because we don't want to do that stuff in 8-bit Grayscale
	        {
		        int i;
		        // Pixel data begins after both ys-entry tables. Example: ys = 100 gives 240 + 800
		        // = 1040.
		        dwStripOffset += ys * 4 + ys * 4;	// skip the offset and byte count tables
		        for (i = 0; i < ys; ++i)
		        {
			        w.Write(dwStripOffset);
                    // Each row is xs * bytes per sample * 3. For example, xs = 100 at 8 bits gives
                    // 300 bytes.
                    dwStripOffset += xs * (nDataBits / 8) * dwSamplesPerPixel;	// where the strip is
		        }

		        for (i = 0; i < ys; ++i)
		        {
			        w.Write(xs * (nDataBits / 8) * dwSamplesPerPixel);	// how big the strip is
		        }
	        }
	
	        // Write Pixel Data
	        byte[] data = new byte[xs * ys * (nDataBits / 8) * dwSamplesPerPixel];
	        // pBuf must hold at least this many bytes. nDataBits / 8 is integer division, so
	        // depths below 8 give zero.
	        Marshal.Copy(pBuf, data, 0, xs * ys * (nDataBits / 8) * dwSamplesPerPixel);
	        w.Write(data, 0, totalValues);
        }
      
    }
}
