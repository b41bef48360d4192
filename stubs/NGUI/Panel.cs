// Stand-in for NGUI (a Unity UI toolkit): UIPanel (depth, clip region and offset), UIRoot (keeps
// its scale at 2/manualHeight so UI units map to world units) and UICamera (the camera's event
// component with the static touch and hover state). Nothing is drawn and no rays are cast.
using UnityEngine;

public class UIPanel : MonoBehaviour {
    public int depth;
    public int sortingOrder;
    public float alpha = 1f;
    // x, y = centre, z, w = size; a zero size means the panel does not clip (it spans the screen).
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;

    public float width {
        get { return baseClipRegion.z > 0f ? baseClipRegion.z : ScreenHeight() * Screen.width / Screen.height; }
    }

    public float height {
        get { return baseClipRegion.w > 0f ? baseClipRegion.w : ScreenHeight(); }
    }

    public Vector2 GetViewSize() {
        return new Vector2(width, height);
    }

    // The centre of the shown region in world space.
    internal Vector3 worldCenter {
        get { return transform.TransformPoint(new Vector3(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, 0f)); }
    }

    // Moves the panel by delta while its clip region stays where it was (as scrolling does).
    internal static void Move(Transform t, Vector3 delta) {
        t.localPosition += delta;
        UIPanel p = t.GetComponent<UIPanel>();
        if (p != null) p.clipOffset -= new Vector2(delta.x, delta.y);
    }

    float ScreenHeight() {
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        return root != null ? root.manualHeight : Screen.height;
    }
}

public class UIRoot : MonoBehaviour {
    public int manualHeight = 720;

    void Awake() { UpdateScale(); }
    void Update() { UpdateScale(); }

    void UpdateScale() {
        float s = 2f / manualHeight;
        if (transform.localScale != new Vector3(s, s, s)) transform.localScale = new Vector3(s, s, s);
    }
}

public class UICamera : MonoBehaviour {
    public class MouseOrTouch {
        public GameObject dragged;
    }

    // Set by whoever feeds input (the host or a test); the drag-and-drop items set currentTouch.dragged.
    public static Camera currentCamera;
    public static Vector2 lastTouchPosition;
    public static Vector3 lastWorldPosition;
    public static GameObject hoveredObject;
    public static MouseOrTouch currentTouch = new MouseOrTouch();

    void Awake() {
        if (currentCamera == null) currentCamera = GetComponent<Camera>();
    }
}
