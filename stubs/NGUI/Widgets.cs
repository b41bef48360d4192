// Stand-in for NGUI (a Unity UI toolkit): the widgets UIWidget, UILabel, UISprite, UITexture and
// the sprite atlas UIAtlas. Sizes, pivots, colours and sprite names are kept; nothing is drawn.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour {
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    // An anchor is kept as set; widgets are not moved by it.
    [Serializable]
    public class AnchorPoint {
        public Transform target;
        public float relative;
        public int absolute;
        public void Set(Transform t, float relative, float absolute) {
            target = t; this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
    }

    public int width = 100;
    public int height = 100;
    public int depth;
    public Pivot pivot = Pivot.Center;
    public Color color = Color.white;
    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public float alpha {
        get { return color.a; }
        set { Color c = color; c.a = value; color = c; }
    }

    // Bottom-left, top-left, top-right, bottom-right in the widget's own space.
    public Vector3[] localCorners {
        get {
            int p = (int)pivot;
            float x0 = -(p % 3) * 0.5f * width, y0 = -(2 - p / 3) * 0.5f * height;
            float x1 = x0 + width, y1 = y0 + height;
            return new Vector3[] { new Vector3(x0, y0, 0), new Vector3(x0, y1, 0), new Vector3(x1, y1, 0), new Vector3(x1, y0, 0) };
        }
    }

    public Vector3 localCenter {
        get { Vector3[] c = localCorners; return Vector3.Lerp(c[0], c[2], 0.5f); }
    }

    // Midpoints of the left, top, right and bottom edges, in relativeTo's space (world when null).
    public Vector3[] GetSides(Transform relativeTo) {
        Vector3[] c = localCorners;
        Vector3[] s = new Vector3[4];
        for (int i = 0; i < 4; i++) {
            s[i] = transform.TransformPoint(Vector3.Lerp(c[i], c[(i + 1) % 4], 0.5f));
            if (relativeTo != null) s[i] = relativeTo.InverseTransformPoint(s[i]);
        }
        return s;
    }
}

public class UILabel : UIWidget {
    public string text = "";
}

public class UISprite : UIWidget {
    public UIAtlas atlas;
    public string spriteName;

    public bool isValid {
        get { return atlas != null && atlas.GetSprite(spriteName) != null; }
    }

    // Sets the size to the sprite's size in its atlas.
    public void MakePixelPerfect() {
        UISpriteData sp = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (sp != null) {
            width = sp.width;
            height = sp.height;
        }
    }
}

public class UITexture : UIWidget {
    public Texture mainTexture;
}

public class UISpriteData {
    public string name;
    public int width;
    public int height;
}

// The atlas's sprites are a plain list "name:WxH,name:WxH" (a prefab line sets it as sprites=a:32x32,b:64x16).
public class UIAtlas : MonoBehaviour {
    public string sprites = "";

    public UISpriteData GetSprite(string name) {
        if (string.IsNullOrEmpty(name) || sprites == null) return null;
        foreach (string item in sprites.Split(',')) {
            int colon = item.LastIndexOf(':');
            if (colon < 0 || item.Substring(0, colon).Trim() != name) continue;
            string[] size = item.Substring(colon + 1).Split('x');
            UISpriteData sp = new UISpriteData();
            sp.name = name;
            if (size.Length == 2) {
                int.TryParse(size[0], out sp.width);
                int.TryParse(size[1], out sp.height);
            }
            return sp;
        }
        return null;
    }
}
