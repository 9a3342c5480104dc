/*
 * Shows the splash screen, then hands over to the warning panel. After two seconds a fade panel
 * turns opaque in 0.2 s. While it is opaque, the warning panel is shown and this splash object is
 * deactivated. The panel then fades out and GameArenaDetector is told the splash is over.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreenScript : MonoBehaviour
{
    public GameObject warningPanel, fadePanel;

    void Start()
    {
        ShowWarning();
    }

    void Update()
    {

    }

    void ShowWarning()
    {
        Sequence sequence = DOTween.Sequence();

        sequence.AppendInterval(2);
        sequence.Append(fadePanel.GetComponent<Image>().DOFade(1, 0.2f));
        // Swapping panels while the fade covers the screen hides the change.
        sequence.AppendCallback(() =>
        {
            warningPanel.SetActive(true);
            // The sequence keeps running after this object is deactivated, so the steps below
            // still happen.
            gameObject.SetActive(false);
        });
        sequence.Append(fadePanel.GetComponent<Image>().DOFade(0, 0.2f));
        sequence.OnComplete(() =>
        {
            // Hiding the transparent fade panel keeps it from sitting over the warning panel.
            fadePanel.SetActive(false);

            GameArenaDetector.instance.SplashScreenOver = true;
        });
    }

    IEnumerator ShowWarningPanel()
    {
        yield return new WaitForSeconds(1.5f);
        warningPanel.SetActive(true);
        this.gameObject.SetActive(false);
    }
}
