// Stand-in for Unity's UI module (UnityEngine.EventSystems, UnityEngine.UI) and for TextMeshPro's
// input field: the few UI components the mod reads (focus, colour, rectangle).
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>Base class of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>Routes UI input and remembers which object is selected.</summary>
    public class EventSystem : UIBehaviour
    {
        /// <summary>The live event system (set when it wakes), or null.</summary>
        public static EventSystem current { get; private set; }

        /// <summary>The selected UI object, or null (the host sets it).</summary>
        public GameObject currentSelectedGameObject { get; set; }

        private void Awake()
        {
            current = this;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(current, this))
            {
                current = null;
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base class of the drawn UI elements.</summary>
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        /// <summary>Tint colour of the element.</summary>
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        /// <summary>The element's RectTransform (null when the GameObject has a plain Transform).</summary>
        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>A Graphic that shows a texture.</summary>
    public class RawImage : Graphic
    {
    }

    /// <summary>Legacy text input field.</summary>
    public class InputField : EventSystems.UIBehaviour
    {
        /// <summary>Whether the field has keyboard focus (the host sets it).</summary>
        public bool isFocused { get; set; }
    }
}

namespace TMPro
{
    /// <summary>TextMeshPro text input field.</summary>
    public class TMP_InputField : UnityEngine.EventSystems.UIBehaviour
    {
        /// <summary>Whether the field has keyboard focus (the host sets it).</summary>
        public bool isFocused { get; set; }
    }
}
