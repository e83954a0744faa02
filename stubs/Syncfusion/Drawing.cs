// Stand-in for Syncfusion.Drawing.Color (the colours StockExportService names); not Syncfusion's code.
namespace Syncfusion.Drawing
{
    /// <summary>An RGB colour.</summary>
    public readonly struct Color
    {
        private Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color DarkBlue => new(0x00, 0x00, 0x8B);

        /// <summary>"RRGGBB", as OOXML writes colours.</summary>
        internal string ToHex() => $"{R:X2}{G:X2}{B:X2}";

        internal static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length != 6 || !int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var rgb))
                return default;
            return new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
    }
}
