/*
 * Drives a looping three-sprite arrow animation with DOTween, in which every child slides down one
 * unit each half-second cycle while the top child fades in and the bottom child fades out. Update
 * starts the loop when animate is set and no sequence is running, and kills it once stopAnim is
 * set and the AR game manager reports a placed object. Animate always calls ResetVariables first,
 * so every build starts from the same positions and alphas.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ArrowAnimation : MonoBehaviour
{
    /// <summary>
    /// Null means no loop is running; Update and ResetVariables both rely on that to decide whether
    /// to build or kill.
    /// </summary>
    Sequence sequence;

    public bool animate;
    public bool stopAnim;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The null check keeps a running loop from being rebuilt every frame while animate stays
        // true.
        if (animate && sequence == null)
        {
            Animate();
        }

        if (stopAnim && ARGameManager.instance.placedObject)
        {
            if (sequence != null)
            {
                sequence.Kill(false);
                sequence = null;
            }
        }
    }

    public void ResetVariables()
    {
        if (sequence != null)
        {
            sequence.Kill(false);
            sequence = null;
        }

        // Child 0 starts invisible and children 1 and 2 fully opaque, matching the alphas Animate
        // tweens from; the RGB is read from child 0 and copied to all three.
        var color = transform.GetChild(0).GetComponent<SpriteRenderer>().color;
        color.a = 0;
        transform.GetChild(0).GetComponent<SpriteRenderer>().color = color;

        color.a = 1;
        transform.GetChild(1).GetComponent<SpriteRenderer>().color = color;

        color.a = 1;
        transform.GetChild(2).GetComponent<SpriteRenderer>().color = color;

        // Children get local Y 2, 1 and 0 in hierarchy order, and Animate moves each one unit down
        // from there: 2 to 1, 1 to 0, 0 to -1.
        int index = 2;
        foreach (Transform child in transform)
        {
            child.localPosition = new Vector3(0, index, 0);
            index--;
        }
    }

    public void Animate()
    {
        ResetVariables();

        sequence = DOTween.Sequence();
        // Join places every tween at time zero, so all five run together over the same 0.5 s.
        sequence.Join(transform.GetChild(0).DOLocalMoveY(1, 0.5f).SetEase(Ease.Linear));

        sequence.Join(transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(1, 0.5f).SetEase(Ease.Linear));

        sequence.Join(transform.GetChild(1).DOLocalMoveY(0, 0.5f).SetEase(Ease.Linear));

        sequence.Join(transform.GetChild(2).DOLocalMoveY(-1, 0.5f).SetEase(Ease.Linear));
        sequence.Join(transform.GetChild(2).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));

        // -1 repeats forever; the loop ends only through the Kill calls in Update or
        // ResetVariables.
        sequence.SetLoops(-1);
    }
}
