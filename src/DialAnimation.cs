/*
 * Animates a dial with DOTween. While the dial is enabled, the whole object spins about its local
 * Z axis. On each request, its second child moves along Z and back once. Update turns the animate
 * flag into one press and ignores it while a press is still running.
 */
using DG.Tweening;
using UnityEngine;

public class DialAnimation : MonoBehaviour
{
    Sequence sequence;
    Tweener spin;

    public bool animate;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (animate && sequence == null)
        {
            animate = false;
            Animate();
        }
    }

    public void Animate()
    {
        ResetVairables();

        sequence = DOTween.Sequence();

        float duration = 0.2f;

        // The timeline is 0.3 s wait, 0.2 s to z = 0, 0.3 s wait, 0.2 s back to z = -0.3, so a
        // press lasts 1 s.
        sequence.AppendInterval(0.3f);
        sequence.Append(transform.GetChild(1).DOLocalMoveZ(0, duration).SetEase(Ease.InOutCirc));
        sequence.AppendInterval(0.3f);
        sequence.Append(transform.GetChild(1).DOLocalMoveZ(-0.3f, duration).SetEase(Ease.InOutCirc));

        sequence.OnComplete(() =>
        {
            // Clearing the field on completion is what lets Update accept the next press.
            sequence = null;
        });
    }

    void ResetVairables(bool reset = false)
    {
        if (sequence != null)
        {
            sequence.Kill(false);
            sequence = null;
        }

        // Passing true puts the child at the origin instead; Animate uses the default, so every
        // press starts from z = -0.3.
        if (reset)
        {
            transform.GetChild(1).localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            transform.GetChild(1).localPosition = new Vector3(0, 0, -0.3f);
        }
    }

    public void OnEnable()
    {
        // One full turn every 60 s, repeated until the dial is disabled.
        spin = transform.DOLocalRotate(new Vector3(0, 0, 360), 60, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
    }

    void OnDisable()
    {
        // Killing the spin on disable lets the next OnEnable start a fresh loop without stacking
        // rotations.
        spin.Kill();
    }
}
