/*
 * Lists the languages the program can switch to, each with a Description giving its display name;
 * the member name is also the base name of the XML file that MultiLanguage loads.
 */
using System.ComponentModel;

namespace Globalization
{
    /// <summary>
    /// 多语言
    /// </summary>
    public enum EnumLanguage
    {
        [Description("中文简体")]
        zh_CN = 0x804,
        [Description("English")]
        en_US = 0x409,
        [Description("Polski")]
        pl_PL = 0x415,
        [Description("한국어")]
        ko = 0x0012,
        [Description("Português Brasileiro")]
        pt_BR = 0x416,
        [Description("Русский")]
        ru = 0x19,
        [Description("日本です")]
        ja = 1041,
        [Description("español")]
        es_ES = 3082,
        [Description("Türkçe")]
        tr_tr = 1059,
    }
}
