// ReSharper disable InconsistentNaming

namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// Pairs an AreaCalculationType value with a display name; the constructor sets both, and both
    /// stay writable afterwards.
    /// </summary>
    public class AreaCalculationTypeOption
    {
        public AreaCalculationType Type { get; set; }

        public string Name { get; set; }

        public AreaCalculationTypeOption(AreaCalculationType type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
