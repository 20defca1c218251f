/*
 * Holds the culture codes for English and Dutch, and maps each code to the name shown for that
 * language.
 */
using System.Collections.Generic;

namespace Evvavan.Model
{
    public static class Languages
    {
        public static string English => "en-US";
        public static string Dutch => "nl-NL";
        public static Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>{{English,"English"},{Dutch,"Nederlands"}};
    }
}
