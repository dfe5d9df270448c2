// Stand-in for Unity: GameObject and its component model (Component, Behaviour, MonoBehaviour).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A scene object holding components, always including a Transform.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        /// <summary>Creates a named, active GameObject with a Transform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        /// <summary>The Transform (a RectTransform once one was added).</summary>
        public Transform transform { get; private set; }

        /// <summary>Tag string; "MainCamera" marks Camera.main.</summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>Layer index (0-31).</summary>
        public int layer { get; set; }

        /// <summary>Active itself and all its parents.</summary>
        public bool activeInHierarchy
        {
            get => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        }

        /// <summary>Sets the own active flag.</summary>
        public void SetActive(bool value)
        {
            _active = value;
        }

        /// <summary>Creates and attaches a component; a MonoBehaviour then gets Awake.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            if (component is RectTransform rect)
            {
                var old = transform;
                rect.TakeOver(old);
                Components[Components.IndexOf(old)] = rect;
                rect.Owner = this;
                transform = rect;
                old.Owner = null;
                old.DestroyNow();
                return component;
            }

            Attach(component);
            if (component is MonoBehaviour)
            {
                SendMessage(component, "Awake");
            }

            return component;
        }

        /// <summary>The first component of type T, or null.</summary>
        public T GetComponent<T>()
        {
            foreach (var component in Components)
            {
                if (component is T match)
                {
                    return match;
                }
            }

            return default;
        }

        /// <summary>All components of type T.</summary>
        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var component in Components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }

            return found.ToArray();
        }

        /// <summary>GetComponent, reporting whether one was found.</summary>
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>Destroys the components, then the child GameObjects, then itself.</summary>
        internal override void DestroyNow()
        {
            foreach (var component in Components.ToArray())
            {
                if (component is not Transform)
                {
                    component.DestroyNow();
                }
            }

            for (var i = transform.childCount - 1; i >= 0; i--)
            {
                transform.GetChild(i).gameObject.DestroyNow();
            }

            transform.parent = null;
            transform.DestroyComponent();
            base.DestroyNow();
        }

        private void Attach(Component component)
        {
            component.Owner = this;
            Components.Add(component);
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject Owner;

        /// <summary>The GameObject's name (the own name while unattached).</summary>
        public override string name
        {
            get => Owner != null ? Owner.name : base.name;
            set
            {
                if (Owner != null)
                {
                    Owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        /// <summary>The GameObject this is attached to.</summary>
        public GameObject gameObject
        {
            get => Owner;
        }

        /// <summary>The GameObject's Transform.</summary>
        public Transform transform
        {
            get => Owner?.transform;
        }

        /// <summary>The first component of type T on the same GameObject.</summary>
        public T GetComponent<T>()
        {
            return Owner.GetComponent<T>();
        }

        /// <summary>The first component of type T on this GameObject or, failing that, its parents.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.TryGetComponent(out T found))
                {
                    return found;
                }
            }

            return default;
        }

        /// <summary>Fills results with the T components of this GameObject and its descendants, depth-first.</summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(transform, includeInactive, results);
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }

            results.AddRange(t.gameObject.GetComponents<T>());
            for (var i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), includeInactive, results);
            }
        }

        /// <summary>Detaches the component from its GameObject; a Transform goes only with its GameObject.</summary>
        internal override void DestroyNow()
        {
            if (this is Transform && Owner != null)
            {
                return;
            }

            DestroyComponent();
        }

        internal void DestroyComponent()
        {
            if (this is MonoBehaviour)
            {
                SendMessage(this, "OnDestroy");
            }

            Owner?.Components.Remove(this);
            base.DestroyNow();
        }

    }

    /// <summary>A component that can be enabled or disabled.</summary>
    public class Behaviour : Component
    {
        /// <summary>Whether the component is enabled.</summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>Base of script components; the engine calls Awake, Update, LateUpdate and OnDestroy by name.</summary>
    public class MonoBehaviour : Behaviour
    {
    }
}
