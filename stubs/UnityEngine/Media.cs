// Stand-in for UnityEngine (the Unity engine): plain components that keep their values and draw or play nothing —
// Renderer, Camera (orthographic screen/world mapping), AudioSource, AudioListener, legacy Animation, Animator,
// ParticleSystem — and immediate-mode GUI that draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 1f;
        public bool isOrthoGraphic = true;
        public float fieldOfView = 60f;

        // orthographic mapping: the screen centre is the camera position, the screen height spans 2*orthographicSize
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float k = 2 * orthographicSize / Screen.height;
            // Always uses the orthographic mapping, ignoring isOrthoGraphic and fieldOfView. For a
            // perspective camera, Unity projects through the view frustum instead.
            return transform.position + transform.rotation * new Vector3((p.x - Screen.width / 2f) * k, (p.y - Screen.height / 2f) * k, p.z);
        }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool playOnAwake = true;
        float mPlayEnd = -1, mShotEnd = -1;
        bool mPlaying;

        // playing from Play() until the clip's length has passed (forever when looping), or a one-shot still sounding
        public bool isPlaying {
            get {
                float now = Time.realtimeSinceStartup;
                return mPlaying && clip != null && (loop || now < mPlayEnd) || now < mShotEnd;
            }
        }
        public void Play()
        {
            mPlaying = true;
            mPlayEnd = Time.realtimeSinceStartup + (clip != null ? clip.length : 0);
        }
        public void Stop() { mPlaying = false; mShotEnd = -1; }
        public void PlayOneShot(AudioClip shot) { PlayOneShot(shot, 1f); }
        /// <summary>
        /// Nothing is played and volumeScale is ignored. The call only extends how long isPlaying
        /// reports true.
        /// </summary>
        public void PlayOneShot(AudioClip shot, float volumeScale)
        {
            if (shot != null) mShotEnd = Math.Max(mShotEnd, Time.realtimeSinceStartup + shot.length);
        }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float speed = 1f;
    }

    // legacy animation: the default clip plus a list of clips (prefab: clip=name:length clips=a:1;b:0.5)
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public AnimationClip[] clips = new AnimationClip[0];
        readonly Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();

        List<AnimationState> States()
        {
            foreach (var c in new[] { clip }.Concat(clips)) {
                if (c != null && !mStates.ContainsKey(c.name)) mStates[c.name] = new AnimationState { clip = c, name = c.name };
            }
            return mStates.Values.ToList();
        }
        public AnimationState this[string name] {
            get { States(); AnimationState s; return mStates.TryGetValue(name, out s) ? s : null; }
        }
        public int GetClipCount() { return States().Count; }
        public IEnumerator GetEnumerator() { return States().GetEnumerator(); }
        /// <summary>
        /// Plays nothing here and only reports whether a clip of that name exists. Unity starts
        /// that animation.
        /// </summary>
        public bool Play(string animation) { return this[animation] != null; }
    }

    public struct AnimatorStateInfo
    {
        public int nameHash;
    }

    public struct AnimationInfo
    {
        public AnimationClip clip;
    }

    // records the state played; its clips (name and length) are a plain list (prefab: clips=wait:1;run:0.5)
    public class Animator : Behaviour
    {
        public AnimationClip[] clips = new AnimationClip[0];
        string mState;

        public void Play(string stateName) { mState = stateName; }
        AnimationClip Current { get { return mState == null ? null : clips.FirstOrDefault(c => c != null && c.name == mState); } }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored in this stub, and only nameHash is filled in.
            return new AnimatorStateInfo { nameHash = mState == null ? 0 : StringToHash("Base Layer." + mState) };
        }
        public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
        {
            var c = Current;
            return c == null ? new AnimationInfo[0] : new[] { new AnimationInfo { clip = c } };
        }
        // FNV-1a: deterministic
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            return (int)h;
        }
    }

    [RequireComponent(typeof(Renderer))]
    public class ParticleSystem : Component
    {
        bool mPlaying;
        public bool isPlaying { get { return mPlaying; } }
        public void Play() { mPlaying = true; }
    }

    public class GUIContent
    {
        public string text, tooltip;
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }
    public class GUIStyle { }
    public sealed class GUILayoutOption { }

    // immediate-mode GUI: nothing is drawn; a button is clicked by a mouse-0 release inside it (GUI y runs down)
    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color contentColor { get; set; } = Color.white;
        public static bool Button(Rect position, string text)
        {
            Vector3 m = Input.mousePosition;
            float y = Screen.height - m.y;
            return Input.GetMouseButtonUp(0) && m.x >= position.x && m.x < position.x + position.width
                && y >= position.y && y < position.y + position.height;
        }
        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            func(id);
            return screenRect;
        }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Always false in this stub, and both Toggle overloads return their value unchanged. In
        /// Unity a click on the control returns true or flips the toggle.
        /// </summary>
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return value; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
    }
}
