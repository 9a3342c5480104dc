/*
 * Fades every child Image in from transparent and then spins the object around its Y axis forever.
 * Start zeroes each Image's alpha, joins one 0.25 second linear fade per Image so they all rise
 * together, and calls Animate when that fade finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class OuterDotAnimation : MonoBehaviour
{
    Sequence sequence;

    Sequence main;

    public bool animate, left;

    void Start()
    {
        foreach (Image image in GetComponentsInChildren<Image>())
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
        }

        main = DOTween.Sequence();

        foreach (Image image in GetComponentsInChildren<Image>())
        {
            main.Join(image.DOFade(1, 0.25f).SetEase(Ease.Linear));
        }

        main.OnComplete(Animate);
    }

    public void Animate()
    {
        // Each call builds a new sequence. With left set, it turns +360 degrees over 60 seconds;
        // otherwise it turns −360 over 30 seconds, at twice the speed.
        sequence = DOTween.Sequence();
        if (left)
            sequence.Append(transform.DOLocalRotate(new Vector3(0, 360, 0), 60, RotateMode.WorldAxisAdd).SetEase(Ease.Linear));
        else
            sequence.Append(transform.DOLocalRotate(new Vector3(0, -360, 0), 30, RotateMode.WorldAxisAdd).SetEase(Ease.Linear));
        // A loop count of −1 repeats the turn without end.
        sequence.SetLoops(-1);
    }
}
