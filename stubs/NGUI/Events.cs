// Stand-in for NGUI (a Unity UI toolkit): UIEventListener (turns the OnClick, OnPress, OnSubmit,
// OnDrop and OnDrag messages that GameObject.SendMessage delivers into delegates) and
// EventDelegate (a callback kept in the controls' onChange/onClick/onSubmit lists).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour {
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);

    // Handlers added at run time are not copied to clones (as in Unity).
    [NonSerialized] public VoidDelegate onClick;
    [NonSerialized] public VoidDelegate onSubmit;
    [NonSerialized] public BoolDelegate onPress;
    [NonSerialized] public VectorDelegate onDrag;
    [NonSerialized] public ObjectDelegate onDrop;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    void OnDrop(GameObject dropped) { if (onDrop != null) onDrop(gameObject, dropped); }

    public static UIEventListener Get(GameObject go) {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

public class EventDelegate {
    public delegate void Callback();

    Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    // Calls every callback in the list, in the order they were added.
    public static void Execute(List<EventDelegate> list) {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++) {
            if (list[i] != null && list[i].mCallback != null) list[i].mCallback();
        }
    }
}
