// Stands in for the xBIM geometry types (Xbim.Common.Geometry, Xbim.Common.XbimExtensions, Xbim.ModelGeometry.Scene);
// written from the callers in this project. A plain stand-in: no geometry engine, so a context has no shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Common.Geometry
{
    public struct XbimVector3D
    {
        public double X, Y, Z;
        public XbimVector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DotProduct(XbimVector3D v) => X * v.X + Y * v.Y + Z * v.Z;
    }

    public struct XbimPoint3D
    {
        public double X, Y, Z;
        public XbimPoint3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static XbimVector3D operator -(XbimPoint3D a, XbimPoint3D b) => new XbimVector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public class XbimFaceTriangulation
    {
        public XbimFaceTriangulation(List<int> indices) { Indices = indices; }
        /// <summary>Vertex indices, three per triangle.</summary>
        public List<int> Indices { get; }
        public int TriangleCount => Indices.Count / 3;
    }

    public class XbimShapeTriangulation
    {
        public XbimShapeTriangulation(List<XbimPoint3D> vertices, List<XbimFaceTriangulation> faces) { Vertices = vertices; Faces = faces; }
        public List<XbimPoint3D> Vertices { get; }
        public List<XbimFaceTriangulation> Faces { get; }
    }

    public class XbimShapeInstance
    {
    }

    public interface IXbimShapeGeometryData
    {
        byte[] ShapeData { get; }
    }
}

namespace Xbim.Common.XbimExtensions
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads a triangulation in this stand-in's layout: vertex count, vertices (three doubles each),
        /// face count, then per face its index count and indices (all counts and indices Int32).
        /// </summary>
        public static XbimShapeTriangulation ReadShapeTriangulation(this BinaryReader reader)
        {
            var vertices = new List<XbimPoint3D>();
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                vertices.Add(new XbimPoint3D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble()));
            }
            var faces = new List<XbimFaceTriangulation>();
            for (int f = reader.ReadInt32(); f > 0; f--)
            {
                var indices = new List<int>();
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    indices.Add(reader.ReadInt32());
                }
                faces.Add(new XbimFaceTriangulation(indices));
            }
            return new XbimShapeTriangulation(vertices, faces);
        }
    }
}

namespace Xbim.ModelGeometry.Scene
{
    /// <summary>
    /// Geometry context of a model. No geometry engine stands behind it: CreateContext marks the model's
    /// geometry store as built, and no product has shape instances.
    /// </summary>
    public class Xbim3DModelContext
    {
        private readonly IModel model;

        public Xbim3DModelContext(IModel model, string contextType = "model", string requiredContextIdentifier = null)
        {
            this.model = model ?? throw new ArgumentNullException(nameof(model));
        }

        public IModel Model => model;

        public bool CreateContext(ReportProgressDelegate progDelegate = null, bool adjustWcs = true)
        {
            progDelegate?.Invoke(0, "Creating Geometry");
            (model as IfcStore)?.SetGeometryBuilt();
            progDelegate?.Invoke(100, "Creating Geometry");
            return true;
        }

        public IEnumerable<XbimShapeInstance> ShapeInstancesOf(IIfcProduct product) => Enumerable.Empty<XbimShapeInstance>();

        public IXbimShapeGeometryData ShapeGeometry(XbimShapeInstance shape) =>
            throw new KeyNotFoundException("No shape geometry (no geometry engine)");
    }
}
