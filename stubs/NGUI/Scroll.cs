// Stand-in for NGUI (a Unity UI toolkit): scrolling, layout and dragging. UIScrollView, SpringPanel,
// UIGrid, UITable, UICenterOnChild, UIWrapContent, UIDragScrollView, UIDragObject, UIDragDropItem,
// UIDragCamera and UIDraggableCamera. Drags arrive as OnPress/OnDragStart/OnDrag/OnDragEnd messages
// and move things by the delta (in UI units); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour {
    public enum Movement { Horizontal, Vertical }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    [NonSerialized] public OnDragNotification onDragStarted;
    [NonSerialized] public OnDragNotification onDragFinished;
    [NonSerialized] public OnDragNotification onMomentumMove;
    [NonSerialized] public OnDragNotification onStoppedMoving;
    internal UICenterOnChild centerOnChild;
    bool mDragging;
    bool mHasStart;
    Vector3 mStartPos;
    Vector3 mMomentum;

    public bool isDragging { get { return mDragging; } }
    public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }

    void Start() { Remember(); }

    void Remember() {
        if (!mHasStart) { mHasStart = true; mStartPos = transform.localPosition; }
    }

    // Moves the content by relative (local units); the clip region stays in place.
    public void MoveRelative(Vector3 relative) {
        UIPanel.Move(transform, relative);
    }

    // Back to where the content was when the view started.
    public void ResetPosition() {
        Remember();
        mMomentum = Vector3.zero;
        MoveRelative(mStartPos - transform.localPosition);
    }

    // No scroll bars are drawn, so there is nothing to bring up to date.
    public void UpdatePosition() { }

    // Moves the content delta units along its axis.
    public void Scroll(float delta) {
        MoveRelative(canMoveHorizontally ? new Vector3(delta, 0f, 0f) : new Vector3(0f, delta, 0f));
    }

    public void Press(bool pressed) {
        if (pressed) {
            mMomentum = Vector3.zero;
            SpringPanel.Stop(gameObject);
            return;
        }
        if (!mDragging) return;
        mDragging = false;
        if (onDragFinished != null) onDragFinished();
        if (centerOnChild != null && centerOnChild.enabled) {
            mMomentum = Vector3.zero;
            centerOnChild.Recenter();
        }
        if (mMomentum == Vector3.zero && onStoppedMoving != null) onStoppedMoving();
    }

    public void Drag(Vector2 delta) {
        if (!mDragging) {
            mDragging = true;
            if (onDragStarted != null) onDragStarted();
        }
        mMomentum = new Vector3(movement == Movement.Vertical ? 0f : delta.x, movement == Movement.Horizontal ? 0f : delta.y, 0f);
        MoveRelative(mMomentum);
    }

    // After a drag the content keeps moving, slowing down, until it stops.
    void Update() {
        if (mDragging || mMomentum == Vector3.zero) return;
        mMomentum *= (float)Math.Exp(-20f * Time.deltaTime);
        if (mMomentum.magnitude < 0.5f) {
            mMomentum = Vector3.zero;
            if (onStoppedMoving != null) onStoppedMoving();
            return;
        }
        MoveRelative(mMomentum);
        if (onMomentumMove != null) onMomentumMove();
    }
}

// Moves its object's local position toward target, easing out, and then disables itself.
public class SpringPanel : MonoBehaviour {
    Vector3 target;
    float strength = 10f;

    void Awake() { target = transform.localPosition; }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength) {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    public static void Stop(GameObject go) {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }

    void Update() {
        Vector3 pos = transform.localPosition;
        Vector3 next = Vector3.Lerp(pos, target, 1f - (float)Math.Exp(-strength * Time.deltaTime));
        if ((next - target).sqrMagnitude < 0.0001f) {
            next = target;
            enabled = false;
        }
        UIPanel.Move(transform, next - pos);
    }
}

// Lays out its active children in cells: left to right, maxPerLine to a line.
public class UIGrid : MonoBehaviour {
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;

    void Start() { Reposition(); }

    void Update() {
        if (repositionNow) {
            repositionNow = false;
            Reposition();
        }
    }

    // The active children in order.
    public List<Transform> GetChildList() {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) {
            Transform t = transform.GetChild(i);
            if (t.gameObject.activeSelf) list.Add(t);
        }
        return list;
    }

    public Transform GetChild(int index) {
        List<Transform> list = GetChildList();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public int GetIndex(Transform t) {
        return GetChildList().IndexOf(t);
    }

    public void Reposition() {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++) {
            int line = maxPerLine > 0 ? i / maxPerLine : 0;
            int cell = maxPerLine > 0 ? i % maxPerLine : i;
            list[i].localPosition = new Vector3(cellWidth * cell, -cellHeight * line, list[i].localPosition.z);
        }
    }
}

