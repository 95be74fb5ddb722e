using StbImageWriteSharp;

/// <summary>
/// Draws the camera frame (640x480 grayscale, the layout CameraAccess reads) of a printed mark
/// carrying an equalizer ID, placed where the start's scan quad (4 x 1.8 at 10 units in front of
/// the camera) falls on the 1080x1920 screen.
/// </summary>
static class MarkImage
{
    const int Width = 640, Height = 480;

    /// <summary>The six base-5 digits of the ID, most significant first, with the check digit at index 3.</summary>
    public static int[] Columns(int id)
    {
        var digits = new int[6];
        for (int i = 5; i >= 0; i--) { digits[i] = id % 5; id /= 5; }
        var columns = new List<int>(digits);
        columns.Insert(3, digits.Sum() % 5);
        return columns.ToArray();
    }

    /// <summary>True where the mark is white, at (x, y) in 0..1 of the mark.</summary>
    public static bool White(int[] columns, double x, double y)
    {
        int c = (int)(x / 0.145865), r = (int)(y / 0.20625);
        bool inCell = c < 7 && r < 5 && x - c * 0.145865 < 0.12481172 && y - r * 0.20625 < 0.175;
        return !inCell || r == 0 || r <= columns[c];
    }

    /// <summary>Writes the frame to a new file; an inverted mark (as diet bottles print it) swaps light and dark.</summary>
    public static string Write(int[] columns, bool inverted = false, string path = null)
    {
        double f = 960 / Math.Tan(Math.PI / 6);
        double xmin = 540 - 0.2 * f, xmax = 540 + 0.2 * f, ymin = 960 - 0.09 * f, ymax = 960 + 0.09 * f;
        double markWidth = 0.98 * (xmax - xmin), markHeight = 0.3705263 * markWidth;
        double left = xmin + 0.01 * (xmax - xmin), bottom = ymin + ((ymax - ymin) - markHeight) / 2;
        var pixels = new byte[Width * Height];
        for (int row = 0; row < Height; row++)
            for (int col = 0; col < Width; col++)
            {
                double x = (Height - row - 60) * 3.0 - 1.5, y = (Width - col) * 3.0 - 1.5;
                double mx = (x - left) / markWidth, my = (y - bottom) / markHeight;
                bool inside = mx >= 0 && mx < 1 && my >= 0 && my < 1;
                pixels[row * Width + col] = (byte)((inside && White(columns, mx, my)) != inverted ? 230 : 20);
            }
        path ??= Path.Combine(Directory.CreateTempSubdirectory("mark-").FullName, "mark.png");
        using var stream = File.Create(path);
        new ImageWriter().WritePng(pixels, Width, Height, ColorComponents.Grey, stream);
        return path;
    }
}
