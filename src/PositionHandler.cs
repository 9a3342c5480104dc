/*
 * Holds per-element layout settings set in the Inspector. IsIphoneX always returns false, so any
 * caller takes its non-iPhone-X path.
 */
using UnityEngine;
using UnityEngine.UI;

public class PositionHandler : MonoBehaviour
{
    public bool changePos, changeSize;

    public Vector2 iphonePosition, iphonesize;

    public Color color;

    public int AxisPosition = -1;

    public bool stretchElement;
    public int stretchSides;
    public float stretchValue;

    void Start()
    {
    }

    public static bool IsIphoneX()
    {
        return(false);
    }
}
