/*
 * Names the tones a theme can use; Main is zero and so the default.
 */
using UnityEngine;

namespace IxvaLin.Core.UI {
    public enum ThemeTone {
        Main,
        Contrast,
        Highlight,
        Multiply,
        Addative
    }
}
