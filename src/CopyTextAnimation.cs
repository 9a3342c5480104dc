using DG.Tweening;
using TMPro;
using UnityEngine;

public class CopyTextAnimation : MonoBehaviour
{
    public TextMeshPro text;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Copies text, line spacing and alignment from the source on every frame, so the mirror
        // follows changes made elsewhere.
        GetComponent<TextMeshPro>().text = text.text;
        GetComponent<TextMeshPro>().lineSpacing = text.lineSpacing;
        GetComponent<TextMeshPro>().alignment = text.alignment;
    }
}
