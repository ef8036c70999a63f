using UnityEngine;
using UnityEngine.UI;

namespace FlexiFramework.Tween.Components
{
    /// <summary>
    /// A sprite animation (e.g. a loading spinner): steps the Image on its object through the
    /// sprites over the duration.
    /// </summary>
    public class TweenSprites : TweenComponent
    {
        [SerializeField] protected Sprite[] sprites = new Sprite[0];

        protected override void Apply(float value)
        {
            var image = GetComponent<Image>();
            if (image && sprites.Length > 0)
                image.sprite = sprites[Mathf.Min((int)(value * sprites.Length), sprites.Length - 1)];
        }
    }
}
