using IxvaLin.App;
using Ixvalin.Localization;

namespace IxvaLin.Core.Data
{
    /// <summary>
    /// Texts in the language of <see cref="Preference.Language"/>, looked up by <see cref="Localizer"/>; a key
    /// without an entry reads as itself.
    /// </summary>
    public class LanguageManager : SingleInstance<LanguageManager>
    {
        private Localizer _localizer;

        public string this[string key]
        {
            get
            {
                string language = Preference.Language.ToString();
                if (_localizer == null || _localizer.Language != language)
                {
                    _localizer = new Localizer(language);
                }

                return _localizer[key];
            }
        }
    }
}
