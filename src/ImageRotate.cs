/*
 * At start, swaps the RectTransform's width and height and gives it a quarter turn about Z. A
 * 200×100 rect becomes 100×200, so its rotated outline keeps the original proportions.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ImageRotate : MonoBehaviour 
{
    void Start () 
    {
        var rt = GetComponent<RectTransform>();
        var height = rt.rect.height;
        var width = rt.rect.width;
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, height);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, width);
        rt.rotation = Quaternion.Euler(0, 0, -90);
    }
}
