/*
 * Runs a three-panel activity screen: an activity list, a distance-based level list with a
 * progress bar, and a stats panel. Header buttons or swipes through SwipeDetector choose the
 * panel. OnEnable shows the first panel without animation. SetPanel recolours the header, moves
 * its indicator and slides the old panel out and the new one in with a DOTween sequence, while
 * detector.isAnimating blocks other switches. Opening the level panel calls SetByDistance through
 * InitializeLevelPanel, which fills minValue, maxValue and gradientColorIndex. From those it works
 * out percentage and posX, which AnimateLevelBar uses once the slide completes. SetByHighScore
 * colours one activity's achievement rows.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class ActivityHandler : MonoBehaviour
{
    /// <summary>
    /// Child i of this content is the activity row that SetByHighScore uses for index i. Its
    /// grandparent holds the child named "Scrollbar Vertical" that gets reset.
    /// </summary>
    public Transform activityScrollContent;
    public Transform levelScrollContent;
    public Transform levelBar;

    /// <summary>
    /// Panel i belongs to header child i + 1.
    /// </summary>
    public Transform[] panels;
    /// <summary>
    /// Child 0 is the sliding indicator and children 1 and up are the TextMeshPro buttons, so
    /// header.childCount - 1 should equal panels.Length.
    /// </summary>
    public Transform header;
    /// <summary>
    /// The panel now on screen, which is the one slid out on the next switch.
    /// </summary>
    private Transform currentPanel;

    public TextMeshProUGUI[] statsText;

    public Color darkColor;
    public Color lightColor;

    private Sequence sequence;
    private Sequence panelAnimation;

    private int panelIndex;

    /// <summary>
    /// Distance bounds in metres of the level range the player is in, written by SetByDistance and
    /// read by InitializeLevelPanel.
    /// </summary>
    public float minValue;
    public float maxValue;

    /// <summary>
    /// Full bar width in UI units; posX is this times the reached fraction, so 50 percent gives
    /// 450.
    /// </summary>
    private int totalLevelBarWidth = 900;
    /// <summary>
    /// Holds a percent inside InitializeLevelPanel, then a 0 to 1 fraction that AnimateLevelBar
    /// also uses as its duration in seconds.
    /// </summary>
    private float percentage;
    private float posX;

    /// <summary>
    /// Indexes into ARGameManager.instance.playerColors for the bar's two gradient images,
    /// overwritten by SetByDistance.
    /// </summary>
    int[] gradientColorIndex = new int[] { 1, 2 };

    /// <summary>
    /// Set by OnEnable so that the next Update scrolls the activity list back.
    /// </summary>
    private bool reset;

    public SwipeDetector detector;

    public ActivityHandler instance;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void OnEnable()
    {
        // Resets the detector's swipe index and snaps to panel 0 so the screen always opens on the
        // first panel.
        detector.ResetIndex();
        SetPanel(false, 0);
        reset = true;
    }

    void Update()
    {
        if (reset)
        {
            // Sets the activity list's vertical scrollbar value to 1 on the first frame after
            // enabling, then clears the flag so later frames skip it.
            activityScrollContent.parent.parent.Find("Scrollbar Vertical").GetComponent<Scrollbar>().value = 1;
            reset = false;
        }
    }

    public void AnimateOnSwipe()
    {
        AnimatePanel(detector.GetIndex());
    }

    public void AnimatePanel(int index)
    {
        // Ignores taps and swipes while a slide is still running, because panelIndex and
        // currentPanel have already moved to the target.
        if (detector.isAnimating) return;

        SetPanel(true, index);
    }

    private void SetPanel(bool animatePanel, int index)
    {
        // Shifted by one because header child 0 is the indicator.
        int buttonIndex = index + 1;
        if (animatePanel)
        {
            // Choosing the panel already shown does nothing.
            if(panelIndex != index)
            {

                // A leftover sequence is killed before a new one is built on the same panels.
                if(panelAnimation != null)
                {
                    panelAnimation.Kill();
                    panelAnimation = null;
                }

                // Cleared only in the sequence's OnComplete, or in OnDisable if the object is
                // disabled mid-slide.
                detector.isAnimating = true;
                for (int i = 1; i < header.childCount; i++)
                {
                    Transform button = header.GetChild(i);
                    if (i == buttonIndex)
                    {
                        button.GetComponent<TextMeshProUGUI>().DOColor(darkColor, 0.3f).SetEase(Ease.Linear);
                        // The indicator slides to the chosen button's world x over the same 0.3 s
                        // as the colour fade.
                        header.GetChild(0).DOMoveX(button.position.x, 0.3f).SetEase(Ease.Linear);
                    }
                    else
                    {
                        button.GetComponent<TextMeshProUGUI>().DOColor(lightColor, 0.3f).SetEase(Ease.Linear);
                    }
                }

                panelAnimation = DOTween.Sequence();

                Transform newPanel = panels[index];
                // X offset that places a panel off screen, and then the x the old panel leaves to;
                // its sign picks the slide direction.
                int direction = 1800;

                switch (index)
                {
                    // The first panel always enters from the left (-1800), so the old one leaves
                    // right (+1800). The list is also scrolled back to the top value.
                    case 0:
                        newPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-direction, 0);
                        activityScrollContent.parent.parent.Find("Scrollbar Vertical").GetComponent<Scrollbar>().value = 1;
                        break;

                    case 1:
                        // From panel 0 the middle panel enters from the right and the old one
                        // leaves left; from panel 2 it enters from the left and the old one leaves
                        // right.
                        if (panelIndex == 0)
                        {
                            direction = -direction;
                        }

                        newPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-direction, 0);
                        InitializeLevelPanel();
                        break;

                    case 2:
                        // The last panel enters from the right and the old one leaves to -1800.
                        // Stats text is refreshed before it becomes visible.
                        newPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(direction, 0);
                        direction = -direction;

                        CheckAndUnlockStats();
                        break;

                    default:
                        break;
                }


                // Overshoot of 100 units. With direction +1800 the offset is -100: the old panel
                // first nudges to -100, then leaves for +1800, while the new panel overshoots to
                // +100 and settles at 0.
                int offset = 100;
                if (direction > 0)
                    offset = -offset;

                // Timeline is 0.1 s nudge, a 0.2 s joined slide of both panels, a 0.1 s settle and
                // a 0.1 s pause, 0.5 s before OnComplete.
                panelAnimation.Append(currentPanel.GetComponent<RectTransform>().DOAnchorPosX(offset, 0.1f).SetEase(Ease.Linear));
                panelAnimation.Append(currentPanel.GetComponent<RectTransform>().DOAnchorPosX(direction, 0.2f).SetEase(Ease.Linear));

                panelAnimation.Join(newPanel.GetComponent<RectTransform>().DOAnchorPosX(-offset, 0.2f).SetEase(Ease.Linear));
                panelAnimation.Append(newPanel.GetComponent<RectTransform>().DOAnchorPosX(0, 0.1f).SetEase(Ease.Linear));

                panelAnimation.AppendInterval(0.1f);

                // Unlocks switching, and for the level panel starts the bar fill only after the
                // panel has settled, using values InitializeLevelPanel stored.
                panelAnimation.OnComplete(() =>
                {
                    panelAnimation = null;
                    detector.isAnimating = false;

                    if(index == 1)
                    {
                        AnimateLevelBar();
                    }
                });

                // Updated at once rather than on completion, so a later switch compares against
                // the target panel.
                panelIndex = index;
                currentPanel = panels[index];

                // Keeps the swipe detector's index in step when the switch came from a header tap.
                detector.SetIndex(index);
            }
        }
        else
        {
            // Instant layout: the chosen panel sits at 0, every other panel at +1800 off screen,
            // and the colours and indicator are set with no tween.
            detector.isAnimating = false;
            for (int i = 1; i < header.childCount; i++)
            {
                Transform button = header.GetChild(i);
                if (i == buttonIndex)
                {
                    button.GetComponent<TextMeshProUGUI>().color = darkColor;
                    header.GetChild(0).position = button.position;
                    panels[i - 1].GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
                else
                {
                    button.GetComponent<TextMeshProUGUI>().color = lightColor;
                    panels[i - 1].GetComponent<RectTransform>().anchoredPosition = new Vector2(1800, 0);
                }
            }

            // Records panel 0 as current, which is the index OnEnable passes.
            panelIndex = 0;
            currentPanel = panels[0];
        }
    }

    public void InitializeLevelPanel()
    {
        // Scrolls the level list back like the activity list.
        levelScrollContent.parent.parent.Find("Scrollbar Vertical").GetComponent<Scrollbar>().value = 1;

        Transform mask = levelBar.GetChild(0).Find("Mask");

        // Runner label is made fully transparent here; AnimateLevelBar fades it in after the bar
        // grows.
        TextMeshProUGUI text = levelBar.GetChild(0).Find("Knob").Find("Runner").GetChild(0).GetComponent<TextMeshProUGUI>();
        Color color = text.color;
        color.a = 0;
        text.color = color;

        // SetByDistance runs first, since the calculation below reads the minValue, maxValue and
        // gradientColorIndex it writes.
        float distance = FitnessHandler.instance.GetDistanceTravelled();
        SetByDistance(distance);

        string distanceText = String.Empty;

        // At 1609 metres and above the label shows miles with two decimals, so 2413.5 gives "1.50
        // mi"; below that, 804.5 gives "804.50 m".
        if(distance >= 1609)
        {
            distanceText = (distance / 1609f).ToString("0.00") + " mi";
        }
        else
        {
            distanceText = distance.ToString("0.00") + " m";
        }
        
        text.text = distanceText;

        // Starting width is 5.5 percent of 900, that is 49.5 units, so the fill tween always
        // starts from this small stub.
        percentage = 5.5f;
        posX = totalLevelBarWidth * (percentage / 100f);
        mask.GetComponent<RectTransform>().sizeDelta = new Vector2(posX, 50);
        levelBar.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(posX, 50);

        // Each x is set to half the width, as AnimateLevelBar also does while the width grows.
        mask.GetComponent<RectTransform>().anchoredPosition = new Vector2(posX/2f, 0);
        levelBar.GetChild(0).GetComponent<RectTransform>().anchoredPosition= new Vector2(posX / 2f, 0);

        float minValuePercentage = 10;
        // Lower cutoff at 10 percent of the range: with minValue 100 and maxValue 1000 it is 190.
        // Distance 550 gives (550 - 100) * 100 / 900 = 50 percent; distance 190 or less, or
        // maxValue or more, keeps 5.5.
        float posXOffset = minValuePercentage * (maxValue - minValue) / 100f + minValue;

        if (distance < maxValue && distance > posXOffset)
        {
            percentage = (distance - minValue) * 100f / (maxValue - minValue);
        }

        // Turned into a fraction, so 50 becomes 0.5 and posX becomes 450.
        percentage = percentage / 100f;
        posX = totalLevelBarWidth * (percentage);

        // Gradient ends are taken from the colour indices SetByDistance chose for the reached and
        // next levels.
        mask.transform.GetChild(0).GetComponent<Image>().color = ARGameManager.instance.playerColors[gradientColorIndex[0]];
        mask.transform.GetChild(1).GetComponent<Image>().color = ARGameManager.instance.playerColors[gradientColorIndex[1]];
    }

    public void AnimateLevelBar()
    {
        Transform mask = levelBar.GetChild(0).Find("Mask");
        TextMeshProUGUI text = levelBar.GetChild(0).Find("Knob").Find("Runner").GetChild(0).GetComponent<TextMeshProUGUI>();
        // Target width and x come from the posX that InitializeLevelPanel stored.
        Vector2 size = new Vector2(posX, 50);

        sequence = DOTween.Sequence();

        // The fraction is also the duration, so 0.5 fills to 450 units in 0.5 s and a bar at 0.055
        // takes 0.055 s.
        sequence.Append(mask.GetComponent<RectTransform>().DOSizeDelta(size, percentage).SetEase(Ease.Linear));
        sequence.Join(levelBar.GetChild(0).GetComponent<RectTransform>().DOSizeDelta(size, percentage).SetEase(Ease.Linear));

        sequence.Join(mask.GetComponent<RectTransform>().DOAnchorPosX(posX / 2f, percentage).SetEase(Ease.Linear));
        sequence.Join(levelBar.GetChild(0).GetComponent<RectTransform>().DOAnchorPosX(posX / 2f, percentage).SetEase(Ease.Linear));

        // The runner label fades in for 0.1 s only after the width and position tweens end.
        sequence.Append(text.DOFade(1, 0.1f).SetEase(Ease.Linear));

        sequence.OnComplete(() =>
        {
            sequence = null;
        });
    }

    public void SetByDistance(float distance)
    {
        bool setdarkColor = false;
        bool setBestSprite = false;

        // Rows are read in sibling order, so the last reached row sets minValue and the first row
        // not reached after it sets maxValue; rows should be in ascending distance.
        foreach (Transform child in levelScrollContent)
        {
            // Six colours cycle with sibling position: row 7 uses colour 1.
            int colorIndex = child.GetSiblingIndex() % 6;

            Transform parent = child.GetChild(0).GetChild(0);
            parent.GetChild(0).GetComponent<Image>().color = darkColor;

            // Target is parsed from the row's value text, and a label containing "MILE" turns it
            // into metres at 1609 per unit. For rows 100, 500 and "1 MILE" at distance 600,
            // minValue ends at 500 and maxValue at 1609.
            float achievementValue = float.Parse(parent.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text);
            bool isKm = parent.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text.Contains("MILE");
            if (isKm)
            {
                achievementValue *= 1609;
            }
            // A row counts as reached when the distance is at least its target in metres.
            bool colorCriteria = distance >= achievementValue;
            if (colorCriteria)
            {
                parent.GetComponent<Image>().color = ARGameManager.instance.playerColors[colorIndex];
                parent.GetChild(1).GetComponent<Image>().color = ARGameManager.instance.playerColors[colorIndex];

                foreach (Transform grandChild in parent.GetChild(1))
                {
                    grandChild.GetComponent<TextMeshProUGUI>().color = darkColor;
                }

                //Setting left title
                foreach (TextMeshProUGUI textBox in child.GetChild(1).GetComponentsInChildren<TextMeshProUGUI>())
                {
                    textBox.GetComponent<TextMeshProUGUI>().color = ARGameManager.instance.playerColors[colorIndex];
                }

                // Later reached rows overwrite these, leaving minValue at the highest reached
                // target.
                setdarkColor = true;
                minValue = achievementValue;
                gradientColorIndex[0] = colorIndex;
            }
            else
            {
                parent.GetComponent<Image>().color = ARGameManager.instance.activatorDarkColors[colorIndex];
                parent.GetChild(1).GetComponent<Image>().color = darkColor;

                foreach (Transform grandChild in parent.GetChild(1))
                {
                    grandChild.GetComponent<TextMeshProUGUI>().color = ARGameManager.instance.activatorDarkColors[colorIndex];
                }


                //Setting left title
                foreach (TextMeshProUGUI textBox in child.GetChild(1).GetComponentsInChildren<TextMeshProUGUI>())
                {
                    textBox.GetComponent<TextMeshProUGUI>().color = ARGameManager.instance.activatorDarkColors[colorIndex];
                }

                // Before any row is reached, only a row whose target truncates to 100, with
                // distance under 100, sets a range: 0 to 100 with gradient start colour 5.
                // Otherwise minValue and maxValue keep their earlier values.
                if (!setdarkColor)
                {
                    if ((int)achievementValue == 100 && distance < 100f)
                    {
                        setdarkColor = true;
                        setBestSprite = true;

                        minValue = 0;
                        maxValue = achievementValue;

                        gradientColorIndex[0] = 5;
                        gradientColorIndex[1] = colorIndex;

                    }
                }
                else if (!setBestSprite)
                {
                    // First unreached row after a reached one closes the range; setBestSprite
                    // stops later rows from moving maxValue.
                    setBestSprite = true;
                    maxValue = achievementValue;
                    gradientColorIndex[1] = colorIndex;
                }
            }
        }
    }

    public void SetByHighScore(int value, int index, bool duration = false, float val = 0)
    {
        // Achievement rows sit under the activity row's "Parent" child, and that row's index
        // modulo 6 picks one colour for all of them.
        Transform obstacleScroll = activityScrollContent.GetChild(index).Find("Parent");
        int mainColorIndex = index % 6;

        foreach (Transform child in obstacleScroll)
        {
            Color color = ARGameManager.instance.playerColors[mainColorIndex];

            Transform parent = child.GetChild(0);

            parent.GetChild(0).GetComponent<Image>().color = darkColor;

            bool colorCriteria = false;

            if (duration)
            {
                // In duration mode val -1 marks no recorded result and leaves every row unreached;
                // otherwise smaller is better.
                if(((int)val) != -1)
                {
                    // Only the first two characters of the value text are parsed, so the text
                    // needs at least two and they must form a number: val 45 against "60" is
                    // reached.
                    float achievementValue = float.Parse(parent.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text.Substring(0, 2));
                    colorCriteria = val <= achievementValue;
                }
                else
                {
                    colorCriteria = false;
                }
            }
            else
            {
                // Count mode needs a whole-number value text, and a score at or above it is
                // reached.
                int achievementValue = int.Parse(parent.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text);
                colorCriteria = value >= achievementValue;
            }

            if (colorCriteria)
            {
                parent.GetComponent<Image>().color = color;

                child.GetChild(1).GetComponent<TextMeshProUGUI>().color = color;
                parent.GetChild(1).GetComponent<Image>().color = color;

                foreach (Transform grandChild in parent.GetChild(1))
                {
                    grandChild.GetComponent<TextMeshProUGUI>().color = darkColor;
                }

            }
            else
            {
                parent.GetComponent<Image>().color = ARGameManager.instance.activatorDarkColors[mainColorIndex];
                child.GetChild(1).GetComponent<TextMeshProUGUI>().color = ARGameManager.instance.activatorDarkColors[mainColorIndex];
                
                parent.GetChild(1).GetComponent<Image>().color = darkColor;
                foreach (Transform grandChild in parent.GetChild(1))
                {
                    grandChild.GetComponent<TextMeshProUGUI>().color = ARGameManager.instance.activatorDarkColors[mainColorIndex];
                }
            }
        }
    }

    /// <summary>
    /// statsText needs at least eight entries: totals in 0 to 4, today's figures in 5 to 7.
    /// </summary>
    public void SetStatsPanel()
    {
        float distance = FitnessHandler.instance.GetDistanceTravelled();
        TimeSpan t = TimeSpan.FromSeconds(FitnessHandler.instance.GetDuration());
        String distanceText = string.Empty;

        // Same miles or metres rule as the level bar label.
        if (distance >= 1609)
        {
            distanceText = (distance / 1609f).ToString("0.00") + " mi";
        }
        else
        {
            distanceText = distance.ToString("0.00") + " m";
        }

        statsText[0].text = distanceText;

        // Above one full minute, whole minutes are shown truncated, so 90 s gives "1 min"; exactly
        // 60 s still shows "60 sec".
        if (t.TotalMinutes > 1)
        {
            statsText[1].text = (int)(t.TotalMinutes) + " min";
        }
        else
        {
            statsText[1].text = (int)t.TotalSeconds + " sec";
        }

        statsText[2].text = FitnessHandler.instance.GetGamesPlayed().ToString();
        statsText[3].text = FitnessHandler.instance.GetTotalNumberOfDaysPlayed().ToString();
        statsText[4].text = FitnessHandler.instance.GetBestStreak().ToString();

        t = TimeSpan.FromSeconds(FitnessHandler.instance.GetTodayDuration());
        distance = FitnessHandler.instance.GetTodayDistanceTravelled();

        if (distance >= 1609)
        {
            distanceText = (distance / 1609f).ToString("0.00") + " mi";
        }
        else
        {
            distanceText = distance.ToString("0.00") + " m";
        }
        statsText[5].text = distanceText;

        if (t.TotalMinutes > 1)
        {
            statsText[6].text = (int)(t.TotalMinutes) + " min";
        }
        else
        {
            statsText[6].text = (int)t.TotalSeconds + " sec";
        }
        statsText[7].text = FitnessHandler.instance.GetTodayGamesPlayed().ToString();
    }

    /// <summary>
    /// Called by SetPanel as the stats panel slides in; the text is filled by SetStatsPanel.
    /// </summary>
    public void CheckAndUnlockStats()
    {
        Transform statsPanel = panels[2];
        SetStatsPanel();
    }

    private void OnDisable()
    {
        // Killing both sequences stops tweens on panels and the bar after the screen is hidden.
        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }

        if(panelAnimation != null)
        {
            panelAnimation.Kill();
            panelAnimation = null;
        }

        // Clears the lock in case the object was disabled mid-slide before OnComplete ran, so
        // swipes work when it is enabled again.
        detector.isAnimating = false;
    }
}
