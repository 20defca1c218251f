// ReSharper disable InconsistentNaming

namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// Pairs an AreaCalculationInclusion value with a display name; the constructor sets both, and
    /// both stay writable afterwards.
    /// </summary>
    public class AreaCalculationInclusionOption
    {
        public AreaCalculationInclusion Type { get; set; }

        public string Name { get; set; }

        public AreaCalculationInclusionOption(AreaCalculationInclusion type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
