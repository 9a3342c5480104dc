using UnityEngine;

public partial class RippleEffectHandler
{
    /// <summary>
    /// Twelve places round the clock, in this object's local space, one per hour (inspector value).
    /// </summary>
    public Vector3[] positions = new Vector3[12];
}
