using System;
using System.IO;
using System.Runtime.InteropServices;
using TIFFLIB;

// Writes a grayscale and an RGB gradient, 8 bits a sample, into the folder given as the one argument.
int xs = 64, ys = 48;
byte[] gray = new byte[xs * ys];
byte[] rgb = new byte[xs * ys * 3];
for (int y = 0; y < ys; ++y)
{
    for (int x = 0; x < xs; ++x)
    {
        int i = y * xs + x;
        gray[i] = (byte)(x * 255 / (xs - 1));
        rgb[i * 3] = gray[i];                           // red grows to the right
        rgb[i * 3 + 1] = (byte)(y * 255 / (ys - 1));    // green grows downwards
        rgb[i * 3 + 2] = 128;
    }
}

Save(Path.Combine(args[0], "gray.tif"), 0, gray);
Save(Path.Combine(args[0], "rgb.tif"), 1, rgb);

void Save(string path, int bColor, byte[] buf)
{
    GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
    try
    {
        new TiffWriter().SaveAsTIFF(path, bColor, xs, ys, 8, handle.AddrOfPinnedObject());
    }
    finally
    {
        handle.Free();
    }
    Console.WriteLine(path);
}