// Lays out its active children in rows of `columns` (one row when 0), each cell as large as the
// largest widget in its column and row, plus padding on every side.
public class UITable : MonoBehaviour {
    public int columns;
    public Vector2 padding;
    public bool repositionNow;

    void Start() { Reposition(); }

    void Update() {
        if (repositionNow) {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition() {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) {
            if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
        }
        int cols = columns > 0 ? columns : list.Count;
        if (cols == 0) return;
        float[] w = new float[cols];
        float[] h = new float[(list.Count + cols - 1) / cols];
        UIWidget[] widgets = new UIWidget[list.Count];
        for (int i = 0; i < list.Count; i++) {
            widgets[i] = list[i].GetComponent<UIWidget>();
            if (widgets[i] == null) continue;
            w[i % cols] = Mathf.Max(w[i % cols], widgets[i].width);
            h[i / cols] = Mathf.Max(h[i / cols], widgets[i].height);
        }
        float x = 0f, y = 0f;
        for (int i = 0; i < list.Count; i++) {
            if (i % cols == 0) {
                x = 0f;
                if (i > 0) y += h[i / cols - 1] + padding.y * 2f;
            }
            // The widget's top-left corner goes to the cell's top-left corner.
            Vector3 tl = widgets[i] != null ? widgets[i].localCorners[1] : Vector3.zero;
            list[i].localPosition = new Vector3(x + padding.x - tl.x, -y - padding.y - tl.y, list[i].localPosition.z);
            x += w[i % cols] + padding.x * 2f;
        }
    }
}

// Springs the panel so that the child nearest the panel's centre is centred, when enabled and after
// each drag of the scroll view.
public class UICenterOnChild : MonoBehaviour {
    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    void OnEnable() {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (sv != null) sv.centerOnChild = this;
        Recenter();
    }

    internal void Recenter() {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null) return;
        Vector3 center = panel.worldCenter;
        Transform best = null;
        float min = float.MaxValue;
        for (int i = 0; i < transform.childCount; i++) {
            Transform t = transform.GetChild(i);
            float d = (t.position - center).sqrMagnitude;
            if (t.gameObject.activeSelf && d < min) { min = d; best = t; }
        }
        if (best == null) return;
        mCenteredObject = best.gameObject;
        Transform pt = panel.transform;
        Vector3 offset = pt.InverseTransformPoint(best.position) - pt.InverseTransformPoint(center);
        UIScrollView sv = panel.GetComponent<UIScrollView>();
        if (sv != null && sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
        if (sv != null && sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
        offset.z = 0f;
        SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, 8f);
    }
}

// Keeps a few children laid out itemSize apart along the scroll direction and, as the panel
// scrolls, moves those that leave one end to the other, telling onInitializeItem which data index
// (realIndex) each now shows. minIndex..maxIndex limits the indices unless both are equal.
public class UIWrapContent : MonoBehaviour {
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public int itemSize = 100;
    public bool cullContent = true;
    public int minIndex;
    public int maxIndex;
    [NonSerialized] public OnInitializeItem onInitializeItem;
    List<Transform> mChildren = new List<Transform>();
    Vector2 mLastOffset;

    bool horizontal {
        get {
            UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
            return sv == null || sv.movement != UIScrollView.Movement.Vertical;
        }
    }

    public void SortAlphabetically() {
        Collect();
        mChildren.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        ResetChildPositions();
    }

    public void SortBasedOnScrollMovement() {
        Collect();
        bool h = horizontal;
        mChildren.Sort((a, b) => h ? a.localPosition.x.CompareTo(b.localPosition.x) : b.localPosition.y.CompareTo(a.localPosition.y));
        ResetChildPositions();
    }

    void Collect() {
        mChildren.Clear();
        for (int i = 0; i < transform.childCount; i++) mChildren.Add(transform.GetChild(i));
    }

    void ResetChildPositions() {
        bool h = horizontal;
        for (int i = 0; i < mChildren.Count; i++) {
            mChildren[i].localPosition = h ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
        }
    }

    void Update() {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel != null && panel.clipOffset != mLastOffset) WrapContent();
    }

