// Stand-in for Unity's UI module: Canvas, RenderMode and CanvasGroup (stored values).
namespace UnityEngine
{
    /// <summary>A UI canvas.</summary>
    public sealed class Canvas : Behaviour
    {
        /// <summary>The topmost Canvas up the transform hierarchy (this one when none above).</summary>
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var canvas = t.gameObject.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }

                return root;
            }
        }

        /// <summary>Draw order among canvases.</summary>
        public int sortingOrder { get; set; }

        /// <summary>How the canvas is drawn.</summary>
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        /// <summary>Camera of a screen-space-camera or world canvas.</summary>
        public Camera worldCamera { get; set; }
    }

    /// <summary>How a canvas is drawn.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>Fades a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        /// <summary>Opacity of the group.</summary>
        public float alpha { get; set; } = 1f;
    }
}
