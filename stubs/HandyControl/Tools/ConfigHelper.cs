// Stands in for HandyControl's ConfigHelper: the language of the controls' own texts.
using System.Globalization;

namespace HandyControl.Tools
{
    public class ConfigHelper
    {
        private ConfigHelper()
        {
        }

        public static ConfigHelper Instance { get; } = new ConfigHelper();

        // The stand-in's own texts (the pager's) are English only, so the language is kept and
        // changes nothing else; an unknown culture name throws as it would for the real library.
        internal CultureInfo Culture { get; private set; } = CultureInfo.GetCultureInfo("en");

        public void SetLang(string lang)
        {
            Culture = CultureInfo.GetCultureInfo(lang);
        }
    }
}
