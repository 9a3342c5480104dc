using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour {

    public Transform cubeA;
    public Transform cubeB;

    void Start() {
        // No tween recycling, safe mode on, only errors logged; called before any tween is
        // created.
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);


        // Simple move up and down using a shortcut
        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);

        // Simple move up and down via a direct TO tween using a lambda
        DOTween.To(()=> cubeB.position, x=> cubeB.position = x, new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
    }
}
