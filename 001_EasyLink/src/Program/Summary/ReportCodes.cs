namespace EasyLink.Program.Summary
{
    /// <summary>
    /// Values of SummaryParser.RefMode chosen by a template code's switches (spindle, squareness).
    /// </summary>
    public static class REFERENCES
    {
        public const int DISTANCE = 0;
        public const int HORIZONTAL = 10;
        public const int VERTICAL = 20;
        public const int ANGLE = 30;
    }

    /// <summary>
    /// Values of SummaryParser.CalcMode set by the spindle, squareness and vertical shaft parsers.
    /// </summary>
    public static class CALCMODE
    {
        public const int ALL = 0;
        public const int TOTAL = 1;
    }
}

namespace EasyLink.Program.Summary.VerticalShaft
{
    /// <summary>Values of SummaryParser.RefMode in the vertical shaft report.</summary>
    public static class REFMODE
    {
        public const int NUM = 0;
        public const int ANGLE = 10;
        public const int OFFSET = 20;
        public const int SHIM = 30;
        public const int COUPLING = 40;
    }

    /// <summary>Values of SummaryParser.ChartMode as ViewDiagram reads them (2 bar, 3 line, 4 circle).</summary>
    public static class CHARTMODE
    {
        public const int BAR = 2;
        public const int LAS = 3;
        public const int CPL = 4;
    }

    /// <summary>Values of SummaryParser.MultiChart.</summary>
    public static class MULTICHART
    {
        public const int SINGLE = 0;
        public const int MULTIMEAS = 1;
    }
}
