/*
 * Works out one area figure for an IFC product by trying sources in turn: area quantities,
 * area-named single-value properties, a width-by-height pair, and finally the product's
 * triangulated geometry. GetArea keeps one geometry context and one length-unit factor for the
 * last model it was given, and rebuilds both when a different model arrives. Any exception while
 * computing is logged and yields 0, and a non-zero result is rounded to two decimals. A nested
 * triangle type supplies the area, signed volume and flatness tests used by the mesh helpers.
 */
using Evvavan.Model.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.XbimExtensions;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.ModelGeometry.Scene;

namespace Evvavan.Dependencies
{

    public class AreaCalculator : IAreaCalculator
    {
        /// <summary>
        /// Length factor read from the model's unit assignment; 0 means not read yet, so a zero
        /// result from GetUnitPower is asked for again on the next call.
        /// </summary>
        private double power;
        /// <summary>
        /// Geometry context of the model last passed to GetArea, compared by reference so a
        /// different model gets a fresh context.
        /// </summary>
        private Xbim3DModelContext context;

        private ILog logger;

        public AreaCalculator()
        {
            logger = LogManager.GetLogger(nameof(AreaCalculator));
        }

        /// <summary>
        /// The geometry context and the unit power are built from the model passed in and kept
        /// for later calls with the same model.
        /// </summary>
        public double GetArea(IIfcProduct product, IfcStore model)
        {
            if (context == null || context.Model != model)
            {
                context = new Xbim3DModelContext(model, "model", null);
                // Resetting power forces the new model's units to be read below instead of reusing
                // the previous model's factor.
                power = 0;
            }

            if (power == 0)
            {
                power = GetUnitPower(model);
            }

            double area = 0;
            try
            {
                area = InternalGetArea(product);
            }
            catch (Exception ex)
            {
                // On failure the area stays 0, so callers get 0 rather than an exception; the
                // product's GlobalId goes with the log entry when a product is present.
                logger.LogException(ex, product?.GlobalId.ToString() ?? string.Empty);
            }
            // Rounds to two decimals, e.g. 12.3456 becomes 12.35.
            if (area != 0) { return Math.Round(area, 2); }
            return area;
        }

