// Stand-in for AlohaKit's chart enums (AlohaKit.Enums.ChartEnums.LineChartStyle), named by XAML (ChartStyle="Curve").
namespace AlohaKit.Enums;

public static class ChartEnums
{
    public enum LineChartStyle
    {
        Line,
        Curve,
    }
}
