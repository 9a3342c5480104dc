/*
 * Runs a looping loading animation while enabled. Mover hops to a random child of parent other
 * than the last one, then homeBase pulses, and the sequence's completion starts the next hop.
 * OnDisable stops the chain and puts mover, homeBase and the indices back to their starting
 * values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LoadingPanelAnimation : MonoBehaviour {

    Sequence sequence;
    public Transform mover, parent, homeBase;
    int randomChild,  prevChild;
	// Use this for initialization
	void Start () {
		
	}

    IEnumerator RandomLoadAnimation()
    {
        // Both indices start at 0, so the first hop never targets child 0; parent needs at least
        // two children for this loop to end.
        while(randomChild == prevChild)
        {
            randomChild = Random.Range(0, parent.childCount);
        }
        prevChild = randomChild;
        sequence = DOTween.Sequence();

        Vector3 newPos = parent.GetChild(randomChild).position;


        sequence.Append(mover.DOMove(newPos, 0.5f).SetEase(Ease.OutQuad));

        sequence.Append(homeBase.DOScale(0.5f, 0.25f).SetEase(Ease.OutQuad));

        sequence.Append(homeBase.DOScale(1.0f, 0.25f).SetEase(Ease.OutQuad));

        sequence.OnComplete(delegate ()
        {
            sequence = null;
            StartCoroutine(RandomLoadAnimation());
        });
        

        yield return null;
    }

    void OnEnable()
    {
        StartCoroutine(RandomLoadAnimation());
    }

    void OnDisable()
    {
        StopAllCoroutines();
        // Killing the sequence also keeps its OnComplete from starting another hop after disable.
        if(sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
        mover.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 100.0f);
        prevChild = 0;
        randomChild = 0;
        homeBase.localScale = Vector2.one;
    }
    // Update is called once per frame
    void Update () {
		
	}
}
