/*
 * Scrolls two background strips left while the object is enabled. Each strip moves from its
 * current anchored X to -884 and restarts in an endless loop, the dark one every 7.5 s and the
 * light one every 15 s, so the dark strip moves at twice the speed. OnDisable kills both loops and
 * puts both strips back at the origin.
 */
using DG.Tweening;
using UnityEngine;

public class BuyPremiumAnimator : MonoBehaviour
{
    public RectTransform darkGreen;
    public RectTransform lightGreen;

    Sequence sequence;
    Sequence sequence1;

    private void OnEnable()
    {
        sequence = DOTween.Sequence();
        // 884 units in 7.5 s is about 118 units per second, against about 59 for the light strip.
        sequence.Append(darkGreen.DOAnchorPosX(-884, 7.5f).SetEase(Ease.Linear));
        sequence.SetLoops(-1);

        sequence1 = DOTween.Sequence();
        sequence1.Append(lightGreen.DOAnchorPosX(-884, 15).SetEase(Ease.Linear));
        sequence1.SetLoops(-1);
    }

    private void OnDisable()
    {
        if (sequence != null)
        {
            sequence.Kill(false);
            sequence = null;
        }

        if (sequence1 != null)
        {
            sequence1.Kill(false);
            sequence1 = null;
        }

        // OnEnable tweens from wherever the strips are, so resetting to (0, 0) here makes every
        // loop start from the same place.
        var start = new Vector2(0, 0);
        darkGreen.anchoredPosition = start;
        lightGreen.anchoredPosition = start;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
