/*
 * Builds two overlay elements that ignore pointer input: a frame that shows a texture, and a text
 * note. Each class is made by its static Build, starts hidden, and exposes its root through
 * Element for the caller to place. The frame view draws the texture either as a bordered small
 * window or over the whole panel. Its Show methods position the frame and pass through Apply,
 * which sets display to Flex, while Hide sets it back to None. The view remembers the current
 * texture and the last logged state, so the background is rebuilt and a log line written only when
 * these change.
 */
using Fensaro.Ui;
using UnityEngine;
using UnityEngine.UIElements;

namespace RearViewCamera.Ui
{
    /// <summary>Displays the rear view texture in a frame element: the small window with a border, or the whole panel.</summary>
    internal sealed class RearViewHudView
    {
        /// <summary>
        /// Root element; its display style is the only visibility flag, read by Visible and Hide.
        /// </summary>
        private readonly VisualElement _frame;
        private readonly VisualElement _image;
        /// <summary>
        /// Last texture put on the background; Apply compares it by reference, and Hide clears it
        /// to null.
        /// </summary>
        private Texture _texture;
        /// <summary>
        /// Last logged state text; Log skips identical text, so a small window moved from left 10.2
        /// to 10.4 still reads "(10, …)" and logs nothing.
        /// </summary>
        private string _state = "hidden";

        private RearViewHudView(VisualElement frame, VisualElement image) { _frame = frame; _image = image; }

        internal VisualElement Element => _frame;
        internal bool Visible => _frame.style.display == DisplayStyle.Flex;

        internal static RearViewHudView Build()
        {
            var frame = new VisualElement
            {
                name = "RearViewCamera_Hud",
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                    backgroundColor = UiKit.Panel,
                    display = DisplayStyle.None
                }
            };
            // Pinned to all four frame edges so it fills the frame inside the border.
            var image = new VisualElement { name = "RearViewCamera_Image", pickingMode = PickingMode.Ignore };
            image.style.position = Position.Absolute;
            image.style.left = 0f;
            image.style.top = 0f;
            image.style.right = 0f;
            image.style.bottom = 0f;
            frame.Add(image);
            UiLog.Verbose("RearViewHudView: built (hidden)");
            return new RearViewHudView(frame, image);
        }

        /// <summary>Shows the texture in the small window at the given panel rect, with a border of the given width.</summary>
        internal void ShowSmall(Texture texture, float left, float top, float width, float height, float border, bool mirror)
        {
            var style = _frame.style;
            style.left = left;
            style.top = top;
            style.width = width;
            style.height = height;
            // Clears the zero right and bottom that ShowFullScreen sets, so the explicit width and
            // height decide the size.
            style.right = StyleKeyword.Auto;
            style.bottom = StyleKeyword.Auto;
            SetBorder(border);
            // For example, width 320.4, height 180, left 16, top 24 and border 2 give "small
            // 320x180 at (16, 24) panel units, border 2.0".
            Apply(texture, mirror, "small " + width.ToString("F0") + "x" + height.ToString("F0")
                + " at (" + left.ToString("F0") + ", " + top.ToString("F0") + ") panel units, border " + border.ToString("F1"));
        }

        /// <summary>Shows the texture over the whole panel, without a border.</summary>
        internal void ShowFullScreen(Texture texture, bool mirror)
        {
            var style = _frame.style;
            style.left = 0f;
            style.top = 0f;
            style.right = 0f;
            style.bottom = 0f;
            // Auto size lets the four zero offsets stretch the frame, undoing the fixed size from
            // ShowSmall.
            style.width = StyleKeyword.Auto;
            style.height = StyleKeyword.Auto;
            SetBorder(0f);
            Apply(texture, mirror, "full screen");
        }

        /// <summary>Hides the view and lets go of its texture.</summary>
        internal void Hide()
        {
            // Returning early keeps repeated calls while hidden from touching styles or logging.
            if (_frame.style.display == DisplayStyle.None) return;
            _frame.style.display = DisplayStyle.None;
            // Dropping the texture means the next show rebuilds the background even when it gets
            // the same texture.
            _image.style.backgroundImage = StyleKeyword.None;
            _texture = null;
            Log("hidden");
        }

