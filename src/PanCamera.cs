/*
 * Pans and zooms a camera inside a rectangular limit. `init` binds the camera, zoom bounds, pan
 * style and a BoxCollider, and it must run before any `setupLimit*` call, because those calls use
 * `targetCamera` and `mCol`. `setupLimit` stores the scene rectangle and shrinks it by half the
 * visible area at the current orthographic size to get the allowed camera positions. It also
 * derives the zoom bounds and pulls the camera back inside the limit. `OnDrag` turns a drag delta
 * into a clamped camera move. `Update` turns a two-finger pinch or the scroll wheel into zoom,
 * then recomputes the limit at the new size.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class PanCamera : MonoBehaviour
{
    /// <summary>
    /// Multiplied with `Time.deltaTime` and the current orthographic size in `OnDrag`, so one drag
    /// pixel moves the camera further when zoomed out.
    /// </summary>
    public float speed = 50f;
    public UnityEngine.Camera targetCamera;
    /// <summary>
    /// Reads and writes the camera's orthographic size directly, with no clamping against
    /// `MinOrthoSize` or `MaxOrthoSize`.
    /// </summary>
    public float zoom
    {
        set { targetCamera.orthographicSize = value; }
        get { return targetCamera.orthographicSize; }
    }
    /// <summary>
    /// Bounds applied to pinch and scroll zoom in `Update`; `calcOrthoSize` overwrites both each
    /// time `setupLimit` runs.
    /// </summary>
    public float MinOrthoSize = 0.75f;
    public float MaxOrthoSize = 1.5f;

    /// <summary>
    /// Allowed range for the camera position, not the scene edges; `calcLimitRect` fills these from
    /// the scene rectangle.
    /// </summary>
    public Vector2 limitLBottom;
    public Vector2 limitRTop;
    /// <summary>
    /// Stays false until `calcLimitRect` runs, so `OnDrag` moves the camera unclamped before any
    /// limit is set.
    /// </summary>
    private bool isLimit = false;
    public bool enableDrag = true;

    public float perspectiveZoomSpeed = 0.01f;
    public float orthoZoomSpeed = 0.01f;

    public enum PanStyle { PAN_NORMAL, PAN_HORZ, PAN_VERT };

    private BoxCollider mCol;
    private PanStyle panStyle;

    public delegate void onZoomDelegate(UnityEngine.Camera cam, float zoom);
    public onZoomDelegate onZoom = null;

    public void init(UnityEngine.Camera cam, float zoomMin, float zoomMax, PanStyle ps = PanStyle.PAN_NORMAL)
    {
        panStyle = ps;
        targetCamera = cam;
        mZoomMin = zoomMin;
        mZoomMax = zoomMax;
        // Resets zoom to 1, so limits computed right after `init` assume unit orthographic size.
        targetCamera.orthographicSize = 1;
        mCol = mitevex.utils.tryComponent<BoxCollider>(gameObject);
    }
    public void setupLimitByWidget(UIWidget w)
    {
        // The x of side 0 and side 2 become the left and right edges, and the y of side 3 and side
        // 1 the bottom and top, all in the parent's space.
        Vector3[] result = w.GetSides(transform.parent);
        setupLimit(new Vector2(result[0].x, result[3].y), new Vector2(result[2].x, result[1].y));
        // Rescales the size that `calcLimitRect` just gave the collider by the inverse of this
        // transform's local scale.
        mCol.size = new Vector2(mCol.size.x / transform.localScale.x, mCol.size.y / transform.localScale.y);
        mCol.center = w.localCenter;
    }
    public void setupLimitByCollider(BoxCollider col)
    {
        var pos = col.gameObject.transform.localPosition;

        mCol.size = col.size;
        mCol.center = col.center;

        // Collider rectangle in parent space from position, center and half size; for example
        // pos.x 100, center.x 0, size.x 400 give lb.x -100 and rt.x 300.
        var lb = new Vector3(pos.x + col.center.x - col.size.x / 2, pos.y + col.center.y - col.size.y / 2, 0);
        var rt = new Vector3(pos.x + col.center.x + col.size.x / 2, pos.y + col.center.y + col.size.y / 2, 0);
        setupLimit(lb, rt);
    }
    /// <summary>
    /// Minimum comes from `mZoomMin` clamped to 0.1..1; maximum is rectangle width over screen
    /// width, clamped to 1..`mZoomMax`. For example, width 4000 on a 1000-wide screen gives 4, and
    /// width 800 gives 0.8, raised to 1.
    /// </summary>
    public void calcOrthoSize(Vector3 lb, Vector3 rt)
    {
        MinOrthoSize = mZoomMin;
        if (MinOrthoSize < 0.1f) MinOrthoSize = 0.1f;
        else if (MinOrthoSize > 1f) MinOrthoSize = 1f;
        MaxOrthoSize = (rt.x - lb.x) / mitevex.LuaWin.ScrWidth;
        if (MaxOrthoSize < 1f) MaxOrthoSize = 1f;
        else if (MaxOrthoSize > mZoomMax) MaxOrthoSize = mZoomMax;
    }
    /// <summary>
    /// The limit is computed first at the current zoom, then the zoom bounds, then a zero drag so
    /// the camera is pulled back inside the new limit.
    /// </summary>
    public void setupLimit(Vector3 lb, Vector3 rt)
    {
        calcLimitRect(lb, rt);
        calcOrthoSize(lb, rt);
        OnDrag(Vector2.zero);
    }
    /// <summary>
    /// Reapplies the last stored rectangle, recomputing limits and zoom bounds at the current zoom.
    /// </summary>
    public void render()
    {
        setupLimit(mLeftBottom, mRightTop);
    }

    Vector3 mLeftBottom;
    Vector3 mRightTop;
    float mZoomMin;
    float mZoomMax;
    /// <summary>
    /// Keeps the raw rectangle for recomputation after zoom. With a 1000x600 screen at orthographic
    /// size 1.5, the offset is (750,450), so lb (0,0) and rt (4000,1000) give camera bounds x
    /// 750..3250 and y 450..550.
    /// </summary>
    public void calcLimitRect(Vector3 lb, Vector3 rt)
    {
        mLeftBottom = lb;
        mRightTop = rt;

        isLimit = true;


        float orthoSize = targetCamera.orthographicSize;

        var offset = new Vector3(orthoSize * (mitevex.LuaWin.ScrWidth / 2), orthoSize * (mitevex.LuaWin.ScrHeight / 2), 0);
        limitLBottom = lb + offset;
        limitRTop = rt - offset;
        // When the rectangle is narrower than the view, the lower bound collapses onto the upper
        // one, pinning the camera on that axis.
        if (limitLBottom.x > limitRTop.x) limitLBottom.x = limitRTop.x;
        if (limitLBottom.y > limitRTop.y) limitLBottom.y = limitRTop.y;
        mCol.size = rt - lb;
    }
    /// <summary>
    /// Clamps each axis of a point independently into the camera bounds; z passes through
    /// unchanged.
    /// </summary>
    public Vector3 calcLimitPos(Vector3 p)
    {
        if (p.x <= limitLBottom.x) p.x = limitLBottom.x;
        else if (p.x >= limitRTop.x) p.x = limitRTop.x;
        if (p.y <= limitLBottom.y) p.y = limitLBottom.y;
        else if (p.y >= limitRTop.y) p.y = limitRTop.y;
        return p;
    }
    /// <summary>
    /// A camera already outside a bound gets a delta that moves it exactly back to that bound.
    /// Otherwise any move that would reach or pass a bound is cancelled, not trimmed: with bounds
    /// 750..3250, pos.x 3200 and delta.x +100, the final 3300 is past 3250, so delta.x becomes 0.
    /// </summary>
    void calcLimitDelta(ref Vector2 delta)
    {
        var pos = targetCamera.transform.localPosition;
        var finalPos = new Vector2(pos.x + delta.x, pos.y + delta.y);

        if ((panStyle == PanStyle.PAN_NORMAL) || (panStyle == PanStyle.PAN_HORZ))
        {
            if (pos.x < limitLBottom.x) delta.x = limitLBottom.x - pos.x;
            else if (pos.x > limitRTop.x) delta.x = limitRTop.x - pos.x;
            else if ((delta.x < 0) && (finalPos.x <= limitLBottom.x)) delta.x = 0;
            else if ((delta.x > 0) && (finalPos.x >= limitRTop.x)) delta.x = 0;
        }
        else
            delta.x = 0;

        if ((panStyle == PanStyle.PAN_NORMAL) || (panStyle == PanStyle.PAN_VERT))
        {
            if (pos.y < limitLBottom.y) delta.y = limitLBottom.y - pos.y;
            else if (pos.y > limitRTop.y) delta.y = limitRTop.y - pos.y;
            else if ((delta.y < 0) && (finalPos.y <= limitLBottom.y)) delta.y = 0;
            else if ((delta.y > 0) && (finalPos.y >= limitRTop.y)) delta.y = 0;
        }
        else
            delta.y = 0;
    }
    /// <summary>
    /// Drag is negated, so the camera moves against the finger. A zero delta is still useful,
    /// because `calcLimitDelta` corrects an out-of-bounds camera regardless of delta.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (!enableDrag || targetCamera == null || !targetCamera.gameObject.activeSelf) return;


        // Scaling by orthographic size keeps the drag feel the same across zoom levels.
        delta = -delta * (speed * Time.deltaTime) * targetCamera.orthographicSize;
        if (isLimit) calcLimitDelta(ref delta);
        targetCamera.transform.localPosition += new Vector3(delta.x, delta.y, 0);
    }

    void Update()
    {
        float deltaMagnitudeDiff = 0;

        // A positive difference means the fingers moved closer, which grows the orthographic size
        // (zoom out). A positive scroll gives a negative difference (zoom in), scaled by 50.
        if (Input.touchCount == 2)
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
        }
        else if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            //WIN PC Control For MOUSE ZOOM
            deltaMagnitudeDiff = -Input.GetAxis("Mouse ScrollWheel") * 50;
        }

        if (deltaMagnitudeDiff != 0)
        {
            // If the camera is orthographic...
            if (targetCamera.isOrthoGraphic)
            {
                // ... change the orthographic size based on the change in distance between the touches.

                targetCamera.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
                // Zoom bounds are applied after the step, so one large pinch still stops exactly
                // at the bound.
                if (targetCamera.orthographicSize < MinOrthoSize) targetCamera.orthographicSize = MinOrthoSize;
                else if (targetCamera.orthographicSize > MaxOrthoSize) targetCamera.orthographicSize = MaxOrthoSize;


                // The callback runs before the limit is recomputed, so a listener that moves the
                // camera is then corrected by the zero drag that follows.
                if (onZoom != null) onZoom(targetCamera, targetCamera.orthographicSize);
                // Camera bounds depend on orthographic size, so they must be rebuilt after every
                // zoom change.
                calcLimitRect(mLeftBottom, mRightTop);
                OnDrag(Vector2.zero);
            }
            else
            {
                // Otherwise change the field of view based on the change in distance between the touches.
                targetCamera.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;

                // Clamp the field of view to make sure it's between 0 and 180.
                targetCamera.fieldOfView = Mathf.Clamp(targetCamera.fieldOfView, 0.1f, 179.9f);
            }
        }
    }


}
