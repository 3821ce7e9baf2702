/*
 * Builds the SVG text of a plate from a PlateRenderInput: a background rectangle Columns × Pitch
 * wide and Rows × Pitch high, then one circle per position in row order.
 */
using System.Globalization;
using System.Net;
using System.Text;
using PlateStatus.Common;

namespace PlateStatusCore.SVGLogic
{
    /// <summary>
    /// Draws a plate as an SVG: the plate as a rounded rectangle, each position as a circle filled
    /// with its state's color.
    /// </summary>
    public class PlateStatusBuilder
    {
        private readonly PlateRenderInput input;

        public PlateStatusBuilder(PlateRenderInput input)
        {
            this.input = input;
        }

        /// <summary>
        /// With 3 columns, 2 rows and Pitch 20, the drawing is 60 × 40, centered at (30, 20), with
        /// 6 positions.
        /// </summary>
        public double Width => input.Columns * input.Pitch;
        public double Height => input.Rows * input.Pitch;
        public double CenterX => Width / 2;
        public double CenterY => Height / 2;
        public int GraphicNum => input.Rows * input.Columns;

        public string Build()
        {
            var sb = new StringBuilder();
            // Formatted with the invariant culture so decimals use a dot whatever the machine's
            // culture.
            sb.Append(Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{Width}\" height=\"{Height}\" viewBox=\"0 0 {Width} {Height}\">"));
            sb.Append(Invariant($"<rect width=\"{Width}\" height=\"{Height}\" rx=\"{input.Pitch / 4}\" fill=\"#f5f5f5\" stroke=\"#606060\"/>"));

            for (int i = 0; i < GraphicNum; i++)
            {
                // Positions past the States list get state 0; a negative state or one past Colors
                // also takes Colors[0], and the color is HTML-encoded to fit the attribute.
                int state = i < input.States.Count ? input.States[i] : 0;
                string color = WebUtility.HtmlEncode(input.Colors[state >= 0 && state < input.Colors.Count ? state : 0]);
                // Index 4 with 3 columns is column 1, row 1, so with Pitch 20 its center is (30,
                // 30).
                double cx = (i % input.Columns + 0.5) * input.Pitch;
                double cy = (i / input.Columns + 0.5) * input.Pitch;
                sb.Append(Invariant($"<circle cx=\"{cx}\" cy=\"{cy}\" r=\"{input.Radius}\" fill=\"{color}\"/>"));
            }

            return sb.Append("</svg>").ToString();
        }

        private static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
    }
}