        /// <summary>Sets the background only when the texture changes, mirrors the image when asked and shows the frame.</summary>
        private void Apply(Texture texture, bool mirror, string state)
        {
            // Passing the same texture object on every call skips rebuilding the StyleBackground.
            if (texture != _texture)
            {
                _image.style.backgroundImage = ToBackground(texture);
                _texture = texture;
                UiLog.Verbose("RearViewHudView: texture "
                    + (texture != null ? texture.name + " " + texture.width + "x" + texture.height : "none"));
            }
            // Set on every call, so a change of mirror takes effect without a texture change.
            _image.style.scale = new Scale(new Vector3(mirror ? -1f : 1f, 1f, 1f));
            _frame.style.display = DisplayStyle.Flex;
            Log(state + (mirror ? ", mirrored" : ""));
        }

        /// <summary>
        /// A RenderTexture is wrapped via Background.FromRenderTexture and a Texture2D is used
        /// directly; null or any other texture type gives no background, yet Apply still shows the
        /// frame.
        /// </summary>
        private static StyleBackground ToBackground(Texture texture)
        {
            if (texture is RenderTexture renderTexture)
                return new StyleBackground(Background.FromRenderTexture(renderTexture));
            if (texture is Texture2D texture2D)
                return new StyleBackground(texture2D);
            return new StyleBackground(StyleKeyword.None);
        }

        /// <summary>
        /// Colours are set even for width 0, as ShowFullScreen passes.
        /// </summary>
        private void SetBorder(float width)
        {
            var style = _frame.style;
            style.borderLeftWidth = width;
            style.borderRightWidth = width;
            style.borderTopWidth = width;
            style.borderBottomWidth = width;
            style.borderLeftColor = UiKit.Border;
            style.borderRightColor = UiKit.Border;
            style.borderTopColor = UiKit.Border;
            style.borderBottomColor = UiKit.Border;
        }

        /// <summary>Logs a change of what is shown, not every frame.</summary>
        private void Log(string state)
        {
            if (state == _state) return;
            UiLog.Verbose("RearViewHudView: " + _state + " -> " + state);
            _state = state;
        }
    }

    /// <summary>The note shown when a rear view key is pressed but does nothing.</summary>
    internal sealed class RearViewNoticeView
    {
        private readonly VisualElement _box;
        private readonly Label _text;

        private RearViewNoticeView(VisualElement box, Label text) { _box = box; _text = text; }

        internal VisualElement Element => _box;

        internal static RearViewNoticeView Build()
        {
            // Placed 2% from the left and 40% down, at most 30% of the panel wide, with a 3-unit
            // gold bar on its left edge.
            var box = new VisualElement
            {
                name = "RearViewCamera_Notice",
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                    left = Length.Percent(2f),
                    top = Length.Percent(40f),
                    maxWidth = Length.Percent(30f),
                    backgroundColor = UiKit.Panel,
                    paddingLeft = 14f,
                    paddingRight = 14f,
                    paddingTop = 10f,
                    paddingBottom = 10f,
                    borderLeftWidth = 3f,
                    borderLeftColor = UiKit.Gold,
                    display = DisplayStyle.None
                }
            };
            var text = new Label { pickingMode = PickingMode.Ignore };
            text.style.color = UiKit.Text;
            // Normal white space lets long messages wrap inside the max width.
            text.style.whiteSpace = WhiteSpace.Normal;
            box.Add(text);
            UiLog.Verbose("RearViewNoticeView: built (hidden)");
            return new RearViewNoticeView(box, text);
        }

        /// <summary>Shows the note with the given text.</summary>
        internal void Show(string message)
        {
            // Unlike Hide, this has no already-shown check, so every call replaces the text and
            // writes a log line.
            _text.text = message;
            _box.style.display = DisplayStyle.Flex;
            UiLog.Verbose("RearViewNoticeView: shown '" + message + "'");
        }

        /// <summary>Hides the note.</summary>
        internal void Hide()
        {
            if (_box.style.display == DisplayStyle.None) return;
            _box.style.display = DisplayStyle.None;
            UiLog.Verbose("RearViewNoticeView: hidden");
        }
    }
}
