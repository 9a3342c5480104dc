using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class RippleEffectHandler : MonoBehaviour
{
    public GameObject ripplePrefab;
    public bool animate;
    /// <summary>
    /// Starts at 0, so the first ripple never uses position 0.
    /// </summary>
    int prevPositionIndex = 0;

    void Start()
    {
        StartCoroutine(CallAnimation());
    }

    /// <summary>
    /// Raises the flag once a second and restarts itself; Update consumes the flag.
    /// </summary>
    IEnumerator CallAnimation()
    {
        yield return new WaitForSeconds(1);
        animate = true;
        StartCoroutine(CallAnimation());
    }

    void Update()
    {
        if (animate)
        {
            animate = false;
            GameObject temp = Instantiate(ripplePrefab, transform);
            int random = prevPositionIndex;
            while (random == prevPositionIndex)
            {
                // Yields 0–11 and rerolls until it differs from the last one. positions needs 12
                // entries.
                random = Random.Range(1, 13) - 1;
            }
            temp.transform.localPosition = positions[random];
            temp.GetComponent<LineAnimation>().clock = transform.parent.gameObject;
            temp.GetComponent<LineAnimation>().Animate();
            prevPositionIndex  = random;
        }
    }
}
