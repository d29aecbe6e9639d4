/*
 * Loads a per-language translation library from XML and translates strings, numeric codes and enum
 * values through the library held in GlobalLanguage. ReadLanguageXml only returns a library. The
 * extension methods read GlobalLanguage.LanguageLibrary on every call and return their input
 * unchanged while it is null. Each lookup is an exact string match on Item.Key, and a miss falls
 * back to the original text instead of failing. GetStrLanguage and GetEnumLanguage convert between
 * EnumLanguage and language name strings.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Globalization
{
    /// <summary>
    /// 多语言服务
    /// </summary>
    public static class MultiLanguage
    {

        /// <summary>
        /// 多语言配置文件路径
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        public static LanguageLibrary ReadLanguageXml(EnumLanguage lang)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "language", lang.ToString() + ".xml");
            if (!File.Exists(path))
            {
                // A missing file yields an empty library: its four constructor-made lists are
                // empty and Glossarys is null, so every lookup misses.
                return new LanguageLibrary();
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Malformed XML throws here and is caught below, like any deserialization error,
                // which also returns an empty library.
                xmlDoc.Load(path);
                string xml = xmlDoc.InnerXml;
                using (StringReader reader = new StringReader(xml))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(LanguageLibrary));
                    return ser.Deserialize(reader) as LanguageLibrary;
                }
            }
            catch (Exception)
            {

                return new LanguageLibrary();
            }

        }

        public static string GetStrLanguage(EnumLanguage? language = null)
        {
            // An explicit argument wins over the global setting.
            EnumLanguage lang = language ?? GlobalLanguage.Language;
            switch (lang)
            {
                case EnumLanguage.zh_CN:
                    return "zh_CN";
                case EnumLanguage.en_US:
                    return "en_US";
                case EnumLanguage.pl_PL:
                    return "pl_PL"; 
                case EnumLanguage.ko:
                    return "ko";
                case EnumLanguage.pt_BR:
                    return "pt_BR";
                case EnumLanguage.ru:
                    return "ru";
                case EnumLanguage.ja:
                    return "ja";

                case EnumLanguage.es_ES:
                    return "es_ES";
                case EnumLanguage.tr_tr:
                    return "tr_tr";


            }
            // Any value without a case, such as (EnumLanguage)0, falls back to zh_CN.
            return "zh_CN";
        }

        public static EnumLanguage GetEnumLanguage(string value)
        {

            // Matching is exact and case-sensitive: all four Chinese region tags map to zh_CN, and
            // pt-PT maps to pt_BR. Anything unlisted, such as en-GB or a null string, falls to
            // en_US.
            switch (value)
            {
                case "zh-CN":
                case "zh-HK":
                case "zh-MO":
                case "zh-TW":
                    return EnumLanguage.zh_CN; 
                case "en":
                case "en-US":
                    return EnumLanguage.en_US;
                case "pl-PL":
                case "pl":
                    return EnumLanguage.pl_PL;
                case "ko":
                case "ko-KR":
                    return EnumLanguage.ko;
                case "pt":
                case "pt-BR":
                case "pt-PT":
                    return EnumLanguage.pt_BR;
                case "ru":
                case "ru-RU":
                    return EnumLanguage.ru;
                case "ja":
                case "ja-JP":
                    return EnumLanguage.ja;
                case "es":
                case "es-ES":
                    return EnumLanguage.es_ES;
                case "tr":
                case "tr-TR":
                    return EnumLanguage.tr_tr;
                default:
                    return EnumLanguage.en_US;
            }

        }
        public static string ToGlossarys(this string key)
        {
            if (GlobalLanguage.LanguageLibrary != null && GlobalLanguage.LanguageLibrary.Glossarys != null)
            {

                // The key is trimmed only for matching; on a miss the untrimmed original is
                // returned, so " OK " comes back with its spaces.
                Item item = GlobalLanguage.LanguageLibrary.Glossarys.Find(i => i.Key == key.Trim());
                if (item == null)
                    return key;
                else
                    return item.Value;
            }
            return key;
        }

        public static string ToMultiLanguage(this string key)
        {
            if (GlobalLanguage.LanguageLibrary != null && GlobalLanguage.LanguageLibrary.Prompts != null)
            {
                // Same lookup as ToGlossarys, but against Prompts.
                Item item = GlobalLanguage.LanguageLibrary.Prompts.Find(i => i.Key == key.Trim());
                if (item == null)
                    return key;
                else
                    return item.Value;
            }
            return key;
        }
        public static string ToMultiLanguage(this int key)
        {
            if (GlobalLanguage.LanguageLibrary != null && GlobalLanguage.LanguageLibrary.Prompts != null)
            {
                // The number is matched by its decimal text against Interfaces, e.g. 404 against
                // Key "404"; a null Interfaces list or no match returns "404".
                Item item = GlobalLanguage.LanguageLibrary.Interfaces?.Find(i => i.Key == key.ToString());
                if (item == null)
                    return key.ToString();
                else
                    return item.Value;
            }
            return key.ToString();
        }
        public static ArrayList ToMultiLanguage<T>(this ArrayList key)
        {
            ArrayList result = new ArrayList();
            if (GlobalLanguage.LanguageLibrary != null && GlobalLanguage.LanguageLibrary.Prompts != null)
            {
                // Only DictionaryEntry items are copied into the new list; any other element is
                // left out of the result.
                foreach (object item in key)
                {
                    if (item is DictionaryEntry)
                    {
                        DictionaryEntry keyValuePair = ((DictionaryEntry)item);
                        // The enum section is chosen by the simple type name of T, e.g.
                        // "EnumLanguage", not its namespace-qualified name.
                        EnumItem enumItem = GlobalLanguage.LanguageLibrary.Enumerate?.Find(i => i.Key == typeof(T).Name);
                        if (enumItem != null)
                        {
                            // DictionaryEntry is a struct, so the replaced Value goes into the
                            // copy added to result, while the caller's list keeps its original
                            // entries.
                            Item cItem = enumItem.Content?.Find(i => i.Key == keyValuePair.Value.ToString());
                            if (cItem != null)
                                keyValuePair.Value = cItem.Value;
                        }                       
                        result.Add(keyValuePair);
                    }

                }

            }
            else
                result = key;
            // Without a loaded library, the caller's own ArrayList instance is returned, not a
            // copy.
            return result;
        }


        /// <summary>
        /// 枚举类的多语言解析失败，继续使用原枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToMultiLanguage<T>(this object value) where T : Enum
        {
            Type type = typeof(T);
            if (null == value)
                return string.Empty;

            // T : Enum still admits System.Enum itself, whose IsEnum is false, so that case
            // returns the plain text.
            if (!type.IsEnum)
                return value.ToString();

            // 获取枚举值
            string name = Enum.GetName(type, Convert.ToInt32(value));
            // GetName returns null for a number with no member, so undefined values come back as
            // their own text.
            if (null == name)
                return value.ToString();

            // When a Description exists, it replaces value and becomes the key searched below.
            // Otherwise value keeps its original form, so an int input is searched by its digits
            // and an enum input by its member name.
            object[] attributes = type.GetField(name).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                // 将原枚举值更新为描述值
                value = (attributes[0] as System.ComponentModel.DescriptionAttribute).Description;
            }

            // 多语言获取
            EnumItem enumItem = GlobalLanguage.LanguageLibrary?.Enumerate?.Find(i => i.Key == typeof(T).Name);
            // For T = EnumLanguage and value 0x409, the name en_US gives Description "English".
            // That text is then looked up in the EnumLanguage section's Content and replaced by
            // the matching Value when found.
            if (enumItem != null)
            {
                Item cItem = enumItem.Content?.Find(i => i.Key == value.ToString());
                if (cItem != null)
                    value = cItem.Value;
            }

            return value.ToString();
        }
    }
}
