/*
 * Plays a one-shot reveal when the plane appears, then hands control to the game manager. Start
 * hides a camera child, scales up the mask, scales in the content while fading in its move image,
 * and fades in the activator sprites. The fade starts at child 6 and spreads outward in pairs.
 * When the sequence ends, the clock is placed.
 */
using DG.Tweening;
using UnityEngine;

public class PlaneAnimator : MonoBehaviour
{
    Sequence sequence;

    float speed = 0.1f;
    float fadeValue = 0.75f;

    void Start()
    {
        // Fixed child path under the main camera. Any change to that hierarchy makes this line
        // throw.
        Camera.main.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);

        sequence = DOTween.Sequence();

        sequence.Append(transform.GetChild(0).Find("Mask").DOScale(1.6f, 1f).SetEase(Ease.OutQuint));
        sequence.Append(transform.GetChild(0).Find("GameObject").DOScale(1, 0.3f).SetEase(Ease.OutQuint));
        sequence.Join(transform.GetChild(0).Find("GameObject").Find("MoveImage").GetComponent<SpriteRenderer>().DOFade(1, 0.5f).SetEase(Ease.OutQuint));

        Transform activators = transform.GetChild(0).Find("GameObject").Find("Activators");

        // Appended, so the activator fades start only after the scale-in step. Every Join below
        // starts at the same point.
        sequence.Append(activators.GetChild(6).GetComponent<SpriteRenderer>().DOFade(fadeValue, speed).SetEase(Ease.Linear));

        int offset = 2;

        // Pairs the two sides of child 6. Offset grows by 2 each pass, so i = 7,8,9,10,11 pairs
        // with children 5,4,3,2,1. The upper side starts half a step (0.05 s) later.
        for (int i = 7; i < 12; i++)
        {
            sequence.Join(activators.GetChild(i).GetComponent<SpriteRenderer>().DOFade(fadeValue, speed).SetDelay(speed / 2).SetEase(Ease.Linear));
            sequence.Join(activators.GetChild(i - offset).GetComponent<SpriteRenderer>().DOFade(fadeValue, speed).SetEase(Ease.Linear));
            offset += 2;
        }

        // Child 0 is last and gets the same half-step delay as the upper side.
        sequence.Join(activators.GetChild(0).GetComponent<SpriteRenderer>().DOFade(fadeValue, 0.1f).SetDelay(speed/2).SetEase(Ease.Linear));

        sequence.OnComplete(() =>
        {
            sequence = null;

            ARGameManager.instance.PlaceClock(false);
        });
    }

    void Update()
    {
    }
}
