using UnityEngine;

/// <summary>
/// Turns this object to face refObject every frame; does nothing while it is unset.
/// </summary>
public class LookAtScript : MonoBehaviour {

    public GameObject refObject;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if(refObject != null)
            transform.LookAt(refObject.transform);
    }
}
