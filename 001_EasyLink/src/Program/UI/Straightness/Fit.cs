/*
 * Choices for fitting or centering straightness values, either overall or for the vertical and
 * horizontal directions.
 */
namespace EasyLink.Program.UI.Straightness
{
    public enum Fit
    {
        Raw,
        Negative,
        Positive,
        AverageCentered,
        ZeroCentered,
        VerticalNegative,
        VerticalPositive,
        VerticalTotal,
        HorizontalNegative,
        HorizontalPositive,
        HorizontalTotal
    }

}
