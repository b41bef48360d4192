/*
 * Plays sound effects and one background music track, loading clips by path through LuaUnity and
 * caching them. create puts the manager, an AudioListener and the music AudioSource on one parent
 * object, which also holds the temporary objects made for effects. Effects go through playSound,
 * which checks the sound switch and the once-per-frame rule before loading. Music plays on the
 * manager's own AudioSource, whose volume and on/off switch the properties keep in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using mitevex;

namespace mitevex
{
    public class AudioManager : MonoBehaviour
    {
        public GameObject _audioParentObj;
        /// <summary>
        /// Clip cache keyed by path only; the extension passed to get is not part of the key.
        /// </summary>
        Hashtable sounds = new Hashtable();

        /// <summary>
        /// Bit flags that can be combined: LOOP is 1 and ONCE_FRAME is 2, so BG | ACTIONSOUND is 3,
        /// a looping sound also limited to once per frame.
        /// </summary>
        public enum FLAG
        {
            LOOP = 1 << 0,			//循环播放
            ONCE_FRAME = 1 << 1,	//每一帧只播放一次，用于防止同一音效的重复播放
            DEFAULT = 0,
            BG = LOOP,
            ACTIONSOUND = ONCE_FRAME,
        };

        /// <summary>
        /// Static, so it is shared by every AudioManager; paths played with ONCE_FRAME are added
        /// here, and Update clears the set.
        /// </summary>
        static HashSet<string> onceFrameSounds = new HashSet<string>();

        public static AudioManager create(GameObject parent = null)
        {
			if(parent == null)
			{
            	// Falls back to whichever GameObject FindObjectOfType returns, so the manager is
            	// placed on that object.
            	parent = (GameObject)GameObject.FindObjectOfType(typeof(GameObject));
			}
            AudioManager mgr = utils.tryComponent<AudioManager>(parent);
            utils.tryComponent<AudioListener>(parent);
            utils.tryComponent<AudioSource>(parent); // the music source

            mgr._audioParentObj = parent;
            return mgr;
        }

        void Update()
        {
            onceFrameSounds.Clear();
        }

        AudioClip get(string path, string ext = ".ogg")
        {
            // A failed load caches nothing, so the same path is loaded again on the next call, and
            // the result stays null.
            if (sounds[path] == null)
            {
                AudioClip ac = LuaUnity.loadAudioClip(path, ext);
                if (ac != null)
                {
                    sounds.Add(path, ac);
                    return ac;
                }
            }
            return sounds[path] as AudioClip;
        }

        /** 音效音量 */
        float mSoundVolume = 1.0f;
        public float soundVolume
        {
            get
            {
                return mSoundVolume;
            }
            set
            {
                if (mSoundVolume == value) return;
                // Only stored; sounds already playing keep their volume, and playSound reads this
                // value for the next sound.
                mSoundVolume = value;
            }
        }

        /** 背景音乐音量 */
        float mMusicVolume = 1.0f;
        public float musicVolume
        {
            get
            {
                return mMusicVolume;
            }
            set
            {
                if (mMusicVolume == value) return;

                mMusicVolume = value;
                audio.volume = value;
            }
        }
        /** 音效开关 */
        public bool enableSound = true;

        bool mEnableMusic = true;
        //音乐开关（关闭时，将停止播放音乐并卸载音乐）
        public bool enableMusic
        {
            get
            {
                return mEnableMusic;
            }
            set
            {
                mEnableMusic = value;
                if (!mEnableMusic)
                {
                    audio.Stop();
                    audio.clip = null;
                    LuaUnity.unload();
                }
            }
        }

        //播放静态的音效
        public AudioSource playSoundByPos(string path, Vector3 pos, FLAG flag = 0, string ext = ".ogg")
        {
            return playSound(path, pos, null, flag, ext);
        }

        //播放跟随动态模型的声音
        public AudioSource playSoundByObj(string path, GameObject parent = null, FLAG flag = 0, string ext = ".ogg")
        {
            return playSound(path, Vector3.zero, parent, flag, ext);
        }

        public AudioSource playSound(string path, Vector3 pos, GameObject parent = null, FLAG flag = 0, string ext = ".ogg")
        {
            if (!enableSound) return null;
            // The path is marked before the clip is loaded, so a path that fails to load is still
            // blocked until the set is next cleared.
            if ((flag & FLAG.ONCE_FRAME) != 0)
            {
                if (onceFrameSounds.Contains(path)) return null;
                onceFrameSounds.Add(path);
            }

            AudioClip ac = get(path, ext);
            if (ac == null)
            {
                Debug.LogWarning("playSound failed: " + path + ext);
                return null;
            }
            if (ac != null)
            {
                if (parent == null)
                {
                    // With no parent, the sound gets a new object under _audioParentObj, placed at
                    // pos in that object's local space, so playSoundByObj with a null parent plays
                    // at that local origin.
                    parent = new GameObject("tmp sound");
                    parent.transform.parent = _audioParentObj.transform;
                    parent.transform.localPosition = pos;
                    if ((flag & FLAG.LOOP) == 0)//循环声音不会被自动清理
                        GameObject.Destroy(parent, ac.length);
                }

                //如果已经开始播放，不会重头播放，而是继续播放
                AudioSource audio = utils.tryComponent<AudioSource>(parent);
                audio.clip = ac;
                audio.volume = soundVolume;
                audio.loop = (flag & FLAG.LOOP) != 0;
                audio.playOnAwake = false;

                audio.Play();
                return audio;
            }
            return null;
        }

        /// <summary>
        /// Unlike the string overload, this does not check enableMusic.
        /// </summary>
        public void playMusic(AudioClip ac)
        {
            if (ac == null)
            {
                Debug.LogWarning("playMusic failed: clip is null");
                return;
            }
            //专用于AudioClip音效的播放！
            audio.loop = true;
            audio.clip = ac;
            audio.volume = musicVolume;
            audio.Play();
        }

        public void playMusic(string path, string ext = ".ogg")
        {
            if (!enableMusic) return;
            AudioClip ac = get(path, ext);
            if (ac == null)
            {
                Debug.LogWarning("playMusic failed: " + path + ext);
                return;
            }
            //专用于AudioClip音效的播放！
            audio.loop = true;
            audio.clip = ac;
            audio.volume = musicVolume;
            audio.Play();
        }
    };
};
