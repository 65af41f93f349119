/*
 * Holds a colour as three int channels and converts it to and from System.Drawing.Color and hex
 * text. Building from a Color or from hex keeps only red, green and blue and drops alpha. ToColor
 * needs every channel in the range 0 to 255.
 */
using System.Drawing;

namespace LuggageBox.BasicStructure.Entities
{
    public class RgbColorModel
    {
        public RgbColorModel() { }

        public RgbColorModel(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public RgbColorModel(Color color)
        {
            Red = color.R;
            Green = color.G;
            Blue = color.B;
        }

        public int Red { get; set; }

        public int Green { get; set; }

        public int Blue { get; set; }

        public Color ToColor()
        {
            return Color.FromArgb(Red, Green, Blue);
        }

        public string ToHex()
        {
            // Each channel becomes two uppercase hex digits, for example 255, 128, 0 gives
            // "#FF8000".
            return "#" + Red.ToString("X2") + Green.ToString("X2") + Blue.ToString("X2");
        }

        public static RgbColorModel FromHex(string hex)
        {
            // ColorTranslator.FromHtml parses the text into a Color, and the Color constructor
            // then copies its channels.
            return new RgbColorModel(ColorTranslator.FromHtml(hex));
        }
    }
}
