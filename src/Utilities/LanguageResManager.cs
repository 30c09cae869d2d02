/*
 * Chooses the UI language and applies it by reordering the application's merged resource
 * dictionaries, then setting the thread's cultures. GetCultureSetting takes the saved Culture
 * setting, or derives one from the thread's UI culture, and passes it to UpdateCulture.
 * UpdateCulture moves the matching string and data-template dictionaries to the end of the merged
 * list, where WPF lookup finds their keys first. GetResourceValue reads keys through that lookup,
 * so it returns text in whichever language was applied last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using PhoneBrowseUI.Properties;
using System.Windows.Markup;

namespace PhoneBrowseUI.Utilities
{
    public static class LanguageResManager
    {
        /// <summary>
        /// 当前系统使用的语言
        /// </summary>
        public static string Culture { get; set; }

        public static void GetCultureSetting()
        {
            // Cleared before the read so that a failed read, or a null setting that makes Trim
            // throw, leaves an empty value and falls through to detection.
            Culture = string.Empty;
            try
            {
                Culture = Settings.Default.Culture.Trim();
            }
            catch (Exception) { }

            if (string.IsNullOrEmpty(Culture))
            {
                string systemCulture = Thread.CurrentThread.CurrentUICulture.Name;
                // Matching is by substring, so "zh-TW" maps to "zh-CN", "ja-JP" stays "ja-JP", and
                // a name with neither prefix, such as "fr-FR" or a bare "zh", becomes "en-US".
                if (systemCulture.Contains("zh-"))
                {
                    Culture = "zh-CN";
                }
                else if (systemCulture.Contains("ja-"))
                {
                    Culture = "ja-JP";
                }
                else
                {
                    Culture = "en-US";
                }                
            }
            UpdateCulture(Culture);
        }

        public static void SetCultureSetting()
        {
            try
            {
                Settings.Default.Culture = Culture;
                Settings.Default.Save();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 切换语言环境
        /// </summary>
        /// <param name="cultureStr"></param>
        public static void UpdateCulture(string cultureStr)
        {
            // Both switch methods remove and re-add entries in MergedDictionaries, which cannot be
            // done while enumerating that collection, so the entries are copied into a list first.
            var dictionaryList = new List<ResourceDictionary>();
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }

            // Templates are moved after the strings, so they end up last and win any key both
            // define.
            SwitchLangResource(cultureStr, dictionaryList);
            SwitchDataTempResource(cultureStr, dictionaryList);

            // An unknown culture name throws here, after the dictionaries have already been
            // reordered.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cultureStr);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureStr);
        }

        private static void SwitchLangResource(string cultureStr, List<ResourceDictionary> dictionaryList)
        {
            string requestedCulture = string.Format("Langs/Resource.{0}.xaml", cultureStr);
            // For "ja-JP" this looks for a source containing "Langs/Resource.ja-JP.xaml"; if none
            // is merged, the neutral "Langs/Resource.xaml" is tried.
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));

            if (resourceDictionary == null)
            {
                requestedCulture = "Langs/Resource.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));
            }

            if (resourceDictionary != null)
            {
                // Removing and re-adding moves the dictionary to the end, where lookup checks
                // first; with no match the order stays unchanged and the previous language remains
                // in effect.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        private static void SwitchDataTempResource(string cultureStr, List<ResourceDictionary> dictionaryList)
        {
            string requestedCulture = string.Format("Langs/CommonDataTemplates.{0}.xaml", cultureStr);
            // Same lookup, fallback and reordering as SwitchLangResource, applied to the
            // data-template dictionaries.
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));

            if (resourceDictionary == null)
            {
                requestedCulture = "Langs/CommonDataTemplates.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));
            }

            if (resourceDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        /// <summary>
        /// 获取指定资源文件内容
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static string GetResourceValue(string ResourceName)
        {
            string r_value = "";
            try
            {
                // A missing key makes FindResource throw, and the catch returns the empty string
                // instead; a non-string resource comes back as its ToString text.
                r_value = Application.Current.FindResource(ResourceName).ToString();
            }
            catch { }
            return r_value;
        }
    }
}
