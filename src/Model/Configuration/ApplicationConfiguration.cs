/*
 * Serializable settings holder for recent files, auto-save and the chosen language's key and
 * value; the constructor starts RecentFiles empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Evvavan.Model.Configuration
{
    [Serializable]
    public class ApplicationConfiguration
    {
        public List<RecentFile> RecentFiles { get; set; }

        public bool AutoSave { get; set; }

        public string LanguageKey { get; set; }

        public string LanguageValue { get; set; }

        public ApplicationConfiguration()
        {
            RecentFiles = new List<RecentFile>();
        }
    }
}
