/*
 * Returns an entity's IFC GlobalId as a string, or an empty string for any entity that is not an
 * IIfcObject, including other IIfcRoot kinds such as relationships.
 */
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Extensions
{
    public static class IfcExtensions
    {
        public static string GetGlobalId(this IPersistEntity entity)
        {
            if (entity is IIfcObject ifcObject)
            {
                return ifcObject.GlobalId.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
