/*
 * Drives a panel of six game modes: which one is shown, whether it is unlocked, and the animated
 * switch between them. OnEnable recomputes unlock flags from the high scores FitnessHandler
 * reports. ResetModePanel snaps the whole layout to the index held by the SwipeDetector.
 * SetSelection runs after the detector has moved its index and builds DOTween sequences that slide
 * the outgoing and incoming panels and fade descriptions, lock text and play-button content.
 * currentIndex is copied from the detector in both paths and is what GetGameIndex and
 * IsGameIndexUnlocked report, while swipeDetector.isAnimating stays true until the incoming slide
 * finishes.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModeSelectionHandler : MonoBehaviour
{
    public Transform[] modes;
    public SwipeDetector swipeDetector;

    int currentIndex;
    public Transform playButton;
    public Transform swipeIndicator;
    public Transform singlePlayerDescriptions;

    public Transform multiPlayerDescriptions;

    public TextMeshProUGUI bestText;

    public Color TextColor;

    public static ModeSelectionHandler instance;

    /// <summary>
    /// Entry i is the lock state of mode i; mode 0 starts unlocked and OnEnable never changes it,
    /// and the others are recomputed each time the panel is enabled.
    /// </summary>
    private bool[] modeUnlockStatus = new bool[] { true, false, false, false, false, false };
    /// <summary>
    /// Threshold for mode i, checked against the result of mode i-1 (SetBestText shows the same
    /// score order): indices 1 to 4 are minimum high scores, index 5 is a maximum restore time in
    /// seconds.
    /// </summary>
    private int[] unlockLimit = new int[] { 0, 15, 10, 10, 25, 40 };

    public string[] unlockTexts;

    public GameObject lockDesc;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Update()
    {

    }

    void OnEnable()
    {
        modeUnlockStatus[1] = FitnessHandler.instance.GetSpeedRunHighScore() >= unlockLimit[1];
        modeUnlockStatus[2] = FitnessHandler.instance.GetPickQuickHighScore() >= unlockLimit[2];
        modeUnlockStatus[3] = FitnessHandler.instance.GetDefuseRunHighScore() >= unlockLimit[3];
        modeUnlockStatus[4] = FitnessHandler.instance.GetTickingClockHighScore() >= unlockLimit[4];
        // SetBestText treats a duration of -1 as no record, so the > 1 test keeps that value from
        // passing the <= 40 test alone; a time of 35.2 unlocks, 0 or -1 does not.
        modeUnlockStatus[5] = FitnessHandler.instance.GetRestoreTimeDuration() <= unlockLimit[5] && FitnessHandler.instance.GetRestoreTimeDuration() > 1f;
        // Flags the Android back button as belonging to this panel while it is enabled; OnDisable
        // clears the flag.
        AndroidHandler.instance.modeSelectionBackButton = true;
    }
    void OnDisable()
    {
        AndroidHandler.instance.modeSelectionBackButton = false;
    }

    public void ResetModePanel()
    {
        // The detector is reset first and its index read back, so currentIndex and the detector
        // agree.
        swipeDetector.ResetIndex();
        currentIndex = swipeDetector.GetIndex();

        // Swipe indicator children are offset by one from mode indices (SetSelection uses
        // currentIndex + 1), so child 1 is the dot for mode 0.
        swipeIndicator.Find("Mover").DOMoveX(swipeIndicator.GetChild(1).transform.position.x, 0.1f).SetEase(Ease.Linear);
        Color color = TextColor;
        // The lock description is left fully transparent, so a later DOFade to 1 in SetSelection
        // starts from invisible.
        color.a = 0;
        lockDesc.GetComponent<TextMeshProUGUI>().color = color;
        lockDesc.SetActive(false);

        foreach (Transform mode in modes)
        {
            int siblingIndex = mode.GetSiblingIndex();
            // The mode colour is chosen by the panel's sibling index, not by its position in the
            // modes array.
            Color c = ARGameManager.instance.playerColors[siblingIndex];

            mode.Find("ModeTitle").GetComponent<TextMeshProUGUI>().color = c;

            // enabling the current mode panel
            if (mode.GetSiblingIndex() == currentIndex)
            {
                mode.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                // One alpha per non-Lock Image under the play button, in hierarchy order; a sixth
                // such Image would run past the array.
                float[] alphas = new float[] { 0.1f, 0.2f, 1f, 1f, 0.2f };
                int j = 0;
                foreach (Image pieces in playButton.GetComponentsInChildren<Image>())
                {
                    if (pieces.name.Equals("Lock"))
                        continue;
                    c.a = alphas[j];
                    pieces.color = c;
                    j++;
                }
                c.a = 1;
                foreach (Transform indicator in swipeIndicator)
                {
                    // The dot for the current mode turns black and every other dot takes the mode
                    // colour at full alpha.
                    if (indicator.GetSiblingIndex() == currentIndex + 1)
                    {
                        indicator.GetComponent<Image>().color = Color.black;
                    }
                    else
                    {
                        indicator.GetComponent<Image>().color = c;
                    }
                }
            }
            // setting the remaining panels off screen
            else
            {
                // Non-current panels are parked 1500 units to the right, out of view.
                mode.GetComponent<RectTransform>().anchoredPosition = new Vector2(1500f, 0);
            }
        }

        //disable the lock icon for the play button
        Color a = Color.black;
        // Start text is shown opaque and the lock icon hidden and transparent here, whatever
        // modeUnlockStatus says for the current index.
        a.a = 1;
        playButton.transform.Find("StartText").gameObject.SetActive(true);
        playButton.transform.Find("StartText").GetComponent<TextMeshProUGUI>().color = a;
        a.a = 0;
        playButton.transform.Find("Lock").gameObject.SetActive(false);
        playButton.transform.Find("Lock").GetComponent<Image>().color = a;



        Color c2 = TextColor;

        bool mp = ARGameManager.instance.isMultiPlayerMode;
        if (mp)
        {
            foreach (Transform desc in multiPlayerDescriptions)
            {
                // Only the description whose sibling index matches the current mode is opaque; the
                // others stay active at alpha 0 so SetSelection can fade them in.
                c2.a = desc.GetSiblingIndex() == currentIndex ? 1 : 0;
                foreach (Image i in desc.GetComponentsInChildren<Image>())
                {
                    i.color = c2;
                }

                foreach (TextMeshProUGUI t in desc.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    t.color = c2;
                }
            }
        }
        else
        {
            foreach (Transform desc in singlePlayerDescriptions)
            {
                c2.a = desc.GetSiblingIndex() == currentIndex ? 1 : 0;
                foreach (Image i in desc.GetComponentsInChildren<Image>())
                {
                    i.color = c2;
                }
                foreach (TextMeshProUGUI t in desc.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    t.color = c2;
                }
            }
            c2.a = 1;
            bestText.color = c2;
            SetBestText();
        }
        // The best-score block, two parents above bestText, is shown only in single player, and
        // only the description group for the current play mode stays active.
        bestText.transform.parent.parent.gameObject.SetActive(!mp);
        singlePlayerDescriptions.gameObject.SetActive(!mp);
        multiPlayerDescriptions.gameObject.SetActive(mp);
    }
    /// <summary>
    /// Tweens the play button images to the current mode's colour over 0.2s, keeping the same alpha
    /// pattern as ResetModePanel; SetSelection calls it partway through the outgoing panel's slide.
    /// </summary>
    public void ChangeColor()
    {
        float[] alphas = new float[] { 0.1f, 0.2f, 1f, 1f, 0.2f };
        int index = currentIndex;
        Color c = ARGameManager.instance.playerColors[index];
        int j = 0;
        foreach (Image pieces in playButton.GetComponentsInChildren<Image>())
        {
            if (pieces.name.Equals("Lock"))
                continue;
            c.a = alphas[j];
            pieces.DOColor(c, 0.2f);
            j++;
        }
    }

    /// <summary>
    /// left means the detector index went down, so the previous mode is currentIndex + 1; prevIndex
    /// must still be a valid mode index, so the detector must not step past either end.
    /// </summary>
    public void SetSelection(bool left)
    {
        swipeDetector.isAnimating = true;
        currentIndex = swipeDetector.GetIndex();
        // Example with left false and a new index of 2: panel 2 is placed at 1800, moves to -100
        // in 0.2s and settles at 0 in 0.1s, while panel 1 nudges to 100 in 0.1s and then leaves to
        // -1800 in 0.2s.
        int offset = left ? -100 : 100;
        int animationOffset = left ? -1800 : 1800;
        int prevIndex = left ? currentIndex + 1 : currentIndex - 1;
        int indicatorIndex = currentIndex + 1;

        swipeIndicator.Find("Mover").DOMoveX(swipeIndicator.GetChild(indicatorIndex).transform.position.x, 0.35f).SetEase(Ease.Linear);

        Color c = ARGameManager.instance.playerColors[currentIndex];
        for (int i = 0; i < swipeIndicator.childCount; i++)
        {
            Transform child = swipeIndicator.GetChild(i);
            if (i == indicatorIndex)
            {
                child.GetComponent<Image>().DOColor(Color.black, 0.35f);
            }
            else
            {
                child.GetComponent<Image>().DOColor(c, 0.35f).SetEase(Ease.Linear);
            }
        }

        // First half: the button shrinks to 0.75 over 0.3s while the joined tweens fade the old
        // content out; a callback swaps the content, then the second half scales back to 1 while
        // the new content fades in.
        Sequence buttonSeq = DOTween.Sequence();
        buttonSeq.Append(playButton.DOScale(0.75f, 0.3f).SetEase(Ease.Linear));

        if (ARGameManager.instance.isMultiPlayerMode)
        {
            // If the previous mode was unlocked its description fades out; otherwise the lock text
            // fades out and is deactivated only when the new mode's lock state differs.
            if (modeUnlockStatus[prevIndex])
            {
                foreach (Image i in multiPlayerDescriptions.GetChild(prevIndex).GetComponentsInChildren<Image>())
                {
                    buttonSeq.Join(i.DOFade(0, 0.3f).SetEase(Ease.Linear));
                }

                foreach (TextMeshProUGUI t in multiPlayerDescriptions.GetChild(prevIndex).GetComponentsInChildren<TextMeshProUGUI>())
                {
                    buttonSeq.Join(t.DOFade(0, 0.3f).SetEase(Ease.Linear));
                }
            }
            else
            {
                // In multiplayer, when both modes are locked, the lock text is not faded; it stays
                // visible and only its wording is replaced further down.
                if (modeUnlockStatus[currentIndex] != modeUnlockStatus[prevIndex])
                {
                    buttonSeq.Join(lockDesc.GetComponent<TextMeshProUGUI>().DOFade(0, 0.3f).SetEase(Ease.Linear).OnComplete
                        (
                            () =>
                            {
                                lockDesc.SetActive(false);
                            }
                        ));
                }
            }
        }
        else
        {
            if (modeUnlockStatus[prevIndex])
            {
                foreach (Image i in singlePlayerDescriptions.GetChild(prevIndex).GetComponentsInChildren<Image>())
                {
                    buttonSeq.Join(i.DOFade(0, 0.3f).SetEase(Ease.Linear));
                }

                foreach (TextMeshProUGUI t in singlePlayerDescriptions.GetChild(prevIndex).GetComponentsInChildren<TextMeshProUGUI>())
                {
                    buttonSeq.Join(t.DOFade(0, 0.3f).SetEase(Ease.Linear));
                }
            }
            else
            {
                if (modeUnlockStatus[currentIndex] != modeUnlockStatus[prevIndex])
                {
                    buttonSeq.Join(lockDesc.GetComponent<TextMeshProUGUI>().DOFade(0, 0.3f).SetEase(Ease.Linear).OnComplete
                    (
                        () =>
                        {
                            lockDesc.SetActive(false);
                        }
                    ));
                }
                else
                {
                    // In single player, with both modes locked, the lock text fades out and back
                    // in, because its wording names a different mode.
                    buttonSeq.Join(lockDesc.GetComponent<TextMeshProUGUI>().DOFade(0, 0.3f).SetEase(Ease.Linear));

                }
            }

            buttonSeq.Join(bestText.DOFade(0, 0.3f).SetEase(Ease.Linear));
        }

        // The start text and lock icon swap only when the two modes differ in lock state:
        // whichever is showing fades out here, and the other fades in after the callback.
        if (modeUnlockStatus[prevIndex] != modeUnlockStatus[currentIndex])
        {
            if (modeUnlockStatus[prevIndex])
            {
                buttonSeq.Join(playButton.transform.Find("StartText").GetComponent<TextMeshProUGUI>().DOFade(0, 0.3f).SetEase(Ease.Linear));
            }
            else
            {
                buttonSeq.Join(playButton.transform.Find("Lock").GetComponent<Image>().DOFade(0, 0.3f).SetEase(Ease.Linear));
            }
        }

        // This runs between the two halves, once the old content is transparent, so the visibility
        // swap and the new best score are not seen mid-change.
        buttonSeq.AppendCallback(() =>
        {
            if (modeUnlockStatus[prevIndex] != modeUnlockStatus[currentIndex])
            {
                playButton.transform.Find("StartText").gameObject.SetActive(modeUnlockStatus[currentIndex]);
                playButton.transform.Find("Lock").gameObject.SetActive(!modeUnlockStatus[currentIndex]);
            }

            if (!ARGameManager.instance.isMultiPlayerMode)
            {
                SetBestText();
            }
        });

        buttonSeq.Append(playButton.DOScale(1f, 0.3f).SetEase(Ease.Linear));

        if (ARGameManager.instance.isMultiPlayerMode)
        {
            if (modeUnlockStatus[currentIndex])
            {
                foreach (Image i in multiPlayerDescriptions.GetChild(currentIndex).GetComponentsInChildren<Image>())
                {
                    buttonSeq.Join(i.DOFade(1, 0.3f).SetEase(Ease.Linear));
                }

                foreach (TextMeshProUGUI t in multiPlayerDescriptions.GetChild(currentIndex).GetComponentsInChildren<TextMeshProUGUI>())
                {
                    buttonSeq.Join(t.DOFade(1, 0.3f).SetEase(Ease.Linear));
                }
            }
            else
            {
                // The lock text may have been deactivated by an earlier fade-out callback, so it
                // is switched back on before its fade-in.
                if (!lockDesc.activeInHierarchy)
                {
                    lockDesc.SetActive(true);
                }
                lockDesc.GetComponent<TextMeshProUGUI>().text = "UNLOCK IN\nSINGLE PLAYER MODE";
                buttonSeq.Join(lockDesc.GetComponent<TextMeshProUGUI>().DOFade(1, 0.3f).SetEase(Ease.Linear));
            }
        }
        else
        {
            if (modeUnlockStatus[currentIndex])
            {
                foreach (Image i in singlePlayerDescriptions.GetChild(currentIndex).GetComponentsInChildren<Image>())
                {
                    buttonSeq.Join(i.DOFade(1, 0.3f).SetEase(Ease.Linear));
                }

                foreach (TextMeshProUGUI t in singlePlayerDescriptions.GetChild(currentIndex).GetComponentsInChildren<TextMeshProUGUI>())
                {
                    buttonSeq.Join(t.DOFade(1, 0.3f).SetEase(Ease.Linear));
                }
            }
            else
            {
                if (!lockDesc.activeInHierarchy)
                {
                    lockDesc.SetActive(true);
                }
                // Needs currentIndex >= 1, which holds because mode 0 never reaches this branch;
                // for index 2 it reads SCORE 10 IN plus mode 1's name in mode 1's colour, and
                // index 5 uses the finish-under-40s wording instead.
                lockDesc.GetComponent<TextMeshProUGUI>().text = currentIndex != 5 ? $"SCORE {unlockLimit[currentIndex]} IN\n <color=#{ColorUtility.ToHtmlStringRGBA(ARGameManager.instance.playerColors[currentIndex - 1])}>{ARGameManager.instance.GetGameModeName(currentIndex - 1)}</color> TO UNLOCK" : $"FINISH <color=#{ColorUtility.ToHtmlStringRGBA(ARGameManager.instance.playerColors[currentIndex - 1])}>{ARGameManager.instance.GetGameModeName(currentIndex - 1)}</color>\nUNDER {unlockLimit[currentIndex]}s TO UNLOCK";
                buttonSeq.Join(lockDesc.GetComponent<TextMeshProUGUI>().DOFade(1, 0.3f).SetEase(Ease.Linear));
            }
        }

        if (modeUnlockStatus[prevIndex] != modeUnlockStatus[currentIndex])
        {
            if (modeUnlockStatus[prevIndex])
            {
                buttonSeq.Join(playButton.transform.Find("Lock").GetComponent<Image>().DOFade(1, 0.3f).SetEase(Ease.Linear));
            }
            else
            {
                buttonSeq.Join(playButton.transform.Find("StartText").GetComponent<TextMeshProUGUI>().DOFade(1, 0.3f).SetEase(Ease.Linear));
            }
        }

        if (!ARGameManager.instance.isMultiPlayerMode)
        {
            buttonSeq.Join(bestText.DOFade(1, 0.3f).SetEase(Ease.Linear));
        }

        buttonSeq.OnComplete(() =>
        {
            buttonSeq = null;
        });

        // The incoming panel is placed off-screen on the side it enters from before its slide
        // starts.
        modes[currentIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(animationOffset, 0);
        Sequence anim = DOTween.Sequence();

        anim.Append(modes[currentIndex].GetComponent<RectTransform>().DOAnchorPosX(-offset, 0.2f).SetEase(Ease.Linear));

        anim.Append(modes[currentIndex].GetComponent<RectTransform>().DOAnchorPosX(0, 0.1f).SetEase(Ease.Linear));

        // The detector is allowed to take swipes again only after the incoming panel settles, 0.3s
        // in; the outgoing sequence also lasts 0.3s.
        anim.OnComplete(() =>
        {
            swipeDetector.isAnimating = false;
            anim = null;
        });

        Sequence anim1 = DOTween.Sequence();
        anim1.Append(modes[prevIndex].GetComponent<RectTransform>().DOAnchorPosX(offset, 0.1f).SetEase(Ease.Linear));
        // The play button starts changing colour once the outgoing panel's 0.1s nudge ends, while
        // the panel slides away.
        anim1.AppendCallback(ChangeColor);
        anim1.Append(modes[prevIndex].GetComponent<RectTransform>().DOAnchorPosX(-animationOffset, 0.2f).SetEase(Ease.Linear));
        anim1.OnComplete(() =>
        {
            anim1 = null;
        });
    }

    internal int GetGameIndex()
    {
        return currentIndex;
    }

    internal bool IsGameIndexUnlocked()
    {
        return modeUnlockStatus[currentIndex];
    }

    void SetBestText()
    {
        // Reads the detector's index rather than currentIndex, and maps each mode to the record
        // type FitnessHandler keeps for it.
        switch (swipeDetector.GetIndex())
        {
            case 0:
                bestText.text = FitnessHandler.instance.GetSpeedRunHighScore().ToString();
                break;
            case 1:
                bestText.text = FitnessHandler.instance.GetPickQuickHighScore().ToString();
                break;
            case 2:
                bestText.text = FitnessHandler.instance.GetDefuseRunHighScore().ToString();
                break;
            case 3:
                bestText.text = FitnessHandler.instance.GetTickingClockHighScore().ToString();
                break;
            case 4:
                // A duration of -1 means no recorded time and shows NA; any other value is
                // formatted to two decimals, so 12.5 shows as 12.50s.
                if ((int)FitnessHandler.instance.GetRestoreTimeDuration() == -1)
                {
                    bestText.text = "NA";
                }
                else
                {
                    bestText.text = FitnessHandler.instance.GetRestoreTimeDuration().ToString("0.00") + "s";
                }
                break;
            case 5:
                bestText.text = FitnessHandler.instance.GetTurningDialHighScore().ToString();
                break;
        }
    }
}
