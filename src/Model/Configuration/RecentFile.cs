/*
 * Serializable record of a recently used file's name and path.
 */
using System;

namespace Evvavan.Model.Configuration
{
    [Serializable]
    public class RecentFile
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }
    }
}
