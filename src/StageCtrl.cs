/*
 * Prepares the battle stage. It binds the stage camera to a `PanCamera` on the background object,
 * restricted to horizontal panning between just behind the two castles. It raises the camera as
 * zoom grows. It installs a static callback that stops characters from moving past either castle.
 * `setup` must run with both castles before the callback or the ratio helpers are used, and
 * `OnDestroy` removes the static callback.
 */
using UnityEngine;

public class StageCtrl : gcObject
{
    /// <summary>
    /// Zero means characters are clamped exactly at a castle's x.
    /// </summary>
    public const int CASTLE_OVER_DISTANCE = 0;

    [Tooltip("我方基地")]
    public gcChar homeCastle;

    [Tooltip("敵人基地")]
    public gcChar foeCastle;

    [Tooltip("可表示場景大小的UISprite物件")]
    public GameObject stageBgObj;

    public GameObject stageRoadObj;

    public Transform zero;

    public Vector3 zeroPos
    {
        get
        {
            // The child is obtained once through `initChild` and cached in `zero`.
            if (zero == null)
                zero = mitevex.utils.initChild(transform, "ZERO", false);
            return zero.localPosition;
        }
    }

    public UICamera stageCamera;

    public GameObject spawn;

    public GameObject spawnUI;

    public PanCamera panCamera;

    public float cameraGroundOffset = -100;

    public void setup(UICamera stageCamera, gcChar homeCastle, gcChar foeCastle)
    {
        this.stageCamera = stageCamera;

        // The camera is reset before limits are computed, so the first clamp starts from the
        // origin.
        stageCamera.transform.localPosition = Vector3.zero;

        if (stageBgObj == null)
            stageBgObj = mitevex.utils.initChild(transform, "bg", true).gameObject;
        if (stageRoadObj == null)
            stageRoadObj = mitevex.utils.initChild(transform, "road", true).gameObject;

        this.homeCastle = homeCastle;
        this.foeCastle = foeCastle;

        var cam = stageCamera.GetComponent<Camera>();
        mitevex.utils.assert(cam != null, "stage camera has on camera scrpit!");


        panCamera = mitevex.utils.tryComponent<PanCamera>(stageBgObj);
        // Horizontal-only panning with zoom bounds 1..10; `init` also resets the orthographic size
        // to 1 before the widget limit is set.
        panCamera.init(cam, 1.0f, 10, PanCamera.PanStyle.PAN_HORZ);

        panCamera.setupLimitByWidget(stageBgObj.GetComponent<UIWidget>());

        panCamera.onZoom = onZoom;
        panCamera.enableDrag = true;
        // Applies the height rule once for the starting zoom, since `onZoom` otherwise runs only
        // on later zoom changes.
        onZoom(cam, cam.orthographicSize);

        var bg = stageBgObj.GetComponent<UIWidget>();
        var road = stageRoadObj.GetComponent<UIWidget>();

        if (bg != null && road != null)
        {
            var barSides = bg.GetSides(transform.parent);
            // Vertical extent is padded by 5000 on each side; with horizontal-only panning, y is
            // never clamped by drag anyway.
            var lb = new Vector3(barSides[0].x, barSides[3].y - 5000, 0);
            var rt = new Vector3(barSides[2].x, barSides[1].y + 5000, 0);

            // limit distance between castle and limit edge
            lb.x = homeCastle.pos.x - homeCastle.flipSigned * (homeCastle.size.x / 2 + 50);
            rt.x = foeCastle.pos.x - foeCastle.flipSigned * (foeCastle.size.x / 2 + 50);

            // Replaces the widget-based limit, so the maximum zoom now follows the
            // castle-to-castle span.
            panCamera.setupLimit(lb, rt);
        }

        // Static, so it applies to every `gcObject`, not just those on this stage.
        gcObject.sMoveLimitFunc = new moveLimitDelegate(charMoveLimit);
    }

    /// <summary>
    /// Raises the camera linearly with zoom above 1 and leaves x unchanged. At orthographic size 2,
    /// y becomes 230 when the screen ratio is at most 1.65, otherwise 170.
    /// </summary>
    public void onZoom(UnityEngine.Camera cam, float zoom)
    {
        var pos = cam.transform.localPosition;
        float h = cam.orthographicSize - 1.0f;

        if (mitevex.LuaWin.ScrRatio <= 1.65f)
            pos.y = 30 + 200 * h;
        else
            pos.y = 170 * h;

        cam.transform.localPosition = pos;
    }

    public bool enableCamera
    {
        set
        {
            panCamera.enableDrag = value;
        }
        get
        {
            return panCamera.enableDrag;
        }
    }

    public void OnDestroy()
    {
        gcObject.sMoveLimitFunc = null;
    }

    void charMoveLimit(gcObject owner, ref Vector3 targetPos)
    {
        calcBackendLimit(homeCastle, CASTLE_OVER_DISTANCE, ref targetPos);
        calcBackendLimit(foeCastle, CASTLE_OVER_DISTANCE, ref targetPos);
    }

    /// <summary>
    /// For a castle with positive `flipSigned`, target x is raised to at least its limit line;
    /// otherwise it is lowered to at most it. For example, home x -1000 facing +1 turns a target of
    /// -1200 into -1000.
    /// </summary>
    void calcBackendLimit(gcObject gc, int distance, ref Vector3 targetPos)
    {
        var lx = gc.pos.x - gc.flipSigned * distance;

        if (gc.flipSigned > 0)
        {
            // if target pos.x less than home castle, correct it back to home castle pos.x
            if (targetPos.x < lx) targetPos.x = lx;
        }
        else
        {
            if (targetPos.x > lx) targetPos.x = lx;
        }
    }

    public Vector3 calcCameraLimit(Vector3 p)
    {
        return panCamera.calcLimitPos(p);
    }

    /// <summary>
    /// Ratio 0 is the home castle and 1 the foe castle; `Vector3.Lerp` clamps the ratio to 0..1.
    /// </summary>
    public Vector3 getPosByRatioX(float rx)
    {
        return Vector3.Lerp(homeCastle.pos, foeCastle.pos, rx);
    }

    public float getRatioXByPos(float px)
    {
        var hx = homeCastle.pos.x;
        // Inverse of `getPosByRatioX` on x only, unclamped. For example, home x 0 and foe x 2000
        // map px 500 to 0.25.
        return (px - hx) / (foeCastle.pos.x - hx);
    }
}
