/*
 * Holds the process-wide current language and loaded translation library, which the MultiLanguage
 * lookups read.
 */
namespace Globalization
{
    public class GlobalLanguage
    {
        static EnumLanguage language;
        public static EnumLanguage Language { get => language; set => language = value; }
        public static LanguageLibrary LanguageLibrary { get; set; }
    }
}
