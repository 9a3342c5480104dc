/*
 * Animates a single tile from named child objects: four sprite layers, an indicator, a blur image
 * and a child that holds a HighlightAnimation. It has three display modes — a looping static
 * pulse, a one-shot highlight that settles into the pulse, and an arrow-tile highlight — and all
 * of them share the single sequence field, so starting a mode kills whatever tween was running
 * before. Child lookups happen in Start or SetValues and must be done before any mode is called;
 * colours come from ARGameManager, either defaults or the entries at one player index.
 */
using DG.Tweening;
using UnityEngine;

public class TileAnimation : MonoBehaviour
{

    /// <summary>
    /// Polled by Update; it is only consumed once no sequence is running, which then starts a
    /// highlight with player index 0.
    /// </summary>
    public bool animateTrigger = false;

    Sequence sequence;
    Sequence colorSeqeunce;

    Transform layer1;
    Transform layer2;
    Transform layer3;
    Transform layer4;

    Transform indicator;
    Transform blurImage;

    Transform animator;

    public bool animating = false;
    /// <summary>
    /// Set by DisableHighLight so that a highlight still finishing does not paint player colours
    /// back afterwards.
    /// </summary>
    public bool disabled = false;

    // Start is called before the first frame update
    void Start()
    {
        layer1 = this.transform.Find("Layer1");
        layer2 = this.transform.Find("Layer2");
        layer3 = this.transform.Find("Layer3");
        layer4 = this.transform.Find("Layer4");

        animator = this.transform.Find("Animation");

        indicator = this.transform.Find("Indicator");
        blurImage = this.transform.Find("BlurImage");
    }

    /// <summary>
    /// Repeats the child lookups from Start so a caller can use the tile before Start has run.
    /// </summary>
    public void SetValues()
    {
        layer1 = this.transform.Find("Layer1");
        layer2 = this.transform.Find("Layer2");
        layer3 = this.transform.Find("Layer3");
        layer4 = this.transform.Find("Layer4");

        animator = this.transform.Find("Animation");

        indicator = this.transform.Find("Indicator");
        blurImage = this.transform.Find("BlurImage");
    }

    public void EnableStaticAnimation()
    {

        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }

        EnableLayers(true);

