// Stands in for the xBIM library's core (Xbim.Common, Xbim.Common.Metadata, Xbim.Common.Step21,
// Xbim.Common.Federation, Xbim.IO, Xbim.IO.Esent, Xbim.Ifc.ViewModels); written from the callers in this project.
using System;
using System.Collections.Generic;
using Xbim.Common.Metadata;

namespace Xbim.Common
{
    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    public interface IPersistEntity
    {
        int EntityLabel { get; }
        IModel Model { get; }
        ExpressType ExpressType { get; }
    }

    public interface IModel
    {
        IGeometryStore GeometryStore { get; }
    }

    public interface IEntityCollection : IEnumerable<IPersistEntity>
    {
        IEnumerable<T> OfType<T>();
        /// <summary>Instances of exactly the named express type, without its subtypes.</summary>
        IEnumerable<IPersistEntity> OfType(string typeName, bool activate);
    }

    /// <summary>One attribute value of a STEP record, handed to IIfcValue.Parse.</summary>
    public interface IPropertyValue
    {
        /// <summary>string, long, double, bool (null for unknown) or null.</summary>
        object Value { get; }
    }

    public interface IGeometryStore
    {
        bool IsEmpty { get; }
    }
}

namespace Xbim.Common.Metadata
{
    public class ExpressType
    {
        internal readonly List<ExpressType> subTypes = new List<ExpressType>();

        public ExpressType(string name, Type type, ExpressType superType)
        {
            Name = name;
            Type = type;
            superType?.subTypes.Add(this);
        }

        public string Name { get; }
        public Type Type { get; }
        /// <summary>Direct subtypes only.</summary>
        public IEnumerable<ExpressType> SubTypes => subTypes;

        public override string ToString() => Name;
    }

    public class ExpressMetaData
    {
        private readonly Dictionary<string, ExpressType> byName = new Dictionary<string, ExpressType>(StringComparer.OrdinalIgnoreCase);

        internal void Add(ExpressType type) => byName[type.Name] = type;

        public ExpressType ExpressType(string name) => name != null && byName.TryGetValue(name, out var t) ? t : null;
    }
}

namespace Xbim.Common.Step21
{
    public enum IfcSchemaVersion
    {
        Unsupported,
        Ifc2X3,
        Ifc4
    }
}

namespace Xbim.Common.Federation
{
    public interface IReferencedModel
    {
        IModel Model { get; }
    }
}

namespace Xbim.IO
{
    public enum XbimStoreType
    {
        EsentDatabase
    }

    public enum IfcStorageType
    {
        IfcZip,
        Xbim
    }
}

namespace Xbim.IO.Esent
{
    public enum XbimDBAccess
    {
        ReadWrite
    }
}

namespace Xbim.Ifc.ViewModels
{
    /// <summary>A node of the model tree; the program's own structure view models implement it.</summary>
    public interface IXbimViewModel
    {
        IEnumerable<IXbimViewModel> Children { get; }
        string Name { get; }
        int EntityLabel { get; }
    }
}
