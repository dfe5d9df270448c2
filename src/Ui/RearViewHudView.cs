/*
 * Owns the rear-view window on the UI Toolkit panel. Build creates a hidden frame with a child
 * image stretched to its edges, and the caller adds Element to a panel. The caller places the
 * window with ShowSmall or ShowFullScreen. Each sets the frame's geometry and border, then goes
 * through Apply, which binds the texture, sets mirroring and makes the frame visible; Hide
 * reverses this. The bound texture and the last logged state are kept between calls. Repeated
 * placements with unchanged input therefore neither rebind the background nor write a log line.
 */
using KydlCore.Ui;
using UnityEngine;
using UnityEngine.UIElements;

namespace RearViewCamera.Ui;

/// <summary>UI-Toolkit view of the picture-in-picture HUD.</summary>
/// <remarks>
/// The container has exactly two modes. The small window is sized in pixels from its
/// edges, so it can be laid out next to the vanilla minimap. The full-screen cover is
/// stretched over every anchor. Picking mode is Ignore, so the window never takes clicks
/// meant for the game under it.
/// </remarks>
internal sealed class RearViewHudView
{
    private readonly VisualElement _frame;
    private readonly VisualElement _image;
    /// <summary>
    /// The texture currently bound to the image. Apply compares it by reference and Hide clears it,
    /// so a hide followed by a show always rebinds.
    /// </summary>
    private Texture _texture;
    /// <summary>
    /// Last state string passed to Log; it starts as "hidden" to match the frame's initial display
    /// of None.
    /// </summary>
    private string _state = "hidden";

    private RearViewHudView(VisualElement frame, VisualElement image)
    {
        _frame = frame;
        _image = image;
    }

    internal VisualElement Element => _frame;

    /// <summary>
    /// True only after Apply has run and before the next Hide, since only those two write display.
    /// </summary>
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
                display = DisplayStyle.None,
            },
        };
        var image = new VisualElement
        {
            name = "RearViewCamera_Image",
            pickingMode = PickingMode.Ignore,
        };
        // Pinning all four edges to zero makes the image follow whatever size the frame takes, in
        // either mode.
        image.style.position = Position.Absolute;
        image.style.left = 0f;
        image.style.top = 0f;
        image.style.right = 0f;
        image.style.bottom = 0f;
        frame.Add(image);
        UiLog.Verbose("RearViewHudView: built (hidden)");
        return new RearViewHudView(frame, image);
    }

    /// <summary>Lays the window out as a pixel-sized rectangle at the given offset from the
    /// top-left corner of the screen panel.</summary>
    internal void ShowSmall(Texture texture, float left, float top,
        float width, float height, float border, bool mirror)
    {
        var style = _frame.style;
        style.left = left;
        style.top = top;
        style.width = width;
        style.height = height;
        // Auto releases the right and bottom pins a previous ShowFullScreen set to 0, so left,
        // top, width and height alone fix the rectangle, e.g. 480x270 at (1400, 300).
        style.right = StyleKeyword.Auto;
        style.bottom = StyleKeyword.Auto;
        SetBorder(border);
        Apply(texture, mirror,
            "small " + width.ToString("F0") + "x" + height.ToString("F0") +
            " at (" + left.ToString("F0") + ", " + top.ToString("F0") +
            ") panel units, border " + border.ToString("F1"));
    }

    /// <summary>Covers the whole screen. No border, the texture fills the panel.</summary>
    internal void ShowFullScreen(Texture texture, bool mirror)
    {
        var style = _frame.style;
        style.left = 0f;
        style.top = 0f;
        style.right = 0f;
        style.bottom = 0f;
        // Auto clears the width and height a previous ShowSmall set, so the four zero edges alone
        // decide the size.
        style.width = StyleKeyword.Auto;
        style.height = StyleKeyword.Auto;
        SetBorder(0f);
        Apply(texture, mirror, "full screen");
    }

    internal void Hide()
    {
        // Already hidden: return before touching any style, so repeated calls while off change
        // nothing and log nothing.
        if (_frame.style.display == DisplayStyle.None)
        {
            return;
        }
        _frame.style.display = DisplayStyle.None;
        // Dropping the background and the cached reference makes the next Apply bind the texture
        // again, even when it is the same object.
        _image.style.backgroundImage = StyleKeyword.None;
        _texture = null;
        Log("hidden");
    }

    private void Apply(Texture texture, bool mirror, string state)
    {
        // Reference comparison: the background style is rebuilt only when a different texture, or
        // null, arrives.
        if (texture != _texture)
        {
            _image.style.backgroundImage = ToBackground(texture);
            _texture = texture;
            UiLog.Verbose("RearViewHudView: texture " +
                (texture != null
                    ? texture.name + " " + texture.width + "x" + texture.height
                    : "none"));
        }
        // A negative x scale flips the image left to right; 1 shows it unflipped.
        _image.style.scale = new StyleScale(new Scale(new Vector3(mirror ? -1f : 1f, 1f, 1f)));
        _frame.style.display = DisplayStyle.Flex;
        // The state string carries mode, size, position, border and mirroring, so Log writes only
        // when one of them differs from the last call.
        Log(state + (mirror ? ", mirrored" : ""));
    }

    private static StyleBackground ToBackground(Texture texture)
    {
        // A RenderTexture has to be wrapped in a Background and a Texture2D converts directly; any
        // other type, and null, leaves the image empty.
        if (texture is RenderTexture render)
        {
            return new StyleBackground(Background.FromRenderTexture(render));
        }
        if (texture is Texture2D tex2d)
        {
            return new StyleBackground(tex2d);
        }
        return new StyleBackground(StyleKeyword.None);
    }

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

    // Logged only on change: the placement is recomputed every frame and would
    // otherwise write a line per frame.
    private void Log(string state)
    {
        if (state == _state)
        {
            return;
        }
        UiLog.Verbose("RearViewHudView: " + _state + " -> " + state);
        _state = state;
    }
}
