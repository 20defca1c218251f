// Stands in for Xbim.Presentation.LayerStyling (xBIM WPF viewer's layer stylers): the comparison
// colour states of DrawingControl3D.SpecialLabels and the default surface styler.
namespace Xbim.Presentation.LayerStyling
{
    public enum LayerStylerState
    {
        Blue,
        Yellow,
        Green,
        Black
    }

    /// <summary>
    /// Styles every shape by its surface colour; the stand-in viewer draws no shapes.
    /// </summary>
    public class SurfaceLayerStyler
    {
    }
}
