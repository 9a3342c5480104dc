using UnityEngine;

public partial class ARGameManager
{
    /// <summary>
    /// Where the clock goes: the point on the detected plane that the blueprint is spawned at.
    /// </summary>
    public Vector3 planePosition;
}
