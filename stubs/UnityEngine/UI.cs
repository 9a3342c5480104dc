// Stand-in for Unity's UI (UnityEngine.UI, .Events, .EventSystems), TextMeshPro (TMPro) and the
// ProceduralImage package: the components keep the state the game reads and writes; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<UnityAction> persistent = new List<UnityAction>();
        internal readonly List<UnityAction> runtime = new List<UnityAction>();

        /// <summary>Removes the listeners added from code; the ones set in the inspector stay, as in Unity.</summary>
        public void RemoveAllListeners() => runtime.Clear();

        /// <summary>Host's part: a listener set in the inspector (the scene's wiring).</summary>
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);

        public void Invoke()
        {
            foreach (var call in persistent.ToArray()) Engine.Safe(() => call());
            foreach (var call in runtime.ToArray()) Engine.Safe(() => call());
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        internal override void Copied()
        {
            var copy = new ButtonClickedEvent();
            foreach (var call in onClick.persistent) copy.AddPersistentListener(call);
            onClick = copy;
        }
    }

    public class InputField : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class Scrollbar : Behaviour
    {
        /// <summary>
        /// Only stored: setting it raises no change event, unlike Unity's Scrollbar, whose setter
        /// fires onValueChanged.
        /// </summary>
        public float value { get; set; }
    }
}

namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public virtual string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36;
        public float lineSpacing { get; set; }
        public virtual TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Center;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
