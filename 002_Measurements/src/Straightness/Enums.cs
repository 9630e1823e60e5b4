/*
 * Groups the straightness enums: the best reference type, the way the reference line is set, a
 * tolerance outcome, and which axes a multipoint point shows live.
 */
namespace Measurements.Straightness
{
    public enum StraightnessBestReferenceType
    {
        Total,
        AllPositive,
        AllNegative
    }
    /// <summary>
    /// Covers no reference, a custom or point-based reference, best-fit lines, and best reference
    /// points per axis.
    /// </summary>
    public enum StraightnessReferenceMode
    {
        NoReference,
        CustomReference,
        SingleReferencePoint,
        TwoReferencePoints,
        ReferenceLineBestFitNegative,
        ReferenceLineBestFitPositive,
        ReferenceLineBestFitAroundZero,
        ReferenceLineBestFitAverage,
        BestVerticalReferencePointsTotal,
        BestVerticalReferencePointsAllNegative,
        BestVerticalReferencePointsAllPositive,
        BestHorizontalReferencePointsTotal,
        BestHorizontalReferencePointsAllNegative,
        BestHorizontalReferencePointsAllPositive
    }

    public enum ToleranceResult
    {
        /// <summary>
        /// NotSet is 0 and therefore the default, which keeps it separate from Invalid.
        /// </summary>
        NotSet,
        Within,
        Outside,
        Invalid
    }

    public enum MultiPointLiveMode
    {
        /// <summary>
        /// NotLive is 0 and therefore the default.
        /// </summary>
        NotLive,
        LiveHorizontal,
        LiveVertical,
        LiveHorizontalVertical,
    }
}
