namespace RearViewCamera.Ui;

using KydlCore.Ui;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The rear view drawn through KydlCore's shared UI Toolkit panel: the small camera window or the
/// full screen view.
/// </summary>
/// <remarks>
/// The frame never takes input, so the game's HUD clicks through it. The camera image is a child
/// element that fills the frame and takes <c>scaleX(-1)</c> for the mirror, so the border of the
/// frame stays unmirrored.
/// </remarks>
internal sealed class RearViewHudView
{
    private readonly VisualElement _frame;
    private readonly VisualElement _image;

    private Texture? _texture;
    private string _state = "hidden";

    private RearViewHudView(VisualElement frame, VisualElement image)
    {
        _frame = frame;
        _image = image;
    }

    internal VisualElement Element => _frame;
    internal bool Visible => _frame.style.display == DisplayStyle.Flex;

    /// <summary>Everything starts hidden.</summary>
    internal static RearViewHudView Build()
    {
        // Ignore picking lets clicks pass through to the game's HUD.
        var frame = new VisualElement { name = "RearViewCamera_Hud", pickingMode = PickingMode.Ignore };
        frame.style.position = Position.Absolute;
        // The panel colour fills the frame until a texture is shown.
        frame.style.backgroundColor = UiKit.Panel; // behind the image, shows until the first frame arrives
        frame.style.display = DisplayStyle.None;

        var image = new VisualElement { name = "RearViewCamera_Image", pickingMode = PickingMode.Ignore };
        image.style.position = Position.Absolute;
        // Pinned to all four edges, so the image fills the frame inside its border.
        image.style.left = 0;
        image.style.top = 0;
        image.style.right = 0;
        image.style.bottom = 0;
        frame.Add(image);

        UiLog.Verbose("RearViewHudView: built (hidden)");
        return new RearViewHudView(frame, image);
    }

    /// <summary>
    /// The small window at the given position and size in panel units, with the given border width and the mirror flip.
    /// </summary>
    internal void ShowSmall(Texture texture, float left, float top, float width, float height, float border, bool mirror)
    {
        var style = _frame.style;
        style.left = left;
        style.top = top;
        style.width = width;
        style.height = height;
        // Auto clears the edges set by the full-screen view; otherwise they would still stretch
        // the frame.
        style.right = StyleKeyword.Auto;
        style.bottom = StyleKeyword.Auto;
        SetBorder(border);
        Apply(texture, mirror, $"small {width:F0}x{height:F0} at ({left:F0}, {top:F0}) panel units, border {border:F1}");
    }

    /// <summary>
    /// The full screen view: the frame reaches every edge of the panel and has no border.
    /// </summary>
    internal void ShowFullScreen(Texture texture, bool mirror)
    {
        var style = _frame.style;
        style.left = 0;
        style.top = 0;
        style.right = 0;
        style.bottom = 0;
        // Auto clears the size left by the small window, so the four edges decide the size.
        style.width = StyleKeyword.Auto;
        style.height = StyleKeyword.Auto;
        SetBorder(0f);
        Apply(texture, mirror, "full screen");
    }

    internal void Hide()
    {
        if (_frame.style.display == DisplayStyle.None)
        {
            return; // every frame while the rear view is off - keep the log quiet
        }

        _frame.style.display = DisplayStyle.None;
        // Clearing the cached texture forces the next Apply to set the image again.
        _image.style.backgroundImage = StyleKeyword.None;
        _texture = null;
        Log("hidden");
    }

    private void Apply(Texture texture, bool mirror, string state)
    {
        // The background is set only when the texture object changes, not every frame.
        if (texture != _texture)
        {
            _image.style.backgroundImage = ToBackground(texture);
            _texture = texture;
            UiLog.Verbose($"RearViewHudView: texture {(texture != null ? $"{texture.name} {texture.width}x{texture.height}" : "none")}");
        }

        // Only the image is flipped; the flip is horizontal.
        _image.style.scale = new Scale(new Vector3(mirror ? -1f : 1f, 1f, 1f));
        _frame.style.display = DisplayStyle.Flex;
        Log(state + (mirror ? ", mirrored" : ""));
    }

    private static StyleBackground ToBackground(Texture texture)
    {
        if (texture is RenderTexture renderTexture)
        {
            // A RenderTexture needs its own Background wrapper; any type other than this or
            // Texture2D shows no image.
            return new StyleBackground(Background.FromRenderTexture(renderTexture));
        }

        return texture is Texture2D texture2D ? new StyleBackground(texture2D) : new StyleBackground(StyleKeyword.None);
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

    private void Log(string state)
    {
        // Repeated states are not logged again.
        if (state == _state)
        {
            return; // every frame the rear view is up - keep the log quiet
        }

        UiLog.Verbose($"RearViewHudView: {_state} -> {state}");
        _state = state;
    }
}
