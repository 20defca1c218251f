/*
 * Looks up localized strings from the embedded lang resources, translating between English text,
 * resource keys and the current culture. The resource manager and both cultures are created lazily
 * on first use and cached in static fields for the life of the process.
 */
using Evvavan.Properties;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Evvavan.Model.Extensions
{
    public static class ResourceExtensions
    {
        private static ResourceManager resourceManager;
        private static CultureInfo englishCulture;
        private static CultureInfo currentCulture;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("Evvavan.Resources.lang", Assembly.GetExecutingAssembly());

                return resourceManager;
            }
        }

        public static CultureInfo EnglishCulture
        {
            get
            {
                if (englishCulture == null)
                    englishCulture = new CultureInfo(Languages.English);

                return englishCulture;
            }
        }

        public static CultureInfo CurrentCulture
        {
            get
            {
                // The thread culture is captured on first read and kept, so later changes to the
                // thread's culture are not seen here.
                if (currentCulture == null)
                    currentCulture = Thread.CurrentThread.CurrentCulture;

                return currentCulture;
            }
        }

        /// <summary>
        /// Get key using english value
        /// </summary>
        public static string GetKeyForEnglishValue(this string value)
        {
            // Scans the English resource set linearly and returns the key of the first entry whose
            // text equals value, or null when none matches.
            return ResourceManager.GetResourceSet(EnglishCulture, true, true).OfType<System.Collections.DictionaryEntry>().FirstOrDefault(dictionaryEntry => dictionaryEntry.Value.ToString() == value).Key?.ToString();
        }

        /// <summary>
        /// Translate key using currently selected culture and fallback to EnglishCulture
        /// </summary>
        public static string TranslateFromEnglish(this string key)
        {
            // The != compares CultureInfo instances by reference; ResourceManager falls back
            // through parent cultures and returns null if the key exists nowhere.
            return CurrentCulture != EnglishCulture ? ResourceManager.GetString(key, CurrentCulture) : ResourceManager.GetString(key, EnglishCulture);
        }
    }
}
