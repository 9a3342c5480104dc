/*
 * Pauses this object's ParticleSystem as soon as it starts; Update does nothing.
 */
using UnityEngine;
public class ARParticleHandler : MonoBehaviour
{
    void Start()
    {
        GetComponent<ParticleSystem>().Pause();
    }
    void Update()
    {
    }
}
