/*
 * Builds and toggles a single on-screen notice. Build creates a hidden box holding one wrapping
 * label, the caller attaches Element to a panel, and Show and Hide swap its text and display.
 * Nothing here is timed, so the notice stays up until Hide is called.
 */
using KydlCore.Ui;
using UnityEngine;
using UnityEngine.UIElements;

namespace RearViewCamera.Ui;

/// <summary>The one-line message raised when a backup key takes over.</summary>
internal sealed class RearViewNoticeView
{
    private readonly VisualElement _box;
    private readonly Label _text;

    private RearViewNoticeView(VisualElement box, Label text)
    {
        _box = box;
        _text = text;
    }

    internal VisualElement Element => _box;

    internal static RearViewNoticeView Build()
    {
        // Percent lengths keep the box near the left edge, a little above mid-height and no wider
        // than 30% of the panel, at any resolution.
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
                display = DisplayStyle.None,
            },
        };
        var text = new Label { pickingMode = PickingMode.Ignore };
        text.Tint(TextRole.Primary);
        // Normal white-space lets long messages wrap within the 30% max width instead of running
        // past the box.
        text.style.whiteSpace = WhiteSpace.Normal;
        box.Add(text);
        UiLog.Verbose("RearViewNoticeView: built (hidden)");
        return new RearViewNoticeView(box, text);
    }

    internal void Show(string message)
    {
        // Show may be called while the notice is already shown; it replaces the text and logs
        // again.
        _text.text = message;
        _box.style.display = DisplayStyle.Flex;
        UiLog.Verbose("RearViewNoticeView: shown '" + message + "'");
    }

    internal void Hide()
    {
        // Already hidden: return early, so repeated calls do not log.
        if (_box.style.display == DisplayStyle.None)
        {
            return;
        }
        _box.style.display = DisplayStyle.None;
        UiLog.Verbose("RearViewNoticeView: hidden");
    }
}
