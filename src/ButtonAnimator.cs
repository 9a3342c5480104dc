/*
 * Plays a looping pulse on four child UI images with DOTween: over one second the children's
 * RectTransforms grow to 575, 500, 425 and 350 units square, while the first three images fade to
 * alpha 0, 0.1 and 0.2. Setting animate starts or restarts the loop once, because Update clears
 * the flag. Setting stopAnimate calls AnimateButton a single time.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ButtonAnimator : MonoBehaviour
{
    Sequence animationSequence;
    public bool animate;
    internal bool stopAnimate;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (animate)
        {
            // Clearing the flag makes it a one-shot trigger, so the sequence is built once per
            // request and not on every frame.
            animate = false;

            // Any earlier loop is killed first, so two pulses never tween the same images at once.
            if (animationSequence != null)
            {
                animationSequence.Kill(false);
                animationSequence = null;
            }

            animationSequence = DOTween.Sequence();

            // Append starts the first tween at time zero and every Join runs alongside it, so all
            // seven tweens share one 1 s window.
            animationSequence.Append(transform.GetChild(0).GetComponent<RectTransform>().DOSizeDelta(new Vector2(575, 575), 1).SetEase(Ease.Linear));
            animationSequence.Join(transform.GetChild(1).GetComponent<RectTransform>().DOSizeDelta(new Vector2(500, 500), 1).SetEase(Ease.Linear));
            animationSequence.Join(transform.GetChild(2).GetComponent<RectTransform>().DOSizeDelta(new Vector2(425, 425), 1).SetEase(Ease.Linear));
            animationSequence.Join(transform.GetChild(3).GetComponent<RectTransform>().DOSizeDelta(new Vector2(350, 350), 1).SetEase(Ease.Linear));

            animationSequence.Join(transform.GetChild(0).GetComponent<Image>().DOFade(0, 1).SetEase(Ease.Linear));
            animationSequence.Join(transform.GetChild(1).GetComponent<Image>().DOFade(0.1f, 1).SetEase(Ease.Linear));
            animationSequence.Join(transform.GetChild(2).GetComponent<Image>().DOFade(0.2f, 1).SetEase(Ease.Linear));

            // -1 loops forever; the next animate request kills this sequence and rebuilds it.
            animationSequence.SetLoops(-1);
        }

        // stopAnimate is internal, so only code in this assembly can set it, and it is cleared
        // before AnimateButton runs.
        if (stopAnimate)
        {
            stopAnimate = false;
            AnimateButton();
        }
    }

    public void AnimateButton()
    {

    }
}
