// Stand-in for the Revit API: a colour of red, green and blue bytes, or the invalid colour.
namespace Autodesk.Revit.DB
{
    public class Color
    {
        private Color() { }

        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            IsValid = true;
        }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public bool IsValid { get; }

        public static Color InvalidColorValue => new Color();
    }
}
