using DG.Tweening;
using UnityEngine;

public class Sequences : MonoBehaviour {

    public Transform target;

    void Start() {
        // Create a sequence
        Sequence sequence = DOTween.Sequence();
        // Append adds to the end of a sequence
        sequence.Append(target.DOMoveY(2,1));
        // Join adds to the last appended tween
        sequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));
        sequence.Append(target.DOScaleY(0.2f, 1));
        // Insert at a specific time (0 for start), lasting as long as the whole sequence
        sequence.Insert(0, target.DOMoveX(4, sequence.Duration()).SetRelative());
        // Forward, back, forward, back: ends at the start state after 8s.
        sequence.SetLoops(4, LoopType.Yoyo);
    }
}
