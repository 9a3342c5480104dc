/*
 * Plays pulse effects on a sprite-based highlight, taking its sprites from the first child (the
 * "ground" rings) and the second child (the "port" sprites). HighLight starts a looping pulse of
 * three ground rings. Animate plays that pulse once and, while a game is in progress, adds a
 * staggered rise-and-fade of the port sprites. Each entry point first kills the sequences stored
 * in the two fields and resets the sprites, so repeated calls restart cleanly instead of stacking
 * tweens. When a one-shot run ends, the whole object is deactivated.
 */
using DG.Tweening;
using UnityEngine;
using Ease = DG.Tweening.Ease;

public class HighlightAnimation : MonoBehaviour
{
    private Transform ground;
    private Transform port;
    public bool animate;
    /// <summary>
    /// Ground-ring pulse, shared by HighLight and Animate and killed by whichever runs next.
    /// </summary>
    private Sequence sequence;
    /// <summary>
    /// Port-sprite sequence, built only by Animate during play.
    /// </summary>
    private Sequence sequence1;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (animate)
        {
            // The flag is cleared before the call, so each time it is set to true the pulse
            // restarts only once.
            animate = false;
            HighLight();
        }
    }

    public void HighLight()
    {
        ground = transform.GetChild(0);

        // Resets every ring to scale 1 and full opacity, so a restart does not begin from a
        // half-faded, half-grown frame.
        foreach (Transform item in ground)
        {
            item.localScale = Vector3.one;
            var color = item.GetComponent<SpriteRenderer>().color;
            color.a = 1;
            item.GetComponent<SpriteRenderer>().color = color;
        }

        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
        sequence1?.Kill();

        sequence = DOTween.Sequence();

        // Requires at least three ground children with SpriteRenderers. Ring 0 grows to double
        // size and fades out over 0.5s. Rings 1 and 2 start growing 0.25s later, but their fades
        // are not delayed.
        sequence.Append(ground.GetChild(0).DOScale(2, 0.5f).SetEase(Ease.Linear));
        sequence.Join(ground.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));
        sequence.Join(ground.GetChild(1).DOScale(2, 0.5f).SetEase(Ease.Linear).SetDelay(0.25f));
        sequence.Join(ground.GetChild(1).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));
        sequence.Join(ground.GetChild(2).DOScale(2, 0.5f).SetEase(Ease.Linear).SetDelay(0.25f));
        sequence.Join(ground.GetChild(2).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));

        // A loop count of -1 repeats the pulse until it is killed.
        sequence.SetLoops(-1);
    }

    /// <summary>
    /// Same ground pulse as HighLight, but it plays once and ends by deactivating this GameObject.
    /// </summary>
    public void Animate()
    {
        ground = transform.GetChild(0);
        port = transform.GetChild(1);

        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
        sequence1?.Kill();

        foreach (Transform item in ground)
        {
            item.localScale = Vector3.one;
            var color = item.GetComponent<SpriteRenderer>().color;
            color.a = 1;
            item.GetComponent<SpriteRenderer>().color = color;
        }

        foreach (Transform item in port)
        {
            item.localScale = Vector3.one;
            // Port sprites start hidden at their parent's origin, so each one visibly rises from
            // there.
            item.localPosition = Vector3.zero;
            var color = item.GetComponent<SpriteRenderer>().color;
            color.a = 0;
            item.GetComponent<SpriteRenderer>().color = color;
        }

        sequence = DOTween.Sequence();

        sequence.Append(ground.GetChild(0).DOScale(2, 0.5f).SetEase(Ease.Linear));
        sequence.Join(ground.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));
        sequence.Join(ground.GetChild(1).DOScale(2, 0.5f).SetEase(Ease.Linear).SetDelay(0.25f));
        sequence.Join(ground.GetChild(1).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));
        sequence.Join(ground.GetChild(2).DOScale(2, 0.5f).SetEase(Ease.Linear).SetDelay(0.25f));
        sequence.Join(ground.GetChild(2).GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetEase(Ease.Linear));

        if (ARGameManager.instance.isPlaying)
        {
            sequence1 = DOTween.Sequence();
            // Stagger that grows by 0.1s per port child: the first starts at 0, the second at 0.1,
            // the third at 0.2.
            var delay = 0f;

            foreach (Transform item in port)
            {
                var seq = DOTween.Sequence();

                seq.AppendInterval(delay);
                seq.Join(item.DOLocalMoveZ(-5, 0.5f, false).SetDelay(delay).SetEase(Ease.Linear));
                // Fade in over 0.3s, then fade out over 0.2s after a 0.3s delay, so each sprite
                // flashes once during its 0.5s move.
                seq.Join(item.GetComponent<SpriteRenderer>().DOFade(1, 0.3f).SetEase(Ease.Linear));
                seq.Join(item.GetComponent<SpriteRenderer>().DOFade(0, 0.2f).SetDelay(0.3f).SetEase(Ease.Linear));

                sequence1.Join(seq);

                delay += 0.1f;
            }

            // During play, the port sequence decides when the object deactivates. Otherwise the
            // ground sequence decides.
            sequence1.OnComplete(() => { gameObject.SetActive(false); });
        }
        else
        {
            sequence.OnComplete(() => { gameObject.SetActive(false); });
        }
    }
}
