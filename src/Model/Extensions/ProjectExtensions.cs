/*
 * Maps comparison outcomes to colours for the xBIM layer styler, and reduces strings to a small
 * ASCII character set.
 */
using Evvavan.Model.Project;
using Xbim.Presentation.LayerStyling;

namespace Evvavan.Model.Extensions
{
    public static class ProjectExtensions
    {
        /// <summary>
        /// Missing is blue, Modified yellow and New green, while Unchanged and any other value fall
        /// to black.
        /// </summary>
        public static LayerStylerState ToLayerStylerState(this ComparisonResult result)
        {
            switch (result)
            {
                case ComparisonResult.Missing:
                    return LayerStylerState.Blue;

                case ComparisonResult.Modified:
                    return LayerStylerState.Yellow;

                case ComparisonResult.New:
                    return LayerStylerState.Green;

                default:
                    return LayerStylerState.Black;
            }

        }

        public static string RemoveSpecialCharacters(this string str)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in str)
            {
                // Keeps ASCII digits and letters plus '.', '_', space and '-', drops everything
                // else including accented letters, then trims. A null string throws. Example: "
                // Dům #1.ifc " becomes "Dm 1.ifc".
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString().Trim();
        }
    }
}
