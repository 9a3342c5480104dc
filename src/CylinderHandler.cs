using UnityEngine;

public class CylinderHandler : MonoBehaviour
{
    public bool pickedUp;
    public int i;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
        ChangeMaterialColor();
    }

    private void OnDisable()
    {
        
    }

    /// <summary>
    /// The colour is chosen again on every enable, because the multiplayer index can differ between
    /// sessions.
    /// </summary>
    public void ChangeMaterialColor()
    {
        // The materials getter returns instance copies, so the colour change affects only this
        // renderer.
        var material = GetComponent<MeshRenderer>().materials[0];
        if (ARGameManager.instance.isMultiPlayerMode)
            i = CustomNetworkManager.instance.pipeline.index;
        else
            i = 0;
        // In single-player the colour is always the first entry in playerColors.
        material.color = ARGameManager.instance.playerColors[i];
    }
}
