// Stand-in for Unity: UnityEngine.Object (live-object registry, destruction, cloning), HideFlags,
// ScriptableObject and UnityException.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>Base of every engine object; tracks which objects are alive.</summary>
    public class Object
    {
        private static int _nextId;

        /// <summary>Live objects in creation order.</summary>
        internal static readonly List<Object> Live = new List<Object>();

        private int _id;
        private bool _destroyed;

        /// <summary>Registers the new object as live.</summary>
        public Object()
        {
            Register();
        }

        /// <summary>The object's name.</summary>
        public virtual string name { get; set; } = "";

        /// <summary>Save/show flags (stored only).</summary>
        public HideFlags hideFlags { get; set; }

        /// <summary>Unique id of this object.</summary>
        public int GetInstanceID()
        {
            return _id;
        }

        /// <summary>Destroys the object at once (see the subclasses for what goes with it).</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyNow();
            }
        }

        /// <summary>Keeps the object across scene loads; there are no scene loads here.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>Returns a copy of the original, registered as a new live object.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)original.CloneForInstantiate();
        }

        /// <summary>Copies this object for Instantiate; subclasses deep-copy what they own.</summary>
        protected internal virtual Object CloneForInstantiate()
        {
            var copy = (Object)MemberwiseClone();
            copy.Register();
            return copy;
        }

        /// <summary>Marks the object destroyed and drops it from the registry.</summary>
        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        private void Register()
        {
            _id = ++_nextId;
            _destroyed = false;
            Live.Add(this);
        }

        /// <summary>Calls the parameterless method of that name (any access, most-derived first), if any.</summary>
        internal static void SendMessage(object target, string method)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info == null)
                {
                    continue;
                }

                try
                {
                    info.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }

                return;
            }
        }

        /// <summary>True when both are the same object, or both are null or destroyed.</summary>
        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a._destroyed;
            var bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        /// <summary>Negation of ==.</summary>
        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>The same object, or null while this one is destroyed.</summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || other == null && _destroyed;
        }

        /// <summary>The instance id.</summary>
        public override int GetHashCode()
        {
            return _id;
        }

        /// <summary>The name and type, as Unity prints objects.</summary>
        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    /// <summary>Save/show flags of an object.</summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    /// <summary>Base of data assets created with new.</summary>
    public class ScriptableObject : Object
    {
    }

    /// <summary>An error raised by the engine.</summary>
    public class UnityException : Exception
    {
    }
}
