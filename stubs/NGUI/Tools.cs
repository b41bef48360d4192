// Stand-in for NGUI (a Unity UI toolkit): NGUITools (adding children, finding components in
// parents, the UI sound volume and playing UI sounds) and BetterList, NGUI's growable list.
using UnityEngine;

public static class NGUITools {
    static AudioSource mSource;

    // Volume of UI sounds, 0..1.
    public static float soundVolume = 1f;

    // A new empty object under parent, on the parent's layer.
    public static GameObject AddChild(GameObject parent) {
        GameObject go = new GameObject();
        if (parent != null) Attach(go, parent);
        return go;
    }

    // An instance of prefab under parent, on the parent's layer, at the parent's origin.
    public static GameObject AddChild(GameObject parent, GameObject prefab) {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null) Attach(go, parent);
        return go;
    }

    static void Attach(GameObject go, GameObject parent) {
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    // The first T on go or on one of its parents.
    public static T FindInParents<T>(GameObject go) where T : Component {
        return go != null ? FindInParents<T>(go.transform) : null;
    }

    public static T FindInParents<T>(Transform t) where T : Component {
        for (; t != null; t = t.parent) {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // Plays clip once at volume * soundVolume on a sound object of NGUI's own.
    public static AudioSource PlaySound(AudioClip clip, float volume) {
        volume *= soundVolume;
        if (clip == null || volume <= 0.01f) return null;
        if (mSource == null) mSource = new GameObject("NGUI Sound").AddComponent<AudioSource>();
        mSource.volume = volume;
        mSource.PlayOneShot(clip);
        return mSource;
    }
}

public class BetterList<T> {
    T[] buffer = new T[8];
    public int size;

    public T this[int i] {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item) {
        if (size == buffer.Length) System.Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }

    public void Clear() {
        size = 0;
    }
}
