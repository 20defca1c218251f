/*
 * Wraps an xBIM ExpressType and its IfcStore as a tree node whose children are the type's
 * subtypes, each wrapped with the same store. Its text is the type name, followed by a bracketed
 * instance count only when the store has a file name, the type's full name contains the schema
 * version, and geometry is present.
 */
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Metadata;
using Xbim.Ifc;

namespace Evvavan.Model.Xbim
{
    internal class ExpressTypeExpander : ITreeElement
    {
        public ExpressType ExpressType;

        public IfcStore Model { get; set; }

        public ExpressTypeExpander(ExpressType expressType, IfcStore model)
        {
            ExpressType = expressType;
            Model = model;
        }

        /// <summary>
        /// Runs lazily: each subtype yields a fresh ObjectViewModel only as the caller enumerates,
        /// and a type with no subtypes yields nothing.
        /// </summary>
        IEnumerable<ObjectViewModel> ITreeElement.GetChildren()
        {
            foreach (ExpressType c in ExpressType.SubTypes)
            {
                yield return new ObjectViewModel { Tag = new ExpressTypeExpander(c,Model) };
            }
        }

        public string Quantity
        {
            get
            {
                if (Model == null || Model.FileName == null)
                {
                    return "";
                }

                if (!ExpressType.Type.FullName.ToLowerInvariant().Contains(Model.IfcSchemaVersion.ToString().ToLowerInvariant()))
                {
                    return "";
                }

                if (Model.GeometryStore == null)
                {
                    return "";
                }
                // The matching instances are counted anew each time Quantity is read, and ToString
                // reads it, so every display of the node recounts.
                return string.Format(" ({0})", Model.Instances.OfType(ExpressType.Name,false).Count());
            }
        }
        public override string ToString()
        {
            return ExpressType.Name + Quantity;
        }
    }
}
