// Stands in for the xBIM library's model store (Xbim.Ifc.IfcStore and its entity collection); written from the
// callers in this project. Reads and writes IFC-SPF files: .ifc, .ifczip (a zip holding one .ifc) and .xbim (this
// replacement's own store format, which is the same STEP text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xbim.Common;
using Xbim.Common.Federation;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;
using Xbim.Ifc.Entities;
using Xbim.IO;
using Xbim.IO.Esent;
using Xbim.IO.Step21;

namespace Xbim.Ifc
{
    /// <summary>Who edits a model; the program passes none.</summary>
    public class XbimEditorCredentials
    {
    }

    public class IfcStore : IModel
    {
        private readonly EntityCollection instances;
        private readonly List<string> header = new List<string>();
        private readonly List<IReferencedModel> referencedModels = new List<IReferencedModel>();
        private readonly GeometryState geometry = new GeometryState();

        private IfcStore(IfcSchemaVersion version)
        {
            IfcSchemaVersion = version;
            Metadata = SchemaTable.Build(version);
            instances = new EntityCollection();
        }

        public string FileName { get; private set; }
        public IfcSchemaVersion IfcSchemaVersion { get; }
        public IEntityCollection Instances => instances;
        public ExpressMetaData Metadata { get; }
        /// <summary>Empty until CreateContext has run on a Xbim3DModelContext of the model.</summary>
        public IGeometryStore GeometryStore => geometry;
        public IEnumerable<IReferencedModel> ReferencedModels => referencedModels;

        /// <summary>An empty model of the given schema, kept in memory whatever the store type.</summary>
        public static IfcStore Create(XbimEditorCredentials editorDetails, IfcSchemaVersion ifcVersion, XbimStoreType storageType)
        {
            if (ifcVersion == IfcSchemaVersion.Unsupported) { throw new NotSupportedException("Unsupported IFC schema"); }
            var store = new IfcStore(ifcVersion);
            var schema = ifcVersion == IfcSchemaVersion.Ifc2X3 ? "IFC2X3" : "IFC4";
            store.header.Add("FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1')");
            store.header.Add(string.Format(CultureInfo.InvariantCulture, "FILE_NAME('','{0:yyyy-MM-ddTHH:mm:ss}',(''),(''),'','','')", DateTime.Now));
            store.header.Add("FILE_SCHEMA(('" + schema + "'))");
            return store;
        }

