/*
 * Loads FAQ content from JSON files embedded in the assembly into a FAQViewModel, exposed through
 * a single shared instance. The getter picks the file by platform and by the two-letter UI
 * language. English, French, German, Russian and Spanish have their own files, and any other
 * language falls back to English. The first result is cached, so a later language change does not
 * reload it.
 */
using System.Globalization;
using System.Reflection;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Runtime.Serialization.Json;

namespace CardManager.DataService
{
    [Preserve (AllMembers = true)]
    public class FAQDataService
    {
        static FAQDataService instance;

        /// <summary>
        /// The shared instance is created on its first read.
        /// </summary>
        public static FAQDataService Instance
        {
            get
            {
                return instance ?? (instance = new FAQDataService());
            }
        }

        /// <summary>
        /// This holds the cached result of the first load and stays null until then.
        /// </summary>
        FAQViewModel FAQsViewModel;
        
        public FAQViewModel FAQViewModel
        {
            get
            {
                // For example, UI culture "de-DE" gives "de", which loads faq_android_de.json on
                // Android; "it-IT" gives "it", which falls back to faq_android_en.json.
                var twoLetterIsoLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // Every platform other than iOS uses the android file set.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (twoLetterIsoLanguageName == "en" || twoLetterIsoLanguageName == "fr"
                                                         || twoLetterIsoLanguageName == "de" || twoLetterIsoLanguageName == "ru" || twoLetterIsoLanguageName == "es")
                    {
                        if (FAQsViewModel == null)
                        {
                            FAQsViewModel = PopulateData<FAQViewModel>($"faq_ios_{twoLetterIsoLanguageName}.json");
                        }
                    }
                    else
                    {
                        if (FAQsViewModel == null)
                        {
                            FAQsViewModel = PopulateData<FAQViewModel>("faq_ios_en.json");
                        }
                    }
                }
                else
                {
                    if (twoLetterIsoLanguageName == "en" || twoLetterIsoLanguageName == "fr"
                                                         || twoLetterIsoLanguageName == "de" || twoLetterIsoLanguageName == "ru" || twoLetterIsoLanguageName == "es")
                    {
                        if (FAQsViewModel == null)
                        {
                            FAQsViewModel = PopulateData<FAQViewModel>($"faq_android_{twoLetterIsoLanguageName}.json");
                        }
                    }
                    else
                    {
                        if (FAQsViewModel == null)
                        {
                            FAQsViewModel = PopulateData<FAQViewModel>("faq_android_en.json");
                        }
                    }
                }
                return FAQsViewModel;
            }
        }
        
        static T PopulateData<T>(string fileName)
        {
            // For example, "faq_ios_en.json" becomes the resource name
            // "CardManager.Data.faq_ios_en.json", looked up in the assembly that contains App.
            var resourceID = $"CardManager.Data.{fileName}";
            T faqModel;
            using (var stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(resourceID))
            {
                // DataContractJsonSerializer reads the whole stream into a new T, and the using
                // block disposes the stream afterwards.
                faqModel = (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
            return faqModel;
        }

    }
}
