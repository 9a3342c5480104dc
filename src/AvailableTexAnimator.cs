/*
 * Animates a TextMeshPro label by rewriting its text on a DOTween timer, changing the trailing
 * dots every 0.3 s. Start builds the sequence with Animate1, which shows one, two and three dots
 * and then none, a 1.2 s cycle repeated forever. Animate builds a 1.8 s cycle that counts up to
 * three dots and back down, and is not called from this class. Both builders store their sequence
 * in one shared field, which OnDestroy kills.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Cycles the dots after the "searching" label on a loop until the label is destroyed.
/// </summary>
public class AvailableTexAnimator : MonoBehaviour
{
    /// <summary>
    /// Shared by both builders and OnDestroy; it holds only the most recently built sequence.
    /// </summary>
    Sequence sequence;

    // Start is called before the first frame update
    void Start()
    {
        // The label keeps whatever text it already has for the first 0.3 s, until the first
        // callback fires.
        Animate1();
    }

    /// <summary>
    /// Six steps of 0.3 s give a 1.8 s cycle: one, two, three, two, one dot, then none.
    /// </summary>
    void Animate()
    {
        sequence = DOTween.Sequence();
        // Each interval comes before its callback, so every text change lands at the end of its
        // 0.3 s step.
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            // The label is looked up on every step, so the TextMeshProUGUI has to sit on this same
            // object.
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES.";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES..";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES...";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES..";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES.";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES";
        });

        // Kept so OnDestroy can kill it.
        sequence.SetLoops(-1);
    }

    /// <summary>
    /// Four steps of 0.3 s: one, two, three dots, then none, so the dots grow and reset every 1.2
    /// s.
    /// </summary>
    void Animate1()
    {
        sequence = DOTween.Sequence();
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES.";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES..";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES...";
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            GetComponent<TextMeshProUGUI>().text = "SEARCHING FOR GAMES";
        });

        // An endless loop never completes by itself, so the Kill in OnDestroy is what ends it.
        sequence.SetLoops(-1);
    }

    /// <summary>
    /// Killing here stops the callbacks from writing to the label after this object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        sequence.Kill();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
