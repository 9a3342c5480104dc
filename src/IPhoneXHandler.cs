/*
 * Moves this object's RectTransform to the anchored position in sizeDelta, and applies scale when
 * changeScale is set, once in Start if IsIphoneX returns true; IsIphoneX as shown returns false.
 */
using UnityEngine;

public class IPhoneXHandler : MonoBehaviour {

    public Vector2 sizeDelta;
    public bool changeScale;
    public Vector2 scale;

    void Start()
    {
        if (IsIphoneX())
        {
            transform.GetComponent<RectTransform>().anchoredPosition = sizeDelta;
            if(changeScale)
            {
                transform.GetComponent<RectTransform>().localScale = scale;
            }
        }
    }

    void Update()
    {

    }

    public static bool IsIphoneX()
    {
        return false;
    }
}
