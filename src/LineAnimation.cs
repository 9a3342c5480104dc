/*
 * Plays a one-shot drop of its first child, a line sprite, onto clock, reveals its second child,
 * then destroys its own game object.
 */
using UnityEngine;
using DG.Tweening;

public class LineAnimation : MonoBehaviour {

    public GameObject clock;
    public Transform line, circle;
    Sequence sequence;
	// Use this for initialization
	void Start () {
		
	}
    public void Animate()
    {
        line = transform.GetChild(0);
        circle = transform.GetChild(1);

        line.localScale = new Vector3(0.01f, 1.5f, 1.0f);
        line.position = new Vector3(transform.position.x, clock.transform.position.y + 10.0f, transform.position.z);

        sequence = DOTween.Sequence();
        // The line falls from 10 units above clock to 0.96 above it in 2 s, fading in over the
        // first second. The circle then appears, and the line reaches clock's y while its height
        // shrinks to 0 in 0.1 s. The object is destroyed 0.5 s later, 2.6 s in all.
        sequence.Append(line.DOMoveY(clock.transform.position.y + 0.96f, 2).SetEase(Ease.InOutSine));
        sequence.Join(line.GetComponent<SpriteRenderer>().DOFade(1.0f, 1.0f).SetEase(Ease.InOutSine));
        sequence.AppendCallback(()=> {
            circle.gameObject.SetActive(true);
        });

        sequence.Append(line.DOMoveY(clock.transform.position.y, 0.1f).SetEase(Ease.InOutSine));
        sequence.Join(line.DOScaleY(0.0f, 0.1f).SetEase(Ease.InOutSine));

        sequence.AppendInterval(0.5f);
        sequence.OnComplete(()=> {
            sequence = null;
            Destroy(this.gameObject);
        });
    }

    
    // Update is called once per frame
    void Update () {
        
	}
}
