using UnityEngine;

public class MaxWidth : MonoBehaviour
{
    public int maxWidth;
    RectTransform _rectTransform;

    /// <summary>
    /// Caches the RectTransform; Update assumes it and a parent RectTransform exist.
    /// </summary>
    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // While the parent is at least maxWidth wide the width is clamped there; otherwise it
        // tracks the parent's width every frame.
        if (transform.parent.GetComponent<RectTransform>().rect.width >= maxWidth)
        {
            _rectTransform.sizeDelta = new Vector2(maxWidth, _rectTransform.sizeDelta.y);
        }
        else
        {
            _rectTransform.sizeDelta = new Vector2(transform.parent.GetComponent<RectTransform>().rect.width, _rectTransform.sizeDelta.y);
        }
    }
}