        /// <summary>Reads a .ifc, .ifczip or .xbim file; progress (percent, "Parsing Ifc") goes to progDelegate.</summary>
        public static IfcStore Open(string path, XbimEditorCredentials editorDetails = null, double? ifcDatabaseSizeThreshHold = null,
            ReportProgressDelegate progDelegate = null, XbimDBAccess accessMode = XbimDBAccess.ReadWrite, int codePageOverride = -1)
        {
            // A .xbim file is read here as STEP text, unlike xBIM, where .xbim is an Esent
            // database. The editor details, size threshold, access mode and code page are ignored.
            // xBIM uses the threshold to choose between an in-memory model and an Esent database.
            var extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension != ".ifc" && extension != ".ifczip" && extension != ".xbim")
            {
                throw new NotSupportedException("Unsupported file type: " + Path.GetFileName(path));
            }
            using (var file = File.OpenRead(path))
            {
                // The content decides: a zip holds the .ifc, anything else is STEP text.
                bool zipped = file.ReadByte() == 'P' && file.ReadByte() == 'K';
                file.Position = 0;
                if (!zipped)
                {
                    return Read(file, file.Length, path, progDelegate);
                }
                using (var zip = new ZipArchive(file, ZipArchiveMode.Read))
                {
                    var entry = zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".ifc", StringComparison.OrdinalIgnoreCase))
                        ?? zip.Entries.FirstOrDefault(e => e.Length > 0) ?? throw new InvalidDataException("No IFC file in " + path);
                    using (var stream = entry.Open())
                    {
                        return Read(stream, entry.Length, path, progDelegate);
                    }
                }
            }
        }

        private static IfcStore Read(Stream stream, long length, string path, ReportProgressDelegate progDelegate)
        {
            var headers = new List<string>();
            IfcStore store = null;
            using (var reader = new StreamReader(stream, StepReader.FileEncoding, false))
            {
                // The header section comes first, so the schema is known by the first record.
                StepReader.Read(reader, length, headers.Add,
                    (label, type, body) => (store ?? (store = FromHeader(headers, path))).Add(label, type, body),
                    percent => progDelegate?.Invoke(percent, "Parsing Ifc"));
            }
            store = store ?? FromHeader(headers, path);
            foreach (var entity in store.instances.All)
            {
                entity.Link();
            }
            return store;
        }

        private static IfcStore FromHeader(List<string> headers, string path)
        {
            var schema = headers.Select(h => Regex.Match(h, @"^FILE_SCHEMA\s*\(\s*\(\s*'([^']*)'", RegexOptions.IgnoreCase))
                .FirstOrDefault(m => m.Success)?.Groups[1].Value.ToUpperInvariant() ?? string.Empty;
            var version = schema.StartsWith("IFC2X3") ? IfcSchemaVersion.Ifc2X3 : schema.StartsWith("IFC4") ? IfcSchemaVersion.Ifc4 : IfcSchemaVersion.Unsupported;
            if (version == IfcSchemaVersion.Unsupported)
            {
                throw new NotSupportedException("Unsupported IFC schema '" + schema + "' in " + Path.GetFileName(path));
            }
            var store = new IfcStore(version) { FileName = path };
            store.header.AddRange(headers);
            return store;
        }

        private void Add(int label, string typeName, string body)
        {
            var type = Metadata.ExpressType(typeName);
            if (type == null)
            {
                // Types outside the table are kept under their name as written (a complex instance under its first
                // part); type objects of known elements ("IFCDUCTSEGMENTTYPE") still work as type objects.
                var name = typeName.Length > 0 ? typeName : "COMPLEX " + new string(body.Skip(1).TakeWhile(char.IsLetterOrDigit).ToArray());
                var typeObject = Metadata.ExpressType("IfcTypeObject");
                var element = name.EndsWith("TYPE") ? Metadata.ExpressType(name.Substring(0, name.Length - 4)) : null;
                Metadata.Add(type = new ExpressType(element != null ? element.Name + "Type" : name,
                    element != null ? typeObject.Type : typeof(Entity), element != null ? typeObject : null));
            }
            var entity = type.Type == typeof(Entity) ? new Entity() : (Entity)Activator.CreateInstance(type.Type);
            entity.EntityLabel = label;
            entity.ExpressType = type;
            entity.Body = body;
            entity.Store = this;
            instances.Add(entity);
        }

        internal Entity Resolve(int label) => instances.Get(label);

        internal void SetGeometryBuilt() => geometry.IsEmpty = false;

        /// <summary>
        /// Writes the model as STEP text: IfcZip into a zip holding one .ifc, Xbim as plain text. The file
        /// gets the extension of its format (for example "model.tmp" saved as IfcZip becomes "model.ifczip").
        /// </summary>
        public void SaveAs(string fileName, IfcStorageType format)
        {
            var path = Path.ChangeExtension(fileName, format == IfcStorageType.IfcZip ? ".ifczip" : ".xbim");
            using (var file = File.Create(path))
            {
                if (format != IfcStorageType.IfcZip)
                {
                    Write(file);
                    return;
                }
                using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
                using (var entry = zip.CreateEntry(Path.GetFileNameWithoutExtension(path) + ".ifc").Open())
                {
                    Write(entry);
                }
            }
        }

        private void Write(Stream stream)
        {
            using (var writer = new StreamWriter(stream, StepReader.FileEncoding, 65536, true) { NewLine = "\r\n" })
            {
                writer.WriteLine("ISO-10303-21;");
                writer.WriteLine("HEADER;");
                header.ForEach(h => writer.WriteLine(h + ";"));
                writer.WriteLine("ENDSEC;");
                writer.WriteLine("DATA;");
                foreach (var entity in instances.All)
                {
                    writer.Write('#');
                    writer.Write(entity.EntityLabel);
                    writer.Write('=');
                    writer.Write(entity.Body);
                    writer.WriteLine(";");
                }
                writer.WriteLine("ENDSEC;");
                writer.WriteLine("END-ISO-10303-21;");
            }
        }

        /// <summary>Opens another model file as a reference of this one (a federation).</summary>
        public IReferencedModel AddModelReference(string refModelPath, string organisationName, string organisationRole)
        {
            // organisationName and organisationRole are ignored here. xBIM's referenced model
            // keeps them as its organisation and role.
            var reference = new XbimReferencedModel(Open(refModelPath));
            referencedModels.Add(reference);
            return reference;
        }

        public void Close()
        {
            foreach (var reference in referencedModels)
            {
                (reference.Model as IfcStore)?.Close();
            }
            referencedModels.Clear();
            instances.Clear();
        }

        private class GeometryState : IGeometryStore
        {
            public bool IsEmpty { get; set; } = true;
        }

        private class XbimReferencedModel : IReferencedModel
        {
            public XbimReferencedModel(IModel model)
            {
                Model = model;
            }

            public IModel Model { get; }
        }

        /// <summary>The model's entities in file order, by label.</summary>
        private class EntityCollection : IEntityCollection
        {
            private readonly List<Entity> list = new List<Entity>();
            private readonly Dictionary<int, Entity> byLabel = new Dictionary<int, Entity>();

            internal IEnumerable<Entity> All => list;

            internal void Add(Entity entity)
            {
                list.Add(entity);
                byLabel[entity.EntityLabel] = entity;
            }

            internal Entity Get(int label) => byLabel.TryGetValue(label, out var entity) ? entity : null;

            internal void Clear()
            {
                list.Clear();
                byLabel.Clear();
            }

            public IEnumerable<T> OfType<T>() => list.OfType<T>();
            public IEnumerable<IPersistEntity> OfType(string typeName, bool activate) =>
                list.Where(e => string.Equals(e.ExpressType?.Name, typeName, StringComparison.OrdinalIgnoreCase));
            public IEnumerator<IPersistEntity> GetEnumerator() => list.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