        // Layer4 first shrinks from 1 to 0.5 over 2 s, once; the looping part is built only
        // afterwards, in the completion callback.
        sequence = DOTween.Sequence();
        sequence.Append(layer4.DOScale(0.5f, 2f).SetEase(Ease.Linear));
        sequence.OnComplete(() => {
            sequence = null;
            sequence = DOTween.Sequence();
            layer4.gameObject.SetActive(false);
            // Each 4 s loop has two steps: layer1 shrinks from 0.5 to zero while layer2 goes from
            // 1 to 0.5, then layer2 shrinks to zero while layer3 goes from 1 to 0.5. The field now
            // holds this looping sequence, so a later Kill stops it.
            sequence.Append(layer1.DOScale(Vector3.zero, 2f).SetEase(Ease.Linear));
            sequence.Join(layer2.DOScale(0.5f, 2f).SetEase(Ease.Linear));
            sequence.Append(layer2.DOScale(Vector3.zero, 2f).SetEase(Ease.Linear));
            sequence.Join(layer3.DOScale(0.5f, 2f).SetEase(Ease.Linear));
            sequence.SetLoops(-1);
        });
    }

    // Update is called once per frame
    void Update()
    {
        if (animateTrigger)
        {
            if (sequence == null)
            {
                EnableHighlightAnimation(true, 0);

                animateTrigger = false;
            }
        }
    }

    /// <summary>
    /// With right false, only the player colours at index are applied. With right true, the
    /// timeline runs for 1.25 s: 0.5 s of the indicator growing from zero, 0.5 s of waiting, the
    /// callback that hides indicator and blur and applies the colours, and 0.25 s more before the
    /// pulse starts. index must be valid in both playerColors and activatorDarkColors.
    /// </summary>
    public void EnableHighlightAnimation(bool right = false, int index = 0)
    {
        disabled = false;

        if (right)
        {
            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;
            }

            EnableLayers(false);

            indicator.localScale = Vector3.zero;
            indicator.gameObject.SetActive(true);

            animating = true;
            animator.gameObject.SetActive(true);
            animator.GetComponent<HighlightAnimation>().Animate();

            ARGameManager.instance.CheckAndCheer();

            sequence = DOTween.Sequence();
            sequence.Append(indicator.DOScale(Vector3.one, 0.5f));
            sequence.AppendInterval(0.5f);
            sequence.AppendCallback(() => {
                indicator.gameObject.SetActive(false);
                blurImage.gameObject.SetActive(false);
                ChangeColors(false, index);
                animating = false;
            });
            sequence.AppendInterval(0.25f);
            sequence.OnComplete(() => {
                // EnableStaticAnimation resets the layers to default colours, so the player
                // colours are applied again, unless DisableHighLight ran meanwhile.
                EnableStaticAnimation();

                if (!disabled)
                {
                    ChangeColors(false, index);
                }
            });
        }
        else
        {
            ChangeColors(false, index);
        }

    }

    public void DisableHighLight()
    {

        // animating is true only until the colour callback, so a disable during the first second
        // cuts straight to the pulse; after that, the pending completion still starts the pulse
        // but skips recolouring.
        if (animating)
        {
            sequence.Kill();
            sequence = null;

            EnableStaticAnimation();

            indicator.gameObject.SetActive(false);
            blurImage.gameObject.SetActive(false);
            animating = false;
        }

        ChangeColors(true);

        disabled = true;
    }

    void ChangeColors(bool defaultColor, int index = 0)
    {
        if (defaultColor)
        {

            // Default look: layers 1, 3 and 4 white, layer2 and the tile itself ActivatorGrey;
            // every one of these objects needs a SpriteRenderer.
            layer1.GetComponent<SpriteRenderer>().color = Color.white;
            layer3.GetComponent<SpriteRenderer>().color = Color.white;
            layer4.GetComponent<SpriteRenderer>().color = Color.white;

            layer2.GetComponent<SpriteRenderer>().color = ARGameManager.instance.ActivatorGrey;
            transform.GetComponent<SpriteRenderer>().color = ARGameManager.instance.ActivatorGrey;
        }
        else
        {
            layer1.GetComponent<SpriteRenderer>().color = ARGameManager.instance.playerColors[index];
            layer3.GetComponent<SpriteRenderer>().color = ARGameManager.instance.playerColors[index];
            layer4.GetComponent<SpriteRenderer>().color = ARGameManager.instance.playerColors[index];

            layer2.GetComponent<SpriteRenderer>().color = ARGameManager.instance.activatorDarkColors[index];
            transform.GetComponent<SpriteRenderer>().color = ARGameManager.instance.activatorDarkColors[index];
        }
    }

    /// <summary>
    /// Leaves sequence null, so a pending animateTrigger can start a highlight on the next Update.
    /// </summary>
    public void EnableArrowTileAnimation()
    {
        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }

        EnableLayers(false);

        indicator.localScale = Vector3.one;
        indicator.gameObject.SetActive(false);

        animator.gameObject.SetActive(true);
        animator.GetComponent<HighlightAnimation>().HighLight();
    }


    /// <summary>
    /// Only layers 1 to 3 follow value; layer4 is always shown. The scales set here match the
    /// starting points the static pulse tweens from.
    /// </summary>
    public void EnableLayers(bool value)
    {
        layer1.gameObject.SetActive(value);
        layer2.gameObject.SetActive(value);
        layer3.gameObject.SetActive(value);
        layer4.gameObject.SetActive(true);

        layer1.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        layer2.localScale = Vector3.one;
        layer3.localScale = Vector3.one;
        layer4.localScale = Vector3.one;
        ChangeColors(true);
    }
}
