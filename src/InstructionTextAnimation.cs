/*
 * Pulses this object's scale with a looping DOTween sequence. Update starts it once whenever
 * animate is set true, and StopAnimating settles the object back to scale 1.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class InstructionTextAnimation : MonoBehaviour {

    Sequence mainSeq;
    public bool continuous;
    public bool animate = true;
	public float speed = 0.3f;
	public float endSize = 1.05f;
	// Use this for initialization
	void Start () {
		
	}

    void Update()
    {
        if(animate)
        {
            // Cleared first so each request starts the animation once; setting animate true again
            // from elsewhere restarts it.
            animate = false;
            Animate();
        }
    }

    public void Animate()
    {
        if (mainSeq != null)
        {
            mainSeq.Kill();
            mainSeq = null;
        }
        transform.localScale = Vector3.one;
        mainSeq = DOTween.Sequence();
        mainSeq.Append(transform.DOScale(endSize, speed).SetEase(Ease.InOutSine));
        mainSeq.Append(transform.DOScale(1.0f, speed).SetEase(Ease.InOutSine));
		mainSeq.Append(transform.DOScale(endSize, speed).SetEase(Ease.InOutSine));
        mainSeq.Append(transform.DOScale(1.0f, speed).SetEase(Ease.InOutSine));
        // One loop is four legs of speed seconds, 1.2 s at the default. The random 1 to 2 s pause
        // is drawn once here, so every loop repeats the same pause.
        if (!continuous)
            mainSeq.AppendInterval(UnityEngine.Random.Range(1f, 2f));
        mainSeq.SetLoops(-1);
    }

    public void StopAnimating()
    {
        if (mainSeq != null)
        {
            mainSeq.Kill();
            mainSeq = null;
        }
        mainSeq = DOTween.Sequence();
        mainSeq.Append(transform.DOScale(1.0f, 0.2f).SetEase(Ease.Linear));

        mainSeq.OnComplete(delegate ()
        {
            mainSeq = null;
        });
    }
}
