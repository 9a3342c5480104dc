/*
 * Turns one-finger horizontal swipes into paging steps for a UI panel: Update reads touch 0,
 * classifies a finished stroke as a leftward or rightward swipe, and only when IsWithinRect agrees
 * does it move currentIndex by one, play a sound and click nextButton or prevButton. startPos and
 * endPos are shared between Update and IsWithinRect, so IsWithinRect judges the most recent
 * stroke. Other code drives the detector through startAnimation, isAnimating and UpperLimit, and
 * reads or sets the page through the index methods.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SwipeDetector : MonoBehaviour
{
    #region SwipeIndex
    /// <summary>
    /// Highest value currentIndex may reach by swiping; swipes keep the index within 0..UpperLimit,
    /// but SetIndex does not clamp.
    /// </summary>
    public int UpperLimit = 0;
    public bool startAnimation = false;
    public bool isAnimating = false;
    public int currentIndex = 0;
    #endregion

    Vector2 startPos, endPos;
    float swipeDistance = 0.5f;         // Only between -0.5 to 0.5 between 
    float minDistance = 100f;           // Minimum distance in pixels to consider it as swipe
    /// <summary>
    /// Set once a stroke has been accepted, so that stroke cannot step the page twice; a new touch
    /// or a non-swipe stroke clears it.
    /// </summary>
    public bool hasSwiped = false;
    public Button prevButton, nextButton;
    public bool checkForActivePanels = false;


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Only the first touch is read, and nothing is tracked unless startAnimation is on and
        // isAnimating is off, so strokes made while paging is paused are ignored.
        if (Input.touchCount > 0 && startAnimation && !isAnimating)
        {
            Vector2 normalizedResult = Vector2.zero;
            float pixelDist = 0;
            var touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    startPos = Input.GetTouch(0).position;
                    hasSwiped = false;
                    break;
                    case TouchPhase.Ended:
                    endPos = Input.GetTouch(0).position;

                    pixelDist = Vector2.Distance(endPos, startPos);
                    normalizedResult = new Vector2(endPos.x - startPos.x, endPos.y - startPos.y);
                    normalizedResult.Normalize();

                    // Example: a stroke from (500,300) to (300,320) is about 201 pixels long with
                    // direction (-0.995, 0.0995); x is negative and |y| is under 0.5, so this
                    // branch runs and the index goes up.
                    if(normalizedResult.x < 0 && normalizedResult.y > -swipeDistance && normalizedResult.y < swipeDistance && pixelDist > minDistance)
                    {
                        //right swipe
                        if (!hasSwiped)
                        {
                            hasSwiped = true;
                            if (currentIndex < UpperLimit)
                            {
                                if (IsWithinRect())
                                {
                                    ARSoundManager.instance.PlaySwipeSound();
                                    currentIndex++;
                                    nextButton.onClick.Invoke();
                                }
                            }
                        }

                    }
                    else if (normalizedResult.x > 0 && normalizedResult.y > -swipeDistance && normalizedResult.y < swipeDistance && pixelDist > minDistance)
                    {
                        if (!hasSwiped)
                        {
                            hasSwiped = true;
                            // left swipe
                            if (currentIndex > 0)
                            {
                                if (IsWithinRect())
                                {
                                    
                                    ARSoundManager.instance.PlaySwipeSound();
                                    currentIndex--;
                                    prevButton.onClick.Invoke();
                                }
                            }
                        }
                    }
                    else
                    {
                        // A stroke too short or too steep counts as no swipe and resets the guard.
                        hasSwiped = false;
                    }
                    break;

                case TouchPhase.Canceled:
                    break;
            }



        }
    }

    /// <summary>
    /// Maps both stroke ends into the parent's local space with a null camera, then tests them
    /// against this RectTransform's rect, shifting the vertical bounds by anchoredPosition.y.
    /// Horizontally it only needs the end to lie right of xMin and the start left of xMax.
    /// </summary>
    public bool IsWithinRect()
    {
        Vector2 localStart,localEnd;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), startPos,
                                                        null, out localStart);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), endPos,
                                                       null, out localEnd);

        var r = transform.GetComponent<RectTransform>();
        var f = r.rect;
        bool result = localEnd.x >= f.xMin && localStart.x <= f.xMax &&
                        localEnd.y >= f.yMin + r.anchoredPosition.y && localEnd.y <= f.yMax + r.anchoredPosition.y &&
                        localStart.y >= f.yMin + r.anchoredPosition.y && localStart.y <= f.yMax + r.anchoredPosition.y;

        // With checkForActivePanels on, the rectangle result is not used: the answer is true
        // unless the settings or activity panel is open.
        if (checkForActivePanels)
        {
            if ((ARGameManager.instance.settingsPanel.activeSelf) || (ARGameManager.instance.activityPanel.activeSelf))
            {
                return false;
            }
            return true;
        }

        return result;
    }

    public int GetIndex()
    {
        return currentIndex;
    }

    public void ResetIndex()
    {
        currentIndex = 0;
    }

    public void SetIndex(int index)
    {
        currentIndex = index;
    }
}
