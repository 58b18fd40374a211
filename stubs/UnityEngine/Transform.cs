// Stand-in for Unity's Transform and RectTransform: the hierarchy, local and world placement,
// and the anchored rectangles of UI layout (layout groups are not applied).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void TakeOver(Transform old)
        {
            gameObject = old.gameObject;
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parentTransform = old.parentTransform;
            children.AddRange(old.children);
            foreach (Transform child in children) child.parentTransform = this;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            old.destroyed = true;
            allObjects.Remove(old);
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            List<(GameObject, bool)> before = Engine.ActiveStates(gameObject);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only position and rotation are kept in world space here, and localScale stays as it
            // was, unlike Unity, which also changes localScale to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
            Engine.ApplyActiveChanges(before);
        }

        public void SetAsLastSibling()
        {
            // A root transform is left where it is in this stub, unlike Unity, which moves it to
            // the end of the scene's root objects.
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform != null ? parentTransform.TransformPoint(inParent) : inParent;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform != null ? parentTransform.InverseTransformPoint(point) : point;
            Vector3 local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 position
        {
            get => parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform != null ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        /// <summary>
        /// This can only be read here, while Unity's localEulerAngles can also be set.
        /// </summary>
        public Vector3 localEulerAngles => localRotation.eulerAngles;

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition = Vector2.zero;
        public Vector2 sizeDelta;

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        // A root canvas covers the screen; every other rectangle follows its anchors in the parent.
        public Rect rect
        {
            get
            {
                // The root canvas is a fixed 1920 by 1080 whatever the screen size, unlike Unity,
                // which sizes it from the screen.
                Rect parentRect = parentTransform is RectTransform p ? p.rect
                    : GetComponent<Canvas>() != null ? new Rect(0f, 0f, 1920f, 1080f) : new Rect(0f, 0f, 0f, 0f);
                if (!(parentTransform is RectTransform) && parentRect.width > 0f) return parentRect;
                Vector2 size = Vector2.Scale(anchorMax - anchorMin, parentRect.size) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
