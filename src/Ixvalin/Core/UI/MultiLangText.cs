/*
 * A UI Text whose displayed string is looked up by m_key in the LanguageManager singleton. The
 * lookup reruns when the object is enabled and whenever key is changed to a different value.
 */
using IxvaLin.Core.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvaLin.Core.UI
{
    public class MultiLangText : Text
    {
        public string key
        {
            get { return m_key; }
            set
            {
                if (m_key == value) return;
                m_key = value;
                UpdateText();
            }
        }

        [SerializeField][Multiline] private string m_key;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateText();
        }

        public void UpdateText()
        {
            text = SingleInstance<LanguageManager>.Instance[m_key];
        }
    }
}
