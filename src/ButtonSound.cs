/*
 * Plays the sound manager's button tap when a press is released while the pointer is still over
 * this object, tracking hover through the enter and exit events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonSound : MonoBehaviour, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool ignoreTrigger;

    /// <summary>
    /// Set by the enter event and cleared by the exit event; a release counts only while it is
    /// true.
    /// </summary>
    bool pointerOver;

    // Start is called before the first frame update
    void Start()
    {
        // An object that also carries a ButtonPointer removes this component when it starts.
        if (transform.GetComponent<ButtonPointer>() != null)
        {
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if(pointerOver)
        {
            ARSoundManager.instance.PlayButtonTap();
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        pointerOver = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        pointerOver = false;
    }
}
