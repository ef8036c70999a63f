/*
 * Asset holding a colour theme of five tones, created from the IxvaLin/Theme asset menu. The
 * indexer maps a ThemeTone to its colour, so skin[ThemeTone.Highlight] returns the _highlight
 * colour set in the inspector.
 */
using UnityEngine;

namespace IxvaLin.Core.UI
{
    [CreateAssetMenu(menuName = "IxvaLin/Theme", fileName = "Theme")]
    public class ThemeSkin : ScriptableObject
    {
        [SerializeField]
        private Color _main;

        [SerializeField]
        private Color _contrast;

        [SerializeField]
        private Color _highlight;

        [SerializeField]
        private Color _multiply;

        [SerializeField]
        private Color _addative;

        public Color Main => _main;

        public Color Contrast => _contrast;

        public Color Highlight => _highlight;

        public Color Multiply => _multiply;

        public Color Addative => _addative;

        public Color this[ThemeTone tone]
        {
            get
            {
                switch (tone)
                {
                    case ThemeTone.Main:
                        return Main;

                    case ThemeTone.Contrast:
                        return Contrast;

                    case ThemeTone.Highlight:
                        return Highlight;

                    case ThemeTone.Multiply:
                        return Multiply;
                    case ThemeTone.Addative:
                        return Addative;

                    // A ThemeTone value without a case, such as one cast from an unlisted integer,
                    // throws instead of returning a default colour.
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(tone), tone, null);
                }
            }
        }
    }
}
