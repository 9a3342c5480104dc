/*
 * Turns a pointer release into a button click only if the pointer is still over the element, so
 * pressing and then dragging off cancels the tap. Enter and exit events keep pointerOver up to
 * date. On release the code takes one of three paths: it ignores swipes, it plays a closing
 * animation for an instruction panel, or it clicks plainly. Each path plays the tap sound, invokes
 * the Button's onClick and clears pointerOver.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonPointer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool pointerOver;

    public bool hasSwipeArea;
    public SwipeDetector swipeDetector;

    public bool isInstruction;
    public GameObject mainText;
    /// <summary>
    /// Holds the running close animation. While it is non-null, further taps on an instruction
    /// panel are ignored.
    /// </summary>
    Sequence sequence;

    void Start()
    {

    }

    void Update()
    {

    }

    private void OnDisable()
    {
        // Killing the sequence stops its OnComplete from running, so a disabled panel will not
        // click later or swap in mainText.
        if(sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if(hasSwipeArea)
        {
            // A release that ends a swipe is not treated as a tap.
            if(!swipeDetector.hasSwiped)
            {
                if(pointerOver)
                {
                    ARSoundManager.instance.PlayButtonTap();

                    transform.GetComponent<Button>().onClick.Invoke();
                    pointerOver = false;
                }
            }
        }
        else if(isInstruction)
        {
            if (pointerOver && sequence == null)
            {
                ARSoundManager.instance.PlayButtonTap();

                sequence = DOTween.Sequence();
                // Slides the parent to y = -450 while the black background fades out, both over
                // 0.2 s. The click and the panel swap wait until both have finished.
                sequence.Append(transform.parent.GetComponent<RectTransform>().DOAnchorPosY(-450, 0.2f).SetEase(Ease.Linear));
                sequence.Join(ARGameManager.instance.blackBG.GetComponent<Image>().DOFade(0, 0.2f).SetEase(Ease.Linear));
                sequence.OnComplete(()=> {
                    transform.GetComponent<Button>().onClick.Invoke();
                    sequence = null;
                    pointerOver = false;
                    gameObject.SetActive(false);
                    mainText.SetActive(true);
                });
            }
        }
        else
        {
            if (pointerOver)
            {
                ARSoundManager.instance.PlayButtonTap();

                transform.GetComponent<Button>().onClick.Invoke();
                pointerOver = false;
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerOver = false;
    }
}
