using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace SelroTor.ViewModels
{
    /// <summary>
    /// 容器静态类
    /// </summary>
    public static class IOCHelper
    {
        /// <summary>
        /// Null until assigned at startup.
        /// </summary>
        public static DryIoc.IContainer? Container { get; set; }
    }
    /// <summary>
    /// ViewModel 基类
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
        protected ViewModelBase()
        {
            // Every view model loads the "SelroTor" dictionary on construction;
            // LoadResourceDictionary can replace it later.
            LoadResourceDictionary("SelroTor");
        }
        /// <summary>
        /// 加载多语言
        /// </summary>
        /// <param name="dicName"></param>
        public void LoadResourceDictionary(string dicName)
        {
            this.langDic = Scada.Lang.Locale.LoadResourceDictionary(dicName);
        }
        /// <summary>
        /// 获取多语言键值
        /// </summary>
        /// <param name="key"></param>
        /// <returns>翻译后字符串</returns>
        public string this[string key]
        {
            get
            {
                // With no dictionary or no matching key, the key itself is returned, so
                // untranslated text shows its key.
                if (langDic != null && langDic.ContainsKey(key))
                {
                    return langDic[key];
                }
                return key;
            }
        }
        /// <summary>
        /// 多语言字典
        /// </summary>
        private Dictionary<string, string>? langDic;
    }
}
