/*
 * Describes one file version in a project tree. FileRef, Name, Date, Version and Extension are
 * stored, while the loaded models and FilePath are runtime-only.
 */
using System;
using LiteDB;
using Xbim.Ifc;

namespace Evvavan.Model.Project
{
    public class EvvavanProjectFile
    {
        public string FileRef { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public string Version { get; set; }
        public string Extension { get; set; }

        [BsonIgnore]
        public IfcStore IfcModel { get; set; }

        [BsonIgnore]
        public IfcStore ComparisonModel { get; set; }


        [BsonIgnore]
        public string FilePath { get; set; }
    }
}
