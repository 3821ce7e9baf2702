namespace PlateStatus.Common
{
    /// <summary>
    /// A plate of Rows x Columns positions, Pitch apart, and the state of each position, row by row.
    /// A state picks its fill from Colors; a position without a state, or with one past the
    /// colors, takes the first color.
    /// </summary>
    public class PlateRenderInput
    {
        public int Rows { get; set; } = 1;
        public int Columns { get; set; } = 1;
        public double Pitch { get; set; } = 20;
        public double Radius { get; set; } = 8;
        public List<int> States { get; set; } = [];
        public List<string> Colors { get; set; } = ["#d0d0d0", "#4caf50", "#ffc107", "#f44336"];
    }

    /// <summary>
    /// The ID of a rendered plate's SVG, the drawing's center and the number of positions drawn.
    /// </summary>
    public class RenderResult
    {
        public string Id { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public int Num { get; set; }
    }
}
