// Stand-in for UnityEngine.Transform and RectTransform: the tree of GameObjects (parent, children,
// sibling order, Find) and plain stored placement values. No layout: position is the parent's
// position plus localPosition, a RectTransform's rect comes from its sizeDelta.
using StandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_localPosition;
        internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        internal Vector3 m_eulerAngles;
        internal Quaternion m_rotation = Quaternion.identity;

        internal Transform()
        {
        }

        /// <summary>
        /// Parents' rotation and scale are not applied, unlike Unity, which scales and rotates
        /// localPosition by each parent; the setter undoes the same sum.
        /// </summary>
        public Vector3 position
        {
            get
            {
                Transform p = parent;
                if (p == null)
                    return m_localPosition;
                Vector3 pp = p.position;
                return new Vector3(pp.x + m_localPosition.x, pp.y + m_localPosition.y, pp.z + m_localPosition.z);
            }
            set
            {
                Transform p = parent;
                Vector3 pp = p == null ? new Vector3(0f, 0f, 0f) : p.position;
                m_localPosition = new Vector3(value.x - pp.x, value.y - pp.y, value.z - pp.z);
            }
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        /// <summary>
        /// eulerAngles and rotation are kept apart, so setting one leaves the other as it was,
        /// whereas in Unity both read and write one rotation.
        /// </summary>
        public Vector3 eulerAngles
        {
            get { return m_eulerAngles; }
            set { m_eulerAngles = value; }
        }

        public Quaternion rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                Transform p = parent;
                if (p == null)
                    return m_localScale;
                Vector3 ps = p.lossyScale;
                return new Vector3(ps.x * m_localScale.x, ps.y * m_localScale.y, ps.z * m_localScale.z);
            }
        }

        public Transform parent
        {
            get { return gameObject.m_parent?.transform; }
        }

        public int childCount
        {
            get { return gameObject.m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return gameObject.m_children[index].transform;
        }

        /// <summary>A child by name, or a path of names joined by '/'.</summary>
        public Transform Find(string n)
        {
            Transform at = this;
            foreach (string part in n.Split('/'))
            {
                GameObject next = null;
                foreach (GameObject child in at.gameObject.m_children)
                    if (child.m_name == part)
                    {
                        next = child;
                        break;
                    }
                if (next == null)
                    return null;
                at = next.transform;
            }
            return at;
        }

        public void SetSiblingIndex(int index)
        {
            GameObject go = gameObject;
            // A root object is left where it is, unlike Unity, which also reorders root objects
            // among the scene's roots.
            if (go.m_parent == null)
                return;
            var siblings = go.m_parent.m_children;
            siblings.Remove(go);
            siblings.Insert(index < 0 ? 0 : index > siblings.Count ? siblings.Count : index, go);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>Keeps the world position, as Unity's SetParent does by default.</summary>
        public void SetParent(Transform parent)
        {
            GameObject go = gameObject;
            Vector3 world = position;
            bool was = go.IsLive;
            go.m_parent?.m_children.Remove(go);
            go.m_parent = parent?.gameObject;
            go.m_parent?.m_children.Add(go);
            position = world;
            Engine.LiveChanged(go, was);
        }

        /// <summary>
        /// Only the stored euler angles change and rotation stays, whereas Unity's Rotate turns the
        /// rotation itself.
        /// </summary>
        public void Rotate(Vector3 eulers)
        {
            m_eulerAngles = new Vector3(m_eulerAngles.x + eulers.x, m_eulerAngles.y + eulers.y, m_eulerAngles.z + eulers.z);
        }
    }

    public class RectTransform : Transform
    {
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_offsetMin;
        internal Vector2 m_offsetMax;
        internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        /// <summary>The local rectangle: sizeDelta wide and high, around the pivot.</summary>
        public Rect rect
        {
            get { return new Rect(-m_pivot.x * m_sizeDelta.x, -m_pivot.y * m_sizeDelta.y, m_sizeDelta.x, m_sizeDelta.y); }
        }

        /// <summary>The x and y of localPosition (anchors at the parent's centre).</summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        /// <summary>
        /// offsetMin and offsetMax are only stored, and rect ignores them; in Unity setting them
        /// moves the edges, which changes sizeDelta and anchoredPosition.
        /// </summary>
        public Vector2 offsetMin
        {
            get { return m_offsetMin; }
            set { m_offsetMin = value; }
        }

        public Vector2 offsetMax
        {
            get { return m_offsetMax; }
            set { m_offsetMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            m_sizeDelta = axis == Axis.Horizontal ? new Vector2(size, m_sizeDelta.y) : new Vector2(m_sizeDelta.x, size);
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, from position, size and scale.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 p = position;
            Vector3 s = lossyScale;
            float w = m_sizeDelta.x * s.x, h = m_sizeDelta.y * s.y;
            float left = p.x - m_pivot.x * w, bottom = p.y - m_pivot.y * h;
            fourCornersArray[0] = new Vector3(left, bottom, p.z);
            fourCornersArray[1] = new Vector3(left, bottom + h, p.z);
            fourCornersArray[2] = new Vector3(left + w, bottom + h, p.z);
            fourCornersArray[3] = new Vector3(left + w, bottom, p.z);
        }
    }
}