    public void WrapContent() {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null || mChildren.Count == 0 || itemSize <= 0) return;
        mLastOffset = panel.clipOffset;
        bool h = horizontal;
        float span = itemSize * mChildren.Count;
        Vector3 c = transform.InverseTransformPoint(panel.worldCenter);
        float center = h ? c.x : -c.y;
        for (int i = 0; i < mChildren.Count; i++) {
            Transform t = mChildren[i];
            if (t == null) continue;
            float along = h ? t.localPosition.x : -t.localPosition.y;
            float moved = along;
            while (moved - center < -span * 0.5f && InRange(moved + span)) moved += span;
            while (moved - center > span * 0.5f && InRange(moved - span)) moved -= span;
            if (moved == along) continue;
            t.localPosition = h ? new Vector3(moved, t.localPosition.y, t.localPosition.z) : new Vector3(t.localPosition.x, -moved, t.localPosition.z);
            UpdateItem(t, i);
        }
    }

    // Initialises every item again with the data index it shows.
    public void render() {
        for (int i = 0; i < mChildren.Count; i++) {
            if (mChildren[i] != null) UpdateItem(mChildren[i], i);
        }
    }

    bool InRange(float along) {
        int real = Mathf.RoundToInt(along / itemSize);
        return minIndex == maxIndex || (real >= minIndex && real <= maxIndex);
    }

    void UpdateItem(Transform t, int wrapIndex) {
        if (onInitializeItem == null) return;
        float along = horizontal ? t.localPosition.x : -t.localPosition.y;
        onInitializeItem(t.gameObject, wrapIndex, Mathf.RoundToInt(along / itemSize));
    }
}

// Hands drags of its object to the scroll view (found in the parents when not set).
public class UIDragScrollView : MonoBehaviour {
    public UIScrollView scrollView;

    UIScrollView view {
        get {
            if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
            return scrollView;
        }
    }

    void OnPress(bool pressed) { if (enabled && view != null) view.Press(pressed); }
    void OnDrag(Vector2 delta) { if (enabled && view != null) view.Drag(delta); }
}

// Moves its object by each drag delta.
public class UIDragObject : MonoBehaviour {
    protected void OnDrag(Vector2 delta) {
        if (enabled) transform.localPosition += new Vector3(delta.x, delta.y, 0f);
    }

    // No momentum is kept, so there is nothing left to stop.
    public void CancelMovement() { }
}

// A drag-and-drop item: OnDragStart starts the drag on it (or on a clone when cloneOnDrag), OnDrag
// moves the dragged item, OnDragEnd releases it over UICamera.hoveredObject (a clone is then
// destroyed). UICamera.currentTouch.dragged is the dragged object.
public class UIDragDropItem : MonoBehaviour {
    public bool cloneOnDrag;
    protected Transform mTrans;
    protected bool mDragging;
    UIDragDropItem mClone;
    bool mIsClone;

    protected virtual void Start() { mTrans = transform; }

    protected void OnDragStart() {
        if (enabled && !mDragging && mClone == null) StartDragging();
    }

    protected void OnDrag(Vector2 delta) {
        UIDragDropItem item = mClone != null ? mClone : this;
        if (item.mDragging) item.OnDragDropMove(delta);
    }

    protected void OnDragEnd() {
        UIDragDropItem item = mClone != null ? mClone : this;
        mClone = null;
        if (item.mDragging) item.OnDragDropRelease(UICamera.hoveredObject);
    }

    protected virtual void StartDragging() {
        if (!cloneOnDrag) {
            Begin();
            return;
        }
        Transform t = transform;
        GameObject clone = NGUITools.AddChild(t.parent.gameObject, gameObject);
        clone.transform.localPosition = t.localPosition;
        clone.transform.localRotation = t.localRotation;
        clone.transform.localScale = t.localScale;
        mClone = clone.GetComponent<UIDragDropItem>();
        mClone.mIsClone = true;
        mClone.cloneOnDrag = false;
        mClone.Begin();
    }

    void Begin() {
        mTrans = transform;
        mDragging = true;
        UICamera.currentTouch.dragged = gameObject;
        OnDragDropStart();
    }

    protected virtual void OnDragDropStart() { }

    protected virtual void OnDragDropMove(Vector2 delta) {
        mTrans.localPosition += new Vector3(delta.x, delta.y, 0f);
    }

    protected virtual void OnDragDropRelease(GameObject surface) {
        mDragging = false;
        if (mIsClone) Destroy(gameObject);
    }
}

// Drags the camera of draggableCamera with its object's drags.
public class UIDragCamera : MonoBehaviour {
    public UIDraggableCamera draggableCamera;

    void OnDrag(Vector2 delta) {
        if (enabled && draggableCamera != null) draggableCamera.Drag(delta);
    }
}

// A camera moved against each drag, so the view follows the finger.
public class UIDraggableCamera : MonoBehaviour {
    public void Drag(Vector2 delta) {
        transform.localPosition -= new Vector3(delta.x, delta.y, 0f);
    }
}
