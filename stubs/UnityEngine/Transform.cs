// Stand-in for UnityEngine (the Unity engine): Transform — hierarchy, paths, local and world position, rotation and
// scale (full TRS chain), reparenting that keeps the world transform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 mLocalPosition;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        Vector3 mEuler;         // last Euler angles set, returned while the rotation is unchanged
        Quaternion mEulerRot;
        bool mHasEuler;

        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

        public Vector3 position {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }
        /// <summary>
        /// This property is internal here, so code outside this assembly cannot read or set the
        /// world rotation. In Unity, Transform.rotation is public.
        /// </summary>
        internal Quaternion rotation {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }
        public Vector3 localEulerAngles {
            get {
                var q = mLocalRotation;
                if (mHasEuler && q.x == mEulerRot.x && q.y == mEulerRot.y && q.z == mEulerRot.z && q.w == mEulerRot.w) return mEuler;
                return q.eulerAngles;
            }
            set {
                mLocalRotation = mEulerRot = Quaternion.Euler(value);
                mEuler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
                mHasEuler = true;
            }
        }
        static float Wrap(float a) { a %= 360; return a < 0 ? a + 360 : a; }
        public Vector3 lossyScale {
            // Here the world scale is the component-wise product of the local scales, with
            // rotation ignored. Unity derives lossyScale from the full matrix, so the two differ
            // under a rotated, non-uniformly scaled parent.
            get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
            return mParent == null ? q : mParent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = mParent == null ? p : mParent.InverseTransformPoint(p);
            var r = Quaternion.Inverse(mLocalRotation) * (q - mLocalPosition);
            return new Vector3(Div(r.x, mLocalScale.x), Div(r.y, mLocalScale.y), Div(r.z, mLocalScale.z));
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform parent { get { return mParent; } set { SetParent(value); } }
        // keeps the world position, rotation and scale
        void SetParent(Transform p)
        {
            if (p == mParent) return;
            if (p != null && p.IsChildOf(this)) {
                Debug.LogError("SetParent: " + p.name + " is a child of " + name);
                return;
            }
            var go = gameObject;
            bool was = go.activeInHierarchy;
            var wp = position; var wr = rotation; var ws = lossyScale;
            AttachTo(p);
            position = wp;
            rotation = wr;
            var ps = p == null ? Vector3.one : p.lossyScale;
            mLocalScale = new Vector3(ps.x == 0 ? mLocalScale.x : ws.x / ps.x, ps.y == 0 ? mLocalScale.y : ws.y / ps.y, ps.z == 0 ? mLocalScale.z : ws.z / ps.z);
            if (go.mInScene && was != go.activeInHierarchy) {
                if (was) Scene.Deactivate(go); else Scene.Activate(go);
            }
        }
        internal void AttachTo(Transform p)
        {
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = p;
            if (p != null) p.mChildren.Add(this);
        }

        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= mChildren.Count) throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            return mChildren[index];
        }
        internal bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.mParent) if (t == p) return true;
            return false;
        }
        // name or "a/b" path below this transform; inactive children are found too
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/')) {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.mChildren) {
                    if (c.name == part) { next = c; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }
        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
    }
}
