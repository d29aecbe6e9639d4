/*
 * Tests the language library: reading a per-language XML file, mapping culture names to
 * EnumLanguage, and translating strings, ints and enums through the static
 * GlobalLanguage.LanguageLibrary. The constructor writes ja.xml before each test, and Dispose
 * clears the static library afterwards. The Collection attribute runs these tests one at a time
 * with the rest of that collection, so the shared static state is not changed mid-test.
 */
using System;
using System.Collections;
using System.IO;
using Globalization;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// 多语言库读取与翻译（GlobalLanguage 是静态的，放在同一个集合里串行执行）
    /// </summary>
    [Collection("GlobalLanguage")]
    public class GlobalizationTests : IDisposable
    {
        /// <summary>
        /// One entry each in Prompts, Glossarys and Interfaces. Enum sections are keyed by the enum
        /// type name.
        /// </summary>
        const string Xml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<LanguageLibrary>
  <Prompts><Item><Key>打开</Key><Value>Open</Value></Item></Prompts>
  <Glossarys><Item><Key>波长</Key><Value>Wavelength</Value></Item></Glossarys>
  <Interfaces><Item><Key>5</Key><Value>Camera init failed</Value></Item></Interfaces>
  <Enumerate>
    <EnumItem><Key>EnumLanguage</Key><Content><Item><Key>English</Key><Value>Anglais</Value></Item></Content></EnumItem>
    <EnumItem><Key>DayOfWeek</Key><Content><Item><Key>Monday</Key><Value>Lundi</Value></Item></Content></EnumItem>
  </Enumerate>
</LanguageLibrary>";

        public GlobalizationTests()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Assets", "language");
            Directory.CreateDirectory(dir);
            // Only ja.xml is written, so other languages have no file to load.
            File.WriteAllText(Path.Combine(dir, "ja.xml"), Xml);
        }

        public void Dispose() => GlobalLanguage.LanguageLibrary = null;

        [Fact]
        public void ReadLanguageXml_LoadsTheFileOfTheLanguage_AndAnEmptyLibraryWithoutOne()
        {
            LanguageLibrary lib = MultiLanguage.ReadLanguageXml(EnumLanguage.ja);
            Assert.Equal("Open", lib.Prompts[0].Value);
            Assert.Equal(2, lib.Enumerate.Count);

            LanguageLibrary none = MultiLanguage.ReadLanguageXml(EnumLanguage.tr_tr);
            // A language with no file gives an empty library rather than null.
            Assert.Empty(none.Prompts);
        }

        [Fact]
        public void CultureNames_MapToAndFromEnumLanguage()
        {
            // zh-TW maps to zh_CN and pt-PT to pt_BR. An unlisted culture such as de-DE falls back
            // to en_US.
            Assert.Equal(EnumLanguage.zh_CN, MultiLanguage.GetEnumLanguage("zh-TW"));
            Assert.Equal(EnumLanguage.pt_BR, MultiLanguage.GetEnumLanguage("pt-PT"));
            Assert.Equal(EnumLanguage.ja, MultiLanguage.GetEnumLanguage("ja-JP"));
            Assert.Equal(EnumLanguage.en_US, MultiLanguage.GetEnumLanguage("de-DE"));
            // The string form is the enum name with its underscore.
            Assert.Equal("es_ES", MultiLanguage.GetStrLanguage(EnumLanguage.es_ES));
            GlobalLanguage.Language = EnumLanguage.ko;
            Assert.Equal("ko", MultiLanguage.GetStrLanguage());
        }

        [Fact]
        public void Translators_UseTheLoadedLibrary()
        {
            GlobalLanguage.LanguageLibrary = MultiLanguage.ReadLanguageXml(EnumLanguage.ja);

            Assert.Equal("Open", "打开".ToMultiLanguage());
            // A key missing from the library comes back unchanged.
            Assert.Equal("未知", "未知".ToMultiLanguage());
            // An int is looked up among the Interfaces keys.
            Assert.Equal("Camera init failed", 5.ToMultiLanguage());
            Assert.Equal("Wavelength", "波长".ToGlossarys());
            // 有 Description 的按描述查，没有的按名称查
            Assert.Equal("Anglais", EnumLanguage.en_US.ToMultiLanguage<EnumLanguage>());
            // pl_PL has no entry in the EnumLanguage section, so its description, Polski, is
            // returned as it is.
            Assert.Equal("Polski", EnumLanguage.pl_PL.ToMultiLanguage<EnumLanguage>());
            Assert.Equal("Lundi", DayOfWeek.Monday.ToMultiLanguage<DayOfWeek>());
            ArrayList list = new ArrayList { new DictionaryEntry(1, "Monday") };
            // Each DictionaryEntry's Value is translated as a DayOfWeek name.
            Assert.Equal("Lundi", ((DictionaryEntry)list.ToMultiLanguage<DayOfWeek>()[0]).Value);
        }

        [Fact]
        public void Translators_ReturnTheKey_WhenNoLibraryIsLoaded()
        {
            GlobalLanguage.LanguageLibrary = null;

            Assert.Equal("打开", "打开".ToMultiLanguage());
            Assert.Equal("5", 5.ToMultiLanguage());
            Assert.Equal("波长", "波长".ToGlossarys());
            // With no library, an enum falls back to its description (English) or, lacking one,
            // its name (Monday).
            Assert.Equal("English", EnumLanguage.en_US.ToMultiLanguage<EnumLanguage>());
            Assert.Equal("Monday", DayOfWeek.Monday.ToMultiLanguage<DayOfWeek>());
        }
    }
}
