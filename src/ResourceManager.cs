/*
 * Loads localized XAML resource dictionaries and pack-URI images, and serves as the application's
 * IResourceLoader. The static constructor creates the single instance and registers it with
 * ServiceKit, and Current fetches it back through ServiceLocator. The private constructor applies
 * the culture from Settings to the current thread, falling back to the thread's UI culture.
 * Localization dictionaries are cached weakly per id. If the file for the exact culture is
 * missing, another file with the same language is searched for in the embedded resources, and
 * CurrentCulture switches to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Resources;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public class ResourceManager : IResourceLoader
    {
        /// <summary>
        /// Used when CurrentCulture is null and when no file for the language is found.
        /// </summary>
        private const string DEFAULT_CULTURE_NAME = "en-US";
        private const string LOCALIZATION_FOLDER = "Resources/L10n/";
        private const string LOCALIZATION_FILE_TYPE = ".xaml";

        private CultureInfo _cultureInfo;
        private readonly Dictionary<string, WeakReference> _l10nResources = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Two-letter ISO language codes laid out right to left. Only "ar" is listed.
        /// </summary>
        static readonly string[] TwoLetterRightToLeftLanguages = { "ar" };

        /// <summary>
        /// Accessing any static member, Current included, runs this first, so the instance is
        /// registered before Current looks it up.
        /// </summary>
        static ResourceManager()
        {
            ResourceManager resources = new ResourceManager();
            ServiceKit.Register<IResourceLoader>(resources);
        }

        private ResourceManager()
        {
            // An empty setting leaves the thread cultures untouched and uses the fallback below.
            string cultureName = Settings.CultureName;
            if (!string.IsNullOrEmpty(cultureName))
            {
                try
                {
                    CurrentCulture = new CultureInfo(cultureName);

                    Thread.CurrentThread.CurrentCulture.ClearCachedData();
                    Thread.CurrentThread.CurrentCulture = CurrentCulture;
                    Thread.CurrentThread.CurrentUICulture.ClearCachedData();
                    Thread.CurrentThread.CurrentUICulture = CurrentCulture;
                }
                catch (Exception e)
                {
                    Logging.Error("Unable to set the culture: {0}", e);
                }
            }

            if (CurrentCulture == null)
            {
                CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            }

            Logging.Info("The application's current culture is {0}", Thread.CurrentThread.CurrentCulture);
            Logging.Info("The application's current UI culture is {0}", Thread.CurrentThread.CurrentUICulture);
        }

        /////////////////////////////////////////////////////////////////////////

        public static ResourceManager Current
        {
            get
            {
                // The cast assumes the registered IResourceLoader is this class.
                return (ResourceManager)ServiceLocator.GetInstance<IResourceLoader>();
            }
        }

        public static ImageSource GetCurrentImage(string path)
        {
            // The caller is captured here because GetImage's own fallback would see this class's
            // assembly as the caller.
            return Current.GetImage(path, Assembly.GetCallingAssembly());
        }
        /// <summary>
        /// The current CultureInfo object bound to the application.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get
            {
                return _cultureInfo;
            }
            set
            {
                _cultureInfo = value;
            }
        }

        public ResourceDictionary GetLocalizationResource(string id)
        {
            WeakReference refer;
            ResourceDictionary cached = null;
            // Entries are held weakly, so a dictionary no longer referenced elsewhere is reloaded
            // from the resource on the next request instead of being kept alive by this cache.
            // Target is read once, so a collection cannot happen between the check and the read.
            if (!_l10nResources.TryGetValue(id, out refer) || (cached = (ResourceDictionary)refer.Target) == null)
            {
                ResourceDictionary target = LoadLocalizationResource(id);
                // The entry is replaced both when the id was absent and when its earlier
                // dictionary had been collected.
                _l10nResources[id] = new WeakReference(target);

                return target;
            }

            return cached;
        }

        /// <summary>
        /// Get the FlowDirection by CultureInfo.
        /// </summary>
        public FlowDirection FlowDirection
        {
            get
            {
                // A null culture yields LeftToRight.
                string cultureName = CurrentCulture != null ? CurrentCulture.TwoLetterISOLanguageName : null;
                if (cultureName != null && Array.Find(TwoLetterRightToLeftLanguages, s => cultureName == s) != null)
                {
                    return FlowDirection.RightToLeft;
                }
                else
                {
                    return FlowDirection.LeftToRight;
                }
            }
        }

        /// <summary>
        /// Example: with id "Main" and culture fr-CA, Resources/L10n/Main.fr-CA.xaml is tried
        /// first. On IOException, the first resource starting with Main.fr is chosen, say fr-FR.
        /// That name becomes CurrentCulture, which affects later loads and FlowDirection. If the
        /// search yields the same name that just failed (compared case-insensitively), the
        /// exception is rethrown. If nothing matches, en-US is tried.
        /// </summary>
        private ResourceDictionary LoadLocalizationResource(string id)
        {
            string cultureName = CurrentCulture != null ? CurrentCulture.Name : DEFAULT_CULTURE_NAME;
            ResourceDictionary rd = new ResourceDictionary();
            try
            {
                rd.Source = GetLocalizationResourceUri(id, cultureName);
            }
            catch (IOException e)
            {
                Logging.Warn(e.ToString());

                string language = CurrentCulture.TwoLetterISOLanguageName;
                string theme = GetCultureNameSmaltly(id, language);
                if (string.Compare(theme, cultureName, true) != 0)
                {
                    CurrentCulture = new CultureInfo(theme);
                    // This second load is not caught, so a missing fallback file surfaces to the
                    // caller.
                    rd.Source = GetLocalizationResourceUri(id, theme);
                }
                else
                {
                    throw;
                }
            }

            return rd;
        }

        /// <summary>
        /// Scans the application's compiled .g.resources for keys starting with folder, id and
        /// language, and takes the first in reader order. Example: the key
        /// Resources/L10n/Main.fr-FR.xaml loses the folder to give Main.fr-FR.xaml. It then loses
        /// "Main." (id length plus one) and the five characters of ".xaml", leaving fr-FR.
        /// </summary>
        private string GetCultureNameSmaltly(string id, string language)
        {
            if (CurrentCulture == null)
            {
                return DEFAULT_CULTURE_NAME;
            }

            string name = DEFAULT_CULTURE_NAME;
            Assembly ass = Application.ResourceAssembly;
            string prefix = string.Format("{0}{1}.{2}", LOCALIZATION_FOLDER, id, language);

            string resName = ass.GetName().Name + ".g.resources";
            using (Stream stream = ass.GetManifestResourceStream(resName))
            {
                ResourceReader resReader = new ResourceReader(stream);
                var resources = from p in resReader.OfType<DictionaryEntry>()
                                select new { res = p, theme = (string)p.Key };

                var matchedResources = from a in resources
                                       where a.theme.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                                       select a.theme.Substring(LOCALIZATION_FOLDER.Length);

                string match = matchedResources.FirstOrDefault();
                if (match != null)
                {
                    int skipLength = id.Length + 1;
                    name = match.Substring(skipLength, match.Length - skipLength - LOCALIZATION_FILE_TYPE.Length);
                }
            }

            return name;
        }

        private Uri GetLocalizationResourceUri(string id, string cultureName)
        {
            // Example: id "Main" and culture en-US give Resources/L10n/Main.en-US.xaml.
            string resUri = string.Format("{0}{1}.{2}{3}", LOCALIZATION_FOLDER, id, cultureName, LOCALIZATION_FILE_TYPE);
            Assembly thisExe = Application.ResourceAssembly;
            Uri uri = thisExe.GetFullPackUri(resUri);

            return uri;
        }

        public ImageSource GetImage(string path, Assembly sourceAssembly = null)
        {
            // Images resolve against the calling assembly, so a relative path is looked up in the
            // caller's resources rather than this one's. GetCurrentImage passes its own caller.
            sourceAssembly = sourceAssembly ?? Assembly.GetCallingAssembly();
            Uri uri = sourceAssembly.GetFullPackUri(path);
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = uri;
            image.EndInit();
            // A frozen BitmapImage can be read from any thread.
            image.Freeze();
            return image;
        }

        private string GetWorkingDirectory()
        {
            Assembly thisExe =

                AppDomain.CurrentDomain.GetAssemblies().
                    First(a => a.Location.EndsWith(".exe"));
            // Uses the first loaded assembly whose location ends in ".exe".
            string path = System.IO.Path.GetDirectoryName(thisExe.Location);

            return path;
        }
    }
}
