// Stand-in for Unity: Transform (position and rotation kept relative to the parent, no scale),
// RectTransform (screen rectangle set by the host) and RectTransformUtility.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Place of a GameObject and its link in the parent/child hierarchy.</summary>
    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = new Quaternion(0f, 0f, 0f, 1f);

        internal Transform()
        {
        }

        /// <summary>The parent transform (setting it keeps the world pose).</summary>
        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        /// <summary>Number of children.</summary>
        public int childCount
        {
            get => _children.Count;
        }

        /// <summary>World position.</summary>
        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + _parent.rotation * _localPosition;
            set => _localPosition = _parent == null ? value : _parent.rotation.Inverse() * (value - _parent.position);
        }

        /// <summary>World rotation.</summary>
        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : _parent.rotation.Inverse() * value;
        }

        /// <summary>The world direction of local +Z.</summary>
        public Vector3 forward
        {
            get => rotation * new Vector3(0f, 0f, 1f);
        }

        /// <summary>The child at index.</summary>
        public Transform GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>Moves this under another transform (or to the root), keeping the world pose.</summary>
        public void SetParent(Transform value)
        {
            var position = this.position;
            var rotation = this.rotation;
            _parent?._children.Remove(this);
            _parent = value;
            _parent?._children.Add(this);
            SetPositionAndRotation(position, rotation);
        }

        /// <summary>Sets world position and rotation together.</summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Takes the place of another transform in the hierarchy (for AddComponent of RectTransform).</summary>
        internal void TakeOver(Transform old)
        {
            _localPosition = old._localPosition;
            _localRotation = old._localRotation;
            _parent = old._parent;
            if (_parent != null)
            {
                _parent._children[_parent._children.IndexOf(old)] = this;
            }

            _children.AddRange(old._children);
            foreach (var child in _children)
            {
                child._parent = this;
            }

            old._children.Clear();
            old._parent = null;
        }
    }

    /// <summary>A UI transform; its rectangle on screen is given in pixels by the host.</summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>Host: the rectangle in screen pixels, origin bottom-left.</summary>
        public Rect screenRect { get; set; }

        /// <summary>Fills four corners from screenRect: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCorners)
        {
            var r = screenRect;
            fourCorners[0] = new Vector3(r.x, r.y, 0f);
            fourCorners[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCorners[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCorners[3] = new Vector3(r.x + r.width, r.y, 0f);
        }
    }

    /// <summary>Screen-space helpers for UI.</summary>
    public static class RectTransformUtility
    {
        /// <summary>Screen point of a world point; UI corners here are already screen pixels.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }
    }
}
