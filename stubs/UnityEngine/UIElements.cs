// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a tree of elements whose inline style
// values are kept as set, and a UIDocument that owns a root element on a panel.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>A node of the UI tree.</summary>
    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly InlineStyle _style = new InlineStyle();

        /// <summary>Set on the root element of a UIDocument.</summary>
        internal UIDocument document;

        /// <summary>Element name.</summary>
        public string name { get; set; }

        /// <summary>Whether the element takes pointer events.</summary>
        public PickingMode pickingMode { get; set; }

        /// <summary>The element's inline style; every value set is kept and read back.</summary>
        public IStyle style => _style;

        /// <summary>The parent element, or null.</summary>
        public VisualElement parent { get; private set; }

        /// <summary>The child at the given index.</summary>
        public VisualElement this[int index] => _children[index];

        /// <summary>The child elements in order.</summary>
        public IEnumerable<VisualElement> Children()
        {
            return _children;
        }

        /// <summary>Adds a child at the end, taking it away from its former parent.</summary>
        public void Add(VisualElement child)
        {
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Add(child);
        }

        /// <summary>The panel of the live UIDocument whose root holds this element, else null.</summary>
        public IPanel panel
        {
            get
            {
                var root = this;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                return root.document != null ? root.document.panel : null;
            }
        }

        /// <summary>Position and size: a UIDocument's root covers the screen (the stand-in lays out no other element).</summary>
        public Rect layout => document != null ? new Rect(0f, 0f, Screen.width, Screen.height) : default;

        /// <summary>Keeps every style value as it was set.</summary>
        private sealed class InlineStyle : IStyle
        {
            public StyleEnum<Position> position { get; set; }
            public StyleEnum<DisplayStyle> display { get; set; }
            public StyleColor backgroundColor { get; set; }
            public StyleColor color { get; set; }
            public StyleLength left { get; set; }
            public StyleLength top { get; set; }
            public StyleLength right { get; set; }
            public StyleLength bottom { get; set; }
            public StyleLength width { get; set; }
            public StyleLength height { get; set; }
            public StyleLength maxWidth { get; set; }
            public StyleLength paddingLeft { get; set; }
            public StyleLength paddingRight { get; set; }
            public StyleLength paddingTop { get; set; }
            public StyleLength paddingBottom { get; set; }
            public StyleBackground backgroundImage { get; set; }
            public StyleScale scale { get; set; }
            public StyleFloat borderLeftWidth { get; set; }
            public StyleFloat borderRightWidth { get; set; }
            public StyleFloat borderTopWidth { get; set; }
            public StyleFloat borderBottomWidth { get; set; }
            public StyleColor borderLeftColor { get; set; }
            public StyleColor borderRightColor { get; set; }
            public StyleColor borderTopColor { get; set; }
            public StyleColor borderBottomColor { get; set; }
            public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        }
    }

    /// <summary>An element that shows text.</summary>
    public class TextElement : VisualElement
    {
        /// <summary>The text shown.</summary>
        public string text { get; set; }
    }

    /// <summary>A text label.</summary>
    public class Label : TextElement
    {
        /// <summary>An empty label.</summary>
        public Label()
        {
        }

        /// <summary>A label showing the text.</summary>
        public Label(string text)
        {
            this.text = text;
        }
    }

    /// <summary>An element's inline style.</summary>
    public interface IStyle
    {
        /// <summary>Positioning scheme.</summary>
        StyleEnum<Position> position { get; set; }
        /// <summary>Shown (Flex) or hidden (None).</summary>
        StyleEnum<DisplayStyle> display { get; set; }
        /// <summary>Background colour.</summary>
        StyleColor backgroundColor { get; set; }
        /// <summary>Text colour.</summary>
        StyleColor color { get; set; }
        /// <summary>Left edge offset.</summary>
        StyleLength left { get; set; }
        /// <summary>Top edge offset.</summary>
        StyleLength top { get; set; }
        /// <summary>Right edge offset.</summary>
        StyleLength right { get; set; }
        /// <summary>Bottom edge offset.</summary>
        StyleLength bottom { get; set; }
        /// <summary>Width.</summary>
        StyleLength width { get; set; }
        /// <summary>Height.</summary>
        StyleLength height { get; set; }
        /// <summary>Largest width.</summary>
        StyleLength maxWidth { get; set; }
        /// <summary>Left padding.</summary>
        StyleLength paddingLeft { get; set; }
        /// <summary>Right padding.</summary>
        StyleLength paddingRight { get; set; }
        /// <summary>Top padding.</summary>
        StyleLength paddingTop { get; set; }
        /// <summary>Bottom padding.</summary>
        StyleLength paddingBottom { get; set; }
        /// <summary>Background image.</summary>
        StyleBackground backgroundImage { get; set; }
        /// <summary>Scale (x = -1 mirrors).</summary>
        StyleScale scale { get; set; }
        /// <summary>Left border width.</summary>
        StyleFloat borderLeftWidth { get; set; }
        /// <summary>Right border width.</summary>
        StyleFloat borderRightWidth { get; set; }
        /// <summary>Top border width.</summary>
        StyleFloat borderTopWidth { get; set; }
        /// <summary>Bottom border width.</summary>
        StyleFloat borderBottomWidth { get; set; }
        /// <summary>Left border colour.</summary>
        StyleColor borderLeftColor { get; set; }
        /// <summary>Right border colour.</summary>
        StyleColor borderRightColor { get; set; }
        /// <summary>Top border colour.</summary>
        StyleColor borderTopColor { get; set; }
        /// <summary>Bottom border colour.</summary>
        StyleColor borderBottomColor { get; set; }
        /// <summary>Text wrapping.</summary>
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
    }

    /// <summary>Unit of a Length.</summary>
    public enum LengthUnit
    {
        Pixel,
        Percent,
    }

    /// <summary>A distance in pixels or percent.</summary>
    public struct Length
    {
        /// <summary>A length of the given unit.</summary>
        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        /// <summary>The number.</summary>
        public float value { get; }

        /// <summary>Pixel or Percent.</summary>
        public LengthUnit unit { get; }

        /// <summary>A length in percent of the parent.</summary>
        public static Length Percent(float value)
        {
            return new Length(value, LengthUnit.Percent);
        }
    }

    /// <summary>A style length, or a keyword.</summary>
    public struct StyleLength
    {
        /// <summary>A length.</summary>
        public StyleLength(Length value)
        {
            this.value = value;
            keyword = StyleKeyword.Undefined;
        }

        /// <summary>A keyword such as Auto.</summary>
        public StyleLength(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        /// <summary>The length (when no keyword is set).</summary>
        public Length value { get; }

        /// <summary>The keyword, Undefined when a length was given.</summary>
        public StyleKeyword keyword { get; }

        /// <summary>A length in pixels.</summary>
        public static implicit operator StyleLength(float pixels) => new StyleLength(new Length(pixels, LengthUnit.Pixel));

        /// <summary>A length.</summary>
        public static implicit operator StyleLength(Length length) => new StyleLength(length);

        /// <summary>A keyword.</summary>
        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
    }

    /// <summary>A style number.</summary>
    public struct StyleFloat
    {
        /// <summary>A number.</summary>
        public StyleFloat(float value)
        {
            this.value = value;
        }

        /// <summary>The number.</summary>
        public float value { get; }

        /// <summary>A number.</summary>
        public static implicit operator StyleFloat(float value) => new StyleFloat(value);
    }

    /// <summary>A style colour.</summary>
    public struct StyleColor
    {
        /// <summary>A colour.</summary>
        public StyleColor(Color value)
        {
            this.value = value;
        }

        /// <summary>The colour.</summary>
        public Color value { get; }

        /// <summary>A colour.</summary>
        public static implicit operator StyleColor(Color value) => new StyleColor(value);
    }

    /// <summary>A style enum value.</summary>
    public struct StyleEnum<T> where T : struct, System.Enum
    {
        /// <summary>An enum value.</summary>
        public StyleEnum(T value)
        {
            this.value = value;
        }

        /// <summary>The enum value.</summary>
        public T value { get; }

        /// <summary>An enum value.</summary>
        public static implicit operator StyleEnum<T>(T value) => new StyleEnum<T>(value);

        /// <summary>Equal when the values are.</summary>
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => EqualityComparer<T>.Default.Equals(a.value, b.value);

        /// <summary>Different when the values are.</summary>
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;

        /// <inheritdoc/>
        public override int GetHashCode() => value.GetHashCode();
    }

    /// <summary>A style background image, or a keyword.</summary>
    public struct StyleBackground
    {
        /// <summary>A background.</summary>
        public StyleBackground(Background value)
        {
            this.value = value;
        }

        /// <summary>A texture as background (the stand-in keeps only render textures, so none is shown).</summary>
        public StyleBackground(Texture2D texture)
        {
            value = default;
        }

        /// <summary>A keyword such as None: no background.</summary>
        public StyleBackground(StyleKeyword keyword)
        {
            value = default;
        }

        /// <summary>The background (default after a keyword).</summary>
        public Background value { get; }

        /// <summary>A keyword.</summary>
        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
    }

    /// <summary>An image a background can show.</summary>
    public struct Background
    {
        /// <summary>The render texture shown, if it is one.</summary>
        public RenderTexture renderTexture { get; private set; }

        /// <summary>A background showing a render texture.</summary>
        public static Background FromRenderTexture(RenderTexture renderTexture)
        {
            return new Background { renderTexture = renderTexture };
        }
    }

    /// <summary>A style scale.</summary>
    public struct StyleScale
    {
        /// <summary>A scale.</summary>
        public StyleScale(Scale value)
        {
            this.value = value;
        }

        /// <summary>The scale.</summary>
        public Scale value { get; }
    }

    /// <summary>A scale per axis.</summary>
    public struct Scale
    {
        /// <summary>A scale per axis (x = -1 mirrors).</summary>
        public Scale(Vector3 scale)
        {
            value = scale;
        }

        /// <summary>The scale per axis.</summary>
        public Vector3 value { get; }
    }

    /// <summary>Style keywords.</summary>
    public enum StyleKeyword
    {
        Undefined,
        Null,
        Auto,
        None,
        Initial,
    }

    /// <summary>Positioning scheme.</summary>
    public enum Position
    {
        Relative,
        Absolute,
    }

    /// <summary>Shown or hidden.</summary>
    public enum DisplayStyle
    {
        Flex,
        None,
    }

    /// <summary>Whether an element takes pointer events.</summary>
    public enum PickingMode
    {
        Position,
        Ignore,
    }

    /// <summary>Text wrapping.</summary>
    public enum WhiteSpace
    {
        Normal,
        NoWrap,
    }

    /// <summary>The surface a tree of elements is drawn on.</summary>
    public interface IPanel
    {
    }

    /// <summary>Settings of a panel; panels with a higher sorting order draw on top.</summary>
    public class PanelSettings : ScriptableObject
    {
        /// <summary>Drawing order among panels.</summary>
        public float sortingOrder { get; set; }
    }

    /// <summary>Shows a tree of elements on a panel.</summary>
    public class UIDocument : MonoBehaviour
    {
        private readonly VisualElement _root = new VisualElement { name = "UIDocument root" };
        private readonly DocumentPanel _panel;

        /// <summary>Creates the document's root element and panel.</summary>
        public UIDocument()
        {
            _root.document = this;
            _panel = new DocumentPanel();
        }

        /// <summary>The panel's settings.</summary>
        public PanelSettings panelSettings { get; set; }

        /// <summary>The root element; elements added under it are on the panel.</summary>
        public VisualElement rootVisualElement => _root;

        /// <summary>The document's panel.</summary>
        internal IPanel panel => _panel;

        private sealed class DocumentPanel : IPanel
        {
        }
    }
}
