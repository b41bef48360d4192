// Stand-in for NGUI (a Unity UI toolkit): the controls UISlider, UIScrollBar, UIButton, UIToggle,
// UIInput, UIPopupList and UIPlaySound. Values are kept, onChange lists fire when a value changes,
// and the OnClick/OnPress/OnDrag/OnSubmit messages drive them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour {
    public delegate void OnDragFinished();

    public UIWidget backgroundWidget;
    [NonSerialized] public List<EventDelegate> onChange = new List<EventDelegate>();
    [NonSerialized] public OnDragFinished onDragFinished;
    [SerializeField] float mValue;

    // Clamped to 0..1; onChange fires when it changes.
    public float value {
        get { return mValue; }
        set {
            float v = Mathf.Clamp01(value);
            if (v == mValue) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }

    public float alpha {
        get { return backgroundWidget != null ? backgroundWidget.alpha : 1f; }
        set { if (backgroundWidget != null) backgroundWidget.alpha = value; }
    }

    // Dragging across the background moves the value by the dragged share of its width.
    void OnDrag(Vector2 delta) {
        if (enabled && backgroundWidget != null && backgroundWidget.width > 0) value += delta.x / backgroundWidget.width;
    }

    void OnPress(bool pressed) {
        if (!pressed && onDragFinished != null) onDragFinished();
    }
}

public class UIScrollBar : UISlider {
}

public class UIButton : MonoBehaviour {
    [SerializeField] string mNormalSprite;

    // Enabled when the component and its collider (if any) are; setting it switches the collider,
    // or the component when there is none.
    public bool isEnabled {
        get {
            BoxCollider col = GetComponent<BoxCollider>();
            return enabled && (col == null || col.enabled);
        }
        set {
            BoxCollider col = GetComponent<BoxCollider>();
            if (col != null) col.enabled = value;
            else enabled = value;
        }
    }

    // The sprite shown in the normal state; setting it shows it on this object's UISprite.
    public string normalSprite {
        get {
            UISprite sp = GetComponent<UISprite>();
            return mNormalSprite != null || sp == null ? mNormalSprite : sp.spriteName;
        }
        set {
            mNormalSprite = value;
            UISprite sp = GetComponent<UISprite>();
            if (sp != null) sp.spriteName = value;
        }
    }
}

public class UIToggle : MonoBehaviour {
    static List<UIToggle> sList = new List<UIToggle>();

    // Toggles sharing a non-zero group are exclusive: switching one on switches the others off.
    public int group;
    [NonSerialized] public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mIsActive;

    public bool value {
        get { return mIsActive; }
        set {
            if (value == mIsActive) return;
            mIsActive = value;
            if (value && group != 0) {
                foreach (UIToggle t in sList.ToArray()) {
                    if (t != this && t != null && t.group == group) t.value = false;
                }
            }
            EventDelegate.Execute(onChange);
        }
    }

    void OnEnable() { sList.Add(this); }
    void OnDisable() { sList.Remove(this); }

    // A click switches the toggle; in a group it only switches it on.
    void OnClick() {
        if (enabled) value = group != 0 || !value;
    }
}

public class UIInput : MonoBehaviour {
    public enum KeyboardType { Default, NumberPad = 4 }

    public KeyboardType keyboardType = KeyboardType.Default;
    [NonSerialized] public List<EventDelegate> onChange = new List<EventDelegate>();
    [NonSerialized] public List<EventDelegate> onSubmit = new List<EventDelegate>();
    [SerializeField] string mValue = "";

    public string value {
        get { return mValue; }
        set {
            if (value == mValue) return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    void OnSubmit() {
        if (enabled) EventDelegate.Execute(onSubmit);
    }
}

public class UIPopupList : MonoBehaviour {
    [SerializeField] List<string> items = new List<string>();
    List<object> itemData = new List<object>();
    [NonSerialized] public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;
    bool mOpen;

    public bool isOpen { get { return mOpen; } }

    // Choosing a value closes the list; onChange fires when it changes.
    public string value {
        get { return mSelectedItem; }
        set {
            mOpen = false;
            if (value == mSelectedItem) return;
            mSelectedItem = value;
            EventDelegate.Execute(onChange);
        }
    }

    // The data added with the selected item.
    public object data {
        get {
            int i = items.IndexOf(mSelectedItem);
            return i >= 0 && i < itemData.Count ? itemData[i] : null;
        }
    }

    public void AddItem(string text, object data) {
        while (itemData.Count < items.Count) itemData.Add(null);
        items.Add(text);
        itemData.Add(data);
    }

    // A click opens the list (or closes it again).
    void OnClick() {
        if (enabled) mOpen = !mOpen;
    }
}

public class UIPlaySound : MonoBehaviour {
    public AudioClip audioClip;

    void OnClick() {
        if (enabled) NGUITools.PlaySound(audioClip, 1f);
    }
}
