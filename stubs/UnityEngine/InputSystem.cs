// Stand-in for Unity's Input System package (UnityEngine.InputSystem): an action and the paths it
// is bound to.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>A named input that is bound to one or more control paths.</summary>
    public sealed class InputAction
    {
        private readonly List<InputBinding> _bindings = new List<InputBinding>();

        /// <summary>Creates an action bound to the given control paths, e.g. "&lt;Keyboard&gt;/n" (host).</summary>
        public InputAction(params string[] bindingPaths)
        {
            foreach (var path in bindingPaths)
            {
                _bindings.Add(new InputBinding(path));
            }
        }

        /// <summary>The action's bindings.</summary>
        public IReadOnlyList<InputBinding> bindings => _bindings;
    }

    /// <summary>One control path an action listens to.</summary>
    public struct InputBinding
    {
        /// <summary>Creates a binding to a control path.</summary>
        public InputBinding(string path)
        {
            effectivePath = path;
        }

        /// <summary>The control path in use.</summary>
        public string effectivePath { get; }
    }
}
