using UnityEngine;
using UnityEngine.Networking;

public class FollowCamera : NetworkBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Runs once, so the object faces where the camera was at spawn and does not turn to follow
        // it afterwards.
        transform.LookAt(Camera.main.transform);
    }

    // Update is called once per frame
    void Update()
    {
        if (!isLocalPlayer) return;
        transform.position = Camera.main.transform.position;
    }
}
