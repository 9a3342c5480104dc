/*
 * Drives the home screen where the player swipes between game modes. On start, it plays an intro
 * in which the title splits apart, the menu elements appear, and swipe input is unlocked at the
 * end. Each swipe calls SetSelection, which slides the current mode title and subtext off screen
 * while a second, hidden pair slides in, then swaps the two pairs. Colours and texts come from the
 * index given by SwipeDetector and the player colours held in ARGameManager. The getters at the
 * end report the selected mode to other code from that same index.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using TMPro;

public class HomeScreenHandler : MonoBehaviour
{
    public Transform swipeIndicator;
    public Transform startButton;
    public Transform settingsBar;

    /// <summary>
    /// Indexed by the SwipeDetector index, so that index must stay 0 or 1 wherever these titles are
    /// read.
    /// </summary>
    private readonly string[] gameModeTitleText = { "SINGLE", "MULTI" };
    readonly string[] desc = { "60 Seconds Game", "Beat The Clock", "60 Seconds Game", "Activate All Timepieces", "Stop, Look And Run Like Hell" };

    /// <summary>
    /// The "1" pair is always the one on screen and the "2" pair waits off screen. SetSelection
    /// swaps them after each transition.
    /// </summary>
    private Transform gameModeTitle1;
    private Transform gameModeSubText1;
    private Transform gameModeTitle2;
    private Transform gameModeSubText2;
    public static HomeScreenHandler instance;

    private Vector2 startPos, endPos;

    private Transform rushAround;

    public Transform removeAdsButton;

    public SwipeDetector SwipeDetector;

    void Start()
    {
        // Only the first instance looks up its children and plays the intro. A later copy leaves
        // its references unset.
        if (instance == null)
        {
            instance = this;

            rushAround = transform.Find("RushARound");
            gameModeTitle1 = transform.Find("Mode").Find("ModeTitle");
            gameModeSubText1 = transform.Find("Mode").Find("SubText");
            gameModeTitle2 = transform.Find("Mode").Find("ModeTitle2");
            gameModeSubText2 = transform.Find("Mode").Find("SubText2");

            AnimateStartScreen();
        }
    }

    /// <summary>
    /// Recolours the home screen UI with the player colour for the selected mode. It runs when the
    /// intro starts and again partway through each mode transition.
    /// </summary>
    public void ChangeColor()
    {
        var lineRenderer = rushAround.Find("Line").GetChild(0);
        var left = rushAround.Find("Left");
        var right = rushAround.Find("Right");
        var desc = rushAround.Find("Desc");

        var color = ARGameManager.instance.playerColors[SwipeDetector.GetIndex()];

        removeAdsButton.GetComponent<Image>().color = color;

        left.GetChild(0).GetComponent<Image>().color = color;
        right.GetChild(0).GetComponent<Image>().color = color;

        //Button
        float[] alpha = { 0.1f, 0.2f, 1f, 1f,0.2f};

        Color tempColor;
        tempColor = color;

        int i = 0;

        foreach (var item in startButton.GetComponentsInChildren<Image>())
        {
            tempColor.a = alpha[i];
            item.DOColor(tempColor, 0.2f);
            i++;
        }

        //text desc
        if (SwipeDetector.startAnimation)
        {
            desc.GetComponent<Text>().color = color;
            lineRenderer.GetComponent<Image>().color = color;
        }
        else
        {
            tempColor.a = 0;
            desc.GetComponent<Text>().color = tempColor;
            lineRenderer.GetComponent<Image>().color = tempColor;
        }
    }

    public void AnimateStartScreen()
    {
        var lineRenderer = rushAround.Find("Line").GetChild(0);
        var left = rushAround.Find("Left");
        var right = rushAround.Find("Right");
        var desc = rushAround.Find("Desc");

        // Colours are applied before any tween runs, so the fades below act on the current mode
        // colour.
        ChangeColor();

        Sequence sequence = DOTween.Sequence();

        sequence.AppendInterval(0.1f);

        // Two quick off/on flickers of the line, 0.1s each, before the title halves split.
        sequence.Append(lineRenderer.GetComponent<Image>().DOFade(0, 0.1f).SetEase(Ease.Linear));
        sequence.Append(lineRenderer.GetComponent<Image>().DOFade(1, 0.1f).SetEase(Ease.Linear));
        sequence.Append(lineRenderer.GetComponent<Image>().DOFade(0, 0.1f).SetEase(Ease.Linear));
        sequence.Append(lineRenderer.GetComponent<Image>().DOFade(1, 0.1f).SetEase(Ease.Linear));

        // The left and right title halves slide to fixed anchored positions over 1s while the
        // description and half labels fade in and the line shrinks away.
        sequence.Append(left.GetChild(0).GetComponent<RectTransform>()
            .DOAnchorPos(new Vector2(-68.3f, -13), 1f)
            .SetEase(Ease.InQuint));

        sequence.Join(right.GetChild(0).GetComponent<RectTransform>()
            .DOAnchorPos(new Vector2(72.5f, -17.2f), 1f)
            .SetEase(Ease.InQuint));

        sequence.Join(desc.GetComponent<Text>().DOFade(1, 0.8f).SetDelay(0.2f).SetEase(Ease.InQuint));

        sequence.Join(left.GetChild(0).GetChild(0)
            .GetComponent<TextMeshProUGUI>()
            .DOFade(1, 0.8f)
            .SetEase(Ease.InQuint));

        sequence.Join(right.GetChild(0).GetChild(0)
            .GetComponent<TextMeshProUGUI>()
            .DOFade(1, 0.8f)
            .SetEase(Ease.InQuint));

        sequence.Join(lineRenderer.GetComponent<Image>().DOFade(0, 0.8f).SetEase(Ease.InQuint));
        sequence.Join(lineRenderer.DOScaleX(0, 0.8f).SetEase(Ease.InQuint));
        sequence.AppendInterval(0.25f);

        // Taller iPhone X style screens move the title block higher, to y 775 instead of 680.
        if(IPhoneXHandler.IsIphoneX())
        {
            sequence.Append(
                rushAround.GetComponent<RectTransform>()
                .DOAnchorPosY(775, 0.5f)
                .SetEase(Ease.InBack)
            );
        }
        else
        {
            sequence.Append(
                rushAround.GetComponent<RectTransform>()
                .DOAnchorPosY(680, 0.5f)
                .SetEase(Ease.InBack)
            );
        }

        sequence.Join(startButton.DOScale(1.25f, 0.1f)
            .SetDelay(0.5f)
            .SetEase(Ease.Linear));

        sequence.Join(startButton.DOScale(1f, 0.1f)
            .SetDelay(0.1f)
            .SetEase(Ease.Linear));

        foreach (Transform item in settingsBar)
        {
            sequence.Join(item.GetChild(0).GetComponent<Image>().DOFade(1, 0.1f).SetEase(Ease.Linear));
        }

        sequence.Join(swipeIndicator.DOScale(1, 0.1f).SetEase(Ease.Linear));

        Sequence sequenceTitle = DOTween.Sequence();
        Sequence sequenceSubText = DOTween.Sequence();

        sequenceTitle.Append(gameModeTitle1.GetComponent<RectTransform>().DOAnchorPosX(-100, 0.2f).SetEase(Ease.Linear));
        sequenceTitle.Append(gameModeTitle1.GetComponent<RectTransform>().DOAnchorPosX(0, 0.1f).SetEase(Ease.Linear));

        sequenceSubText.Append(gameModeSubText1.GetComponent<RectTransform>().DOAnchorPosX(-100, 0.2f).SetEase(Ease.Linear));
        sequenceSubText.Append(gameModeSubText1.GetComponent<RectTransform>().DOAnchorPosX(0, 0.1f).SetEase(Ease.Linear));

        // For non-premium players, the remove-ads button slides up with the subtext. Premium
        // players have it hidden at once.
        if (!SettingsHandler.instance.BoughtPremium())
        {
            //MoveRemoveAdsButtonUp
            sequenceSubText.Join(
                removeAdsButton.GetComponent<RectTransform>().DOAnchorPosY(25, 0.1f)
                .SetEase(Ease.Linear)
            );
        }
        else
        {
            DisableRemoveAdsButton();
        }

        sequence.Join(sequenceTitle);
        sequence.Join(sequenceSubText.SetDelay(0.05f));

        // Swipe input is unlocked only when the whole intro ends. Clearing hasSwiped discards any
        // swipe made during the intro.
        sequence.OnComplete(() =>
        {
            SwipeDetector.startAnimation = true;
            SwipeDetector.hasSwiped = false;

            lineRenderer.gameObject.SetActive(false);
        });
    }

    public void DisableRemoveAdsButton()
    {
        removeAdsButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Animates the change to the mode now selected in SwipeDetector. The left flag sets direction:
    /// when true, the old texts nudge to -100 and leave to +1800, while the new ones enter from
    /// -1800, overshoot to +100 and settle at 0.
    /// </summary>
    public void SetSelection(bool left)
    {
        // Set here and cleared only in the subtext completion callback, so it stays set for the
        // whole transition.
        SwipeDetector.isAnimating = true;

        int rightDireciton = left ? -100 : 100;
        int outter = left ? -1800 : 1800;
        // Indicator children are offset by one from the mode index. This child is the one the
        // mover slides to and the one that turns black.
        int currWheel = SwipeDetector.GetIndex() + 1;

        swipeIndicator.Find("Mover").DOMoveX(swipeIndicator.GetChild(currWheel).transform.position.x, 0.35f)
             .SetEase(Ease.Linear);

        for (int i = 0; i < swipeIndicator.childCount; i++)
        {
            Transform item = swipeIndicator.GetChild(i);

            if (i == currWheel)
            {
                item.GetComponent<Image>().DOColor(Color.black, 0.35f);
            }
            else
            {
                item.GetComponent<Image>()
                    .DOColor(ARGameManager.instance.playerColors[SwipeDetector.GetIndex()], 0.35f)
                    .SetEase(Ease.Linear);
            }
        }

        Sequence zoomIn = DOTween.Sequence();

        zoomIn.Append(startButton.DOScale(0.75f, 0.3f).SetEase(Ease.Linear));
        zoomIn.Append(startButton.DOScale(1, 0.3f).SetEase(Ease.Linear));

        Color color = ARGameManager.instance.playerColors[SwipeDetector.GetIndex()];

        // The hidden pair gets the new title and colour and is parked off screen on the entering
        // side.
        gameModeTitle2.GetComponent<TextMeshProUGUI>().text = gameModeTitleText[SwipeDetector.GetIndex()];
        gameModeTitle2.GetComponent<TextMeshProUGUI>().color = color;
        gameModeTitle2.GetComponent<RectTransform>().anchoredPosition = new Vector2(outter, 55);

        gameModeSubText2.GetComponent<RectTransform>().anchoredPosition = new Vector2(outter, -55);

        Sequence sequenceTitle = DOTween.Sequence();

        sequenceTitle.Append(gameModeTitle1.GetComponent<RectTransform>().DOAnchorPosX(rightDireciton, 0.1f).SetEase(Ease.Linear));
        sequenceTitle.Append(gameModeTitle1.GetComponent<RectTransform>().DOAnchorPosX(-outter, 0.2f).SetEase(Ease.Linear));

        sequenceTitle.Join(gameModeTitle2.GetComponent<RectTransform>()
            .DOAnchorPosX(-rightDireciton, 0.2f)
            .SetEase(Ease.Linear));

        sequenceTitle.Append(gameModeTitle2
            .GetComponent<RectTransform>()
            .DOAnchorPosX(0, 0.1f)
            .SetEase(Ease.Linear));

        Sequence sequenceSubText = DOTween.Sequence();

        sequenceSubText.AppendInterval(0.05f);

        sequenceSubText.Append(gameModeSubText1.GetComponent<RectTransform>()
            .DOAnchorPosX(rightDireciton, 0.1f)
            .SetEase(Ease.Linear));

        // Recolours in the middle of the subtext slide, after the old text has started to leave.
        sequenceSubText.AppendCallback(ChangeColor);

        sequenceSubText.Append(gameModeSubText1.GetComponent<RectTransform>()
            .DOAnchorPosX(-outter, 0.2f)
            .SetEase(Ease.Linear));

        sequenceSubText.Join(gameModeSubText2.GetComponent<RectTransform>()
            .DOAnchorPosX(-rightDireciton, 0.2f)
            .SetEase(Ease.Linear));

        sequenceSubText.Append(gameModeSubText2.GetComponent<RectTransform>()
            .DOAnchorPosX(0, 0.1f)
            .SetEase(Ease.Linear));

        // Swapping the references makes the newly visible texts the "1" pair, ready to be pushed
        // out by the next swipe.
        sequenceSubText.OnComplete(() =>
        {

            Transform temp = gameModeTitle1;

            gameModeTitle1 = gameModeTitle2;
            gameModeTitle2 = temp;

            temp = gameModeSubText1;

            gameModeSubText1 = gameModeSubText2;
            gameModeSubText2 = temp;

            SwipeDetector.isAnimating = false;
        });
    }

    /// <summary>
    /// True for any index other than 0, that is, any mode other than SINGLE.
    /// </summary>
    internal bool GetGameMode()
    {
        return SwipeDetector.GetIndex() != 0;
    }

    internal string GetGameModeText()
    {
        // A trailing space is appended, ready for more text to follow.
        return gameModeTitleText[SwipeDetector.GetIndex()] + " ";
    }

    internal int GetCurrentGameModeIndex()
    {
        return SwipeDetector.GetIndex();
    }

    internal string GetInstruction()
    {
        // Indexes the five-entry instruction array, so indexes 2 to 4 are valid here but not in
        // the title getters.
        return desc[SwipeDetector.GetIndex()];
    }
}
