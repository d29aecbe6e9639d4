using System.Collections.Generic;

namespace Globalization
{
    /// <summary>
    /// 多语言管理库
    /// </summary>
    public class LanguageLibrary
    {
        /// <summary>
        /// Creates every list except Glossarys, which stays null until assigned; callers can add to
        /// the other lists straight away.
        /// </summary>
        public LanguageLibrary()
        {
            Forms = new List<FormItem>();
            Prompts = new List<Item>();
            Interfaces = new List<Item>();
            Enumerate = new List<EnumItem>();
        }
        /// <summary>
        /// 窗体控件管理集合
        /// </summary>
        public List<FormItem> Forms { get; set; }

        /// <summary>
        /// 消息句柄
        /// </summary>
        public List<Item> Prompts { get; set; }
        /// <summary>
        /// 词汇表
        /// </summary>
        public List<Item> Glossarys { get; set; }
        /// <summary>
        /// 接口消息
        /// </summary>
        public List<Item> Interfaces { get; set; }
        /// <summary>
        /// 枚举
        /// </summary>
        public List<EnumItem> Enumerate { get; set; }

    }

    public class EnumItem
    {
        /// <summary>
        /// 枚举Attr命
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value{ get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Not created by any constructor, so this is null until assigned.
        /// </summary>
        public List<Item> Content { get; set; }
    }

    /// <summary>
    /// 窗口控件合集
    /// </summary>
    public class FormItem
    {
        /// <summary>
        /// Form窗口名
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 自定义名称，窗口起别名使用
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 窗口包含的控件集合
        /// </summary>
        public List<Item> Controls { get; set; }
    }
    /// <summary>
    /// Plain key/value entry; the lists holding it do not enforce unique keys, so duplicates are
    /// kept as added.
    /// </summary>
    public class Item
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Remark { get; set; }
    }
}
