using KydlCore.Ui;
using UnityEngine.UIElements;

namespace RearViewCamera.Ui
{
    /// <summary>The on-screen notice: a small panel at the left edge of the screen with a gold border, hidden until a message is shown.</summary>
    internal sealed class RearViewNoticeView
    {
        /// <summary>
        /// The outer panel; show and hide act on this element, not on the label inside it.
        /// </summary>
        internal VisualElement Element { get { return _box; } }

        internal static RearViewNoticeView Build()
        {
            // Starts with display None, so the notice takes no space and is not drawn until Show
            // runs.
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
            UiKit.Tint(text, TextRole.Body);
            // Normal white space lets a long message wrap inside the 30% maximum width.
            text.style.whiteSpace = WhiteSpace.Normal;
            box.Add(text);

            UiLog.Verbose("RearViewNoticeView: built (hidden)");
            return new RearViewNoticeView(box, text);
        }

        internal void Show(string message)
        {
            _text.text = message;
            _box.style.display = DisplayStyle.Flex;
            UiLog.Verbose("RearViewNoticeView: shown '" + message + "'");
        }

        internal void Hide()
        {
            // Returning early when already hidden means repeated Hide calls log nothing.
            if (_box.style.display == DisplayStyle.None)
                return;
            _box.style.display = DisplayStyle.None;
            UiLog.Verbose("RearViewNoticeView: hidden");
        }

        private RearViewNoticeView(VisualElement box, Label text) { _box = box; _text = text; }

        private readonly VisualElement _box;
        private readonly Label _text;
    }
}
