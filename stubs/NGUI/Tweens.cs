// Stand-in for NGUI (a Unity UI toolkit): UITweener and TweenPosition, TweenScale, TweenRotation,
// TweenColor, TweenAlpha (moving a value linearly from `from` to `to` over `duration` on scaled
// time), and TypewriterEffect (revealing a label's text over time).
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public float duration = 1f;
    float mFactor;
    float mDir = 1f;

    // Advances while enabled; a Once tween stops at its end and disables itself.
    protected void Update() {
        mFactor += (duration > 0f ? Time.deltaTime / duration : 1f) * mDir;
        if (style == Style.Loop) {
            if (mFactor > 1f || mFactor < 0f) mFactor -= (float)Math.Floor(mFactor);
        } else if (style == Style.PingPong) {
            if (mFactor > 1f) { mFactor = 2f - mFactor; mDir = -mDir; }
            else if (mFactor < 0f) { mFactor = -mFactor; mDir = -mDir; }
        } else if (mDir > 0f ? mFactor >= 1f : mFactor <= 0f) {
            mFactor = Mathf.Clamp01(mFactor);
            OnUpdate(mFactor);
            enabled = false;
            return;
        }
        OnUpdate(mFactor);
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    // Steps once at once, as NGUI does: a Once tween already at that end stops there.
    void Play(bool forward) {
        mDir = forward ? 1f : -1f;
        enabled = true;
        Update();
    }

    // Back to the start of the current direction (the `to` end after PlayReverse).
    public void ResetToBeginning() {
        mFactor = mDir < 0f ? 1f : 0f;
        OnUpdate(mFactor);
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener {
    public Vector3 from;
    public Vector3 to;
    protected override void OnUpdate(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public class TweenScale : UITweener {
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    protected override void OnUpdate(float f) { transform.localScale = Vector3.Lerp(from, to, f); }
}

// from and to are Euler angles.
public class TweenRotation : UITweener {
    public Vector3 from;
    public Vector3 to;
    protected override void OnUpdate(float f) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, f)); }
}

// Colours the widget on this object.
public class TweenColor : UITweener {
    public Color from = Color.white;
    public Color to = Color.white;
    protected override void OnUpdate(float f) {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = Color.Lerp(from, to, f);
    }
}

// Fades the widget on this object, or else its panel.
public class TweenAlpha : UITweener {
    public float from = 1f;
    public float to = 1f;
    protected override void OnUpdate(float f) {
        float a = Mathf.Lerp(from, to, f);
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = a;
        else {
            UIPanel p = GetComponent<UIPanel>();
            if (p != null) p.alpha = a;
        }
    }
}

// Shows the label's text charsPerSecond characters at a time, from when it is enabled or reset.
public class TypewriterEffect : MonoBehaviour {
    public int charsPerSecond = 20;
    string mFullText;
    string mShown;
    float mTime;
    bool mActive;

    void OnEnable() { ResetToBeginning(); }

    // Starts again with the label's text (the whole text if it was being typed).
    public void ResetToBeginning() {
        Finish();
        mFullText = null;
        mActive = true;
    }

    // Shows the whole text at once.
    public void Finish() {
        UILabel label = GetComponent<UILabel>();
        if (mActive && mFullText != null && label != null && label.text == mShown) label.text = mFullText;
        mActive = false;
    }

    void Update() {
        UILabel label = GetComponent<UILabel>();
        if (!mActive || label == null) return;
        if (mFullText == null) {
            mFullText = label.text ?? "";
            mTime = 0f;
        } else {
            mTime += Time.deltaTime;
        }
        int n = Mathf.Min(mFullText.Length, Mathf.FloorToInt(mTime * charsPerSecond));
        label.text = mShown = mFullText.Substring(0, n);
        if (n == mFullText.Length) mActive = false;
    }
}
