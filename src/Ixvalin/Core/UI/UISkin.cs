/*
 * Component on a Graphic that records a ThemeTone and registers itself in the static skins list,
 * which holds each UISkin that has run Start and not yet been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.Core.UI
{
    /// <summary>
    /// Because of ExecuteInEditMode, Start and OnDestroy also run in the editor, so the list
    /// includes instances outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(Graphic))]
    public class UISkin : MonoBehaviour
    {
        protected internal static List<UISkin> skins = new List<UISkin>();

        [SerializeField]
        private ThemeTone _tone;

        public ThemeTone Tone
        {
            get { return _tone; }
            set { _tone = value; }
        }

        private void Start()
        {
            // Registered on Start and removed in OnDestroy, so destroyed skins leave the static list.
            skins.Add(this);
            Refresh();
        }

        private void OnDestroy()
        {
            skins.Remove(this);
        }

        public void Refresh()
        {
        }
    }
}
