namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// One row of the area calculation: an element's name, its area and whether it is included,
    /// excluded or subtracted.
    /// </summary>
    public class AreaCalculationItem
    {
        public string Name { get; set; }

        public double Area { get; set; }

        public AreaCalculationInclusion Inclusion { get; set; } = AreaCalculationInclusion.Include;
    }
}