        private double InternalGetArea(IIfcProduct product)
        {
            // Order matters: earlier names win when several area quantities or properties match,
            // and "area" matches any name containing it.
            List<string> areaTypes = new List<string>
            {
                "netsidearea",
                "grosssidearea",
                "netarea",
                "grossarea",
                "area"
            };

            List<IIfcQuantityArea> quantitiesArea = product.IsDefinedBy
                .SelectMany(r => r.RelatingPropertyDefinition.PropertySetDefinitions)
                .OfType<IIfcElementQuantity>()
                .SelectMany(qset => qset.Quantities)
                .OfType<IIfcQuantityArea>()
                .ToList();

            if (quantitiesArea.Any())
            {
                // A single area quantity is used whatever its name.
                if (quantitiesArea.Count == 1)
                {
                    var area = quantitiesArea.FirstOrDefault()?.AreaValue.Value?.ToString();
                    if (area != null)
                    {
                        if (double.TryParse(area, out double value))
                        {
                            return value;
                        }
                    }
                }
                else
                {
                    // With several quantities, each name in areaTypes is tried against all
                    // quantities before moving to the next, so a "NetSideArea" quantity beats a
                    // "GrossArea" one regardless of list position. If no name matches or parsing
                    // fails, the property sets are tried next.
                    foreach (var type in areaTypes)
                    {
                        foreach (var quantityArea in quantitiesArea)
                        {
                            if ((quantityArea.Name.Value as string).IndexOf(type, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                if (double.TryParse(quantityArea.AreaValue.ToString(), out double value))
                                {
                                    return value;
                                }
                            }
                        }


                    }
                }
            }

            List<IIfcValue> areaPropertyValues = new List<IIfcValue>();
            foreach (var areaType in areaTypes)
            {
                // GetProperty returns null when nothing matches; those nulls are skipped in the
                // loop below.
                areaPropertyValues.Add(GetProperty(product, areaType));
            }

            foreach (var areaProperty in areaPropertyValues)
            {
                if (areaProperty != null && areaProperty.Value != null)
                {
                    if (double.TryParse(areaProperty.Value.ToString(), out double value))

                    {
                        return value;
                    }
                }
            }

            // Pairs are tried in order; the third wraps a window's own overall width and height in
            // IfcValueEx so it fits the same check, and for any other product both values are null
            // and the pair is skipped.
            var possibleProperties = new[]{
                new []{GetProperty(product,"Width",true), GetProperty(product,"Height",true)},
                new []{GetProperty(product,"OverallWidth",true), GetProperty(product,"OverallHeight",true)},
                new IIfcValue[]{new IfcValueEx((product as IIfcWindow)?.OverallWidth?.Value), new IfcValueEx((product as IIfcWindow)?.OverallHeight?.Value)}
            };

            foreach (var property in possibleProperties)
            {
                if (property[0] == null || property[1] == null || property[0].Value == null || property[1].Value == null) { continue; }

                if (double.TryParse(property[0].Value.ToString(), out double width) && double.TryParse(property[1].Value.ToString(), out double height))
                {
                    // Unlike the area values above, these lengths are scaled by power; e.g. 1200
                    // by 900 with a power of 0.001 gives 1.2 × 0.9 = 1.08.
                    return width * power * (height * power);
                }
            }

            if (context == null) { return 0; }

            return GetBasicAreaGeometry(context, product);
        }

        private double GetBasicAreaGeometry(Xbim3DModelContext context, IIfcProduct product)
        {
            // Each distinct shape instance's stored geometry is decoded into a triangulated mesh
            // and measured by its largest face.
            var shapes = context.ShapeInstancesOf(product).Distinct();

            double maxVal = 0;
            foreach (var shape in shapes)
            {
                using (var stream = new MemoryStream(context.ShapeGeometry(shape).ShapeData))
                {
                    using (var reader = new BinaryReader(stream))
                    {
                        var mesh = reader.ReadShapeTriangulation();
                        var area = AreaOfMesh(mesh, wallsOnly: true);
                        var areaOfFaces = AreaOfFaces(mesh);
                        areaOfFaces.Sort();

                        // The list is sorted ascending, so its ends hold the smallest and largest
                        // face areas; an empty list gives 0.
                        double maxFace = Math.Max(areaOfFaces.FirstOrDefault(), areaOfFaces.LastOrDefault());
                        // Scaled by power twice because it is an area, not a length.
                        maxFace = maxFace * power * power;

                        // For windows and doors the largest faces of all shapes are added up; for
                        // other products only the single largest counts. With largest faces of 2
                        // and 3, a window gives 5 and a wall gives 3.
                        if (product is IIfcWindow || product is IIfcDoor)
                        {
                            maxVal = maxVal + maxFace;
                            continue;
                        }

                        if (maxFace > maxVal)
                        {
                            maxVal = maxFace;
                        }
                    }
                }
            }

            return maxVal;
        }

        private IIfcValue GetProperty(IIfcProduct product, string name, bool exact = false)
        {
            // Searches single-value properties in every property set for a name equal to the given
            // one ignoring case, or, when exact is false, containing it; returns the first match's
            // nominal value, or null.
            return product.IsDefinedBy
                .SelectMany(r => r.RelatingPropertyDefinition.PropertySetDefinitions)
                .OfType<IIfcPropertySet>()
                .SelectMany(pset => pset.HasProperties)
                .OfType<IIfcPropertySingleValue>()
                .Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) || (!exact && p.Name.ToString().IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
                .FirstOrDefault()?.NominalValue;
        }

        private double GetUnitPower(IfcStore model)
        {
            // Takes the first unit assignment in the model and reads its length factor through the
            // schema-specific class; 1 is returned when none is found or it is neither schema's
            // type.
            var units = model.Instances.OfType<IIfcUnitAssignment>().FirstOrDefault();
            if (units is Xbim.Ifc2x3.MeasureResource.IfcUnitAssignment)
            {
                return (units as Xbim.Ifc2x3.MeasureResource.IfcUnitAssignment).LengthUnitPower;
            }

            if (units is Xbim.Ifc4.MeasureResource.IfcUnitAssignment)
            {
                return (units as Xbim.Ifc4.MeasureResource.IfcUnitAssignment).LengthUnitPower;
            }

            return 1;
        }

        private double VolumeOfMesh(XbimShapeTriangulation mesh)
        {
            // Sums signed tetrahedron volumes against the origin over all triangles; the sign
            // depends on winding, hence the absolute value.
            return Math.Abs(GetTriangles(mesh).Select(triangle => triangle.SignedVolume).Sum());
        }

        private double AreaOfMesh(XbimShapeTriangulation mesh, bool wallsOnly = false)
        {

            // With wallsOnly, triangles whose three corners share one Z value (horizontal ones)
            // are dropped, leaving vertical and sloped triangles.
            var triangleAreas = wallsOnly ? GetTriangles(mesh).Where(triangle => !triangle.IsPlanar(2)).Select(triangle => triangle.Area) : GetTriangles(mesh).Select(triangle => triangle.Area);

            return Math.Abs(triangleAreas.Sum());
        }

        private List<double> AreaOfFaces(XbimShapeTriangulation mesh)
        {
            List<double> areas = new List<double>();
            // One entry per face in mesh order, each the sum of that face's triangle areas.
            foreach (var face in mesh.Faces)
            {
                var area = GetTrianglesFace(mesh, face).Select(triangle => triangle.Area);
                areas.Add(area.Sum());
            }

            return areas;
        }

        private IEnumerable<XbimTriangle> GetTriangles(XbimShapeTriangulation mesh)
        {
            List<XbimTriangle> triangles = new List<XbimTriangle>();
            foreach (XbimFaceTriangulation face in mesh.Faces)
            {
                // Indices holds three vertex positions per triangle, so triangle i uses entries
                // 3i, 3i+1 and 3i+2; with two triangles these are 0–2 and 3–5.
                for (int i = 0; i < face.TriangleCount; i++) // iterate through triangles
                {
                    triangles.Add(new XbimTriangle(mesh.Vertices[face.Indices[i * 3]], mesh.Vertices[face.Indices[(i * 3) + 1]], mesh.Vertices[face.Indices[(i * 3) + 2]]));
                }
            }
            return triangles;
        }

        private IEnumerable<XbimTriangle> GetTrianglesFace(XbimShapeTriangulation mesh, XbimFaceTriangulation face)
        {
            List<XbimTriangle> triangles = new List<XbimTriangle>();
            for (int i = 0; i < face.TriangleCount; i++) // iterate through triangles
            {
                triangles.Add(new XbimTriangle(mesh.Vertices[face.Indices[i * 3]], mesh.Vertices[face.Indices[(i * 3) + 1]], mesh.Vertices[face.Indices[(i * 3) + 2]]));
            }
            return triangles;
        }

        private IIfcValue GetAreaMetadata(IIfcProduct product)
        {
            // First area quantity's value, otherwise the first single-value property whose name
            // contains "Area".
            var areaProperty = product.IsDefinedBy
                .SelectMany(r => r.RelatingPropertyDefinition.PropertySetDefinitions)
                .OfType<IIfcElementQuantity>()
                .SelectMany(qset => qset.Quantities)
                .OfType<IIfcQuantityArea>()
                .FirstOrDefault()?.AreaValue;

            if (areaProperty != null)
            {
                return areaProperty;
            }

            return GetProperty(product, "Area");
        }

        /// <summary>
        /// Minimal IIfcValue holding a raw object so plain values can go through the same null and
        /// parse checks as model values; Parse does nothing and the type is null.
        /// </summary>
        private class IfcValueEx : IIfcValue
        {
            public IfcValueEx(object value)
            {
                Value = value;
            }

            public Type UnderlyingSystemType => null;

            public object Value { get; }

            public void Parse(int propIndex, IPropertyValue value, int[] nested)
            {
            }
        }

        private class XbimTriangle
        {
            public XbimPoint3D P1;
            public XbimPoint3D P2;
            public XbimPoint3D P3;

            /// <summary>
            /// One sixth of the determinant of the three corner vectors; for corners (1,0,0),
            /// (0,1,0), (0,0,1) only v123 is non-zero, giving 1/6.
            /// </summary>
            public double SignedVolume
            {
                get
                {
                    double v321 = P3.X * P2.Y * P1.Z;
                    double v231 = P2.X * P3.Y * P1.Z;
                    double v312 = P3.X * P1.Y * P2.Z;
                    double v132 = P1.X * P3.Y * P2.Z;
                    double v213 = P2.X * P1.Y * P3.Z;
                    double v123 = P1.X * P2.Y * P3.Z;
                    return (1.0 / 6.0) * (-v321 + v231 + v312 - v132 - v213 + v123);
                }
            }

            public double Area
            {
                get
                {
                    // Both edges meet at P2 but point in opposite senses, so the angle found is
                    // the supplement of the corner angle; the sine is the same, so the area is
                    // unaffected.
                    var line1 = P1 - P2;
                    var line2 = P2 - P3;
                    // Zero when two corners coincide: such a triangle has no area.
                    var denominator = line1.Length * line2.Length;
                    if (denominator == 0)
                    {
                        return 0;
                    }

                    // Half of |a||b| times the sine of the angle between the two edges; for a
                    // right triangle with legs 3 and 4 this is 6. Rounding can take the cosine
                    // just past 1, so it is kept within Acos's range.
                    return 0.5 * denominator * Math.Sin(Math.Acos(Math.Max(-1, Math.Min(1, line1.DotProduct(line2) / denominator))));
                }
            }

            public XbimTriangle(XbimPoint3D P1, XbimPoint3D P2, XbimPoint3D P3)
            {
                this.P1 = P1;
                this.P2 = P2;
                this.P3 = P3;
            }

            public bool IsPlanar(int dim) // 0 - X; 1 - Y; 2 - Z
            {
                // Values below 0 or above 3 throw; 3 passes this check and reaches the default
                // case, which returns false.
                if (dim < 0 || dim > 3) { throw new ArgumentOutOfRangeException(); }
                switch (dim)
                {
                    case 0:
                        // True only when all three corners share the same coordinate on the chosen
                        // axis, compared exactly.
                        return (P1.X == P2.X && P2.X == P3.X);
                    case 1:
                        return (P1.Y == P2.Y && P2.Y == P3.Y);
                    case 2:
                        return (P1.Z == P2.Z && P2.Z == P3.Z);
                    default:
                        return false;
                }
            }
        }
    }
}
