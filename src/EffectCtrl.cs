/*
 * Runs one spawned effect from start to end. Awake caches the Animation and Animator and, when
 * isLock is set, finds a child named "lock" with a BoxCollider. Start enables that collider,
 * schedules unLock and destroySelf, and then calls applyValues. applyValues plays the sound
 * through the shared sPlaySoundFunc, starts every particle system at the plane sorting order, and
 * places the effect on a parent gcChar. The other members pick legacy clips by index, play
 * Animator states and toggle visibility.
 */
using UnityEngine;

public class EffectCtrl : MonoBehaviour
{
    public enum PosOnChar
    {
        None,
        Center,
        Top,
    }

    [Tooltip("音效 soundFlag\nLOOP:循環, ONCE_FRAME:每次frame只播放相同音效一次")]
    public int soundID;
    [mitevex.EnumMask]
    public mitevex.AudioManager.FLAG soundFlag;

    public delegate AudioSource playSoundDelegate(int soundID, Vector3 pos, GameObject parent = null, mitevex.AudioManager.FLAG flag = 0, string ext = ".ogg");
    /// <summary>
    /// This static hook is shared by every EffectCtrl. It must be assigned before any effect with
    /// soundID above zero runs applyValues, or that call only logs an error.
    /// </summary>
    public static playSoundDelegate sPlaySoundFunc = null;

    public bool isLock = false;
    public bool isDestroy = false;
    [Tooltip("播放完畢後的停留時間")]
    public float stayTime = 0.1f;
    [HideInInspector]
    public Animation anm;
    [HideInInspector]
    public Animator anmtor;
	[HideInInspector]
	public BoxCollider mBoxCollider;
	[Tooltip("當parent是角色時,此特效在角色上的位置")]
    public PosOnChar positionOnChar;

    /// <summary>
    /// This sorting order goes to all sprite renderers and particle renderers under this object in
    /// applyValues.
    /// </summary>
    public int plane = GameMain.PLANE_EFFECT;

    void Awake()
    {
        anm = GetComponent<Animation>();
        anmtor = GetComponent<Animator>();

        if (isLock == true)
        {
            var colliderObj = transform.Find("lock");
            if (colliderObj != null)
            {
                mBoxCollider = colliderObj.GetComponent<BoxCollider>();
				// The collider is switched off here and turned on only in Start, so it stays
				// inactive until the effect begins.
				if (mBoxCollider != null) mBoxCollider.enabled = false;
            }
			if(mBoxCollider == null)
			{
				Debug.LogError("Not find mBoxCollider, EffectPlaying Lock is fail");
			}
        }

        if (stayTime > 0.0f && isDestroy == true)
        {
            Debug.LogWarning("Not set the stayTime > 0 and isDestroy == true, gameObecjt: " + gameObject.name);
        }
    }

    void Start()
    {
        if (isLock && mBoxCollider != null)
        {
            mBoxCollider.enabled = true;
			if(stayTime > 0.0f)
			{
				if(anm != null)
				{
					mitevex.utils.assert(anm.animation != null, "Animation is null!");
					mitevex.utils.assert(anm.animation.clip != null, "Animation.Clip is null");
                	// Invoke finds the method by its name, so renaming unLock or destroySelf
                	// quietly stops the call. For example, a stayTime of 0.1 with a 0.5 s clip
                	// unlocks after 0.6 s.
                	Invoke("unLock", stayTime + anm.animation.clip.length);
				}
				else
				{
                	Invoke("unLock", stayTime);
				}
			}
        }

        // When stayTime is above zero, the effect is removed after the clip length plus stayTime.
        // When stayTime is zero or less, it is removed after the clip length only if isDestroy is
        // set, and otherwise it stays.
        if (stayTime > 0.0f)
        {
            if (anm != null)
            {
				mitevex.utils.assert(anm.animation != null, "Animation is null!");
				mitevex.utils.assert(anm.animation.clip != null, "Animation.Clip is null");
                Invoke("destroySelf", stayTime + anm.animation.clip.length);
            }
            else
            {
                Invoke("destroySelf", stayTime);
            }
        }
        else
        {
            if (isDestroy)
            {
                if (anm != null)
                {
					mitevex.utils.assert(anm.animation != null, "Animation is null!");
					mitevex.utils.assert(anm.animation.clip != null, "Animation.Clip is null");
                    Invoke("destroySelf", anm.animation.clip.length);
                }
                else
                {
                    Debug.LogWarning("Set isDestroy is true.  anm != null");
                }
            }
        }

        applyValues();
    }

    /// <summary>
    /// The context menu entry can also run this method in the editor, which replays the sound and
    /// particles.
    /// </summary>
    [ContextMenu("Apply Values")]
    void applyValues()
    {
        if (soundID > 0)
        {
            if (sPlaySoundFunc == null)
            {
                Debug.LogError("EffectCtrl playSound func not defined!", gameObject);
            }
            else
            {
                sPlaySoundFunc(soundID, Vector3.zero, gameObject, soundFlag);
            }
        }

        mitevex.utils.iterateComponents<ParticleSystem>(transform, true, triggerPtcl);
        mitevex.utils.setSpriteRenderOrderAll(transform, plane);

        // The effect moves only when its direct parent has a gcChar and positionOnChar is not
        // None.
        if (transform.parent != null)
        {
            gcChar c = transform.parent.GetComponent<gcChar>();
            if (positionOnChar != PosOnChar.None && c != null)
            {
                setPositionByChar(c, positionOnChar);
            }
        }
    }

    void setPositionByChar(gcChar c, PosOnChar poc)
    {
        switch (poc)
        {
            case PosOnChar.Center:
                // With size.y of 100, Center gives a local y of 50 and Top gives 120.
                transform.localPosition = new Vector3(0.0f, c.size.y / 2f, 0.0f);
                break;
            case PosOnChar.Top:
                transform.localPosition = new Vector3(0.0f, c.size.y + 20f, 0.0f);
                break;

        }
    }

    public void destroySelf()
    {
        GameObject.Destroy(gameObject);
    }

    public bool triggerPtcl(ParticleSystem ptcl, object arg)
    {
        ptcl.renderer.sortingOrder = plane;
        ptcl.Play();
        return true;
    }

    [ContextMenu("TotalTime")]
    void animationTotalTime()
    {
        if (anm != null)
        {
            AnimationClip clip = anm.animation.clip;
            Debug.LogWarning(string.Format("Anim: {0}, Length: {1}, TotalTime: {2}, speed: {3}", clip.name, clip.length, clip.length + stayTime, anm.animation[clip.name].speed));
        }
    }

    public AnimationClip getClip(int index)
    {
        // The counter runs down from the clip count as the states are listed. Index N returns the
        // first state listed and index 1 the last, while 0 or any index out of range returns null.
        int i = anm.GetClipCount();
        foreach (AnimationState state in anm)
        {
            if (index == i)
            {
                return state.clip;
            }
            --i;
        }
        return null;
    }

    /// <summary>
    /// This returns whether any state in anm has the same name as the given clip.
    /// </summary>
    public bool getClipIndex(AnimationClip AnmClip)
    {
        foreach (AnimationState state in anm)
        {
            if (state.name == AnmClip.name)
            {
                return true;
            }
        }
        return false;
    }

    //播放indetity的動畫
    public void anmPlay(string anmName)
    {
        if (anmtor != null)
        {
            anmtor.Play(anmName);
        }
    }

    public bool anmEnabled
    {
        get
        {
            if (anmtor != null)
            {
                return anmtor.enabled;
            }
            return false;
        }
        set
        {
            if (anmtor != null)
            {
                anmtor.enabled = value;
            }
        }

    }

    public void play(int index)
    {
        // getClip gives null for an unmatched index, so the index must be between 1 and the clip
        // count.
        AnimationClip clip = getClip(index);
        anm.Play(clip.name);
    }

    public float ClipTime(int index)
    {
        AnimationClip clip = getClip(index);
        // This is the same total as the destroy delay Start uses when stayTime is above zero.
        return clip.length + stayTime;
    }

    public bool visible
    {
        get
        {
            return gameObject.activeSelf;
        }
        set
        {
            if (gameObject.activeSelf != value)
            {
                gameObject.SetActive(value);
            }
        }
    }

    void unLock()
    {
        // Only the collider is turned off here; the GameObject remains until destroySelf runs.
        if (mBoxCollider != null)
        {
            mBoxCollider.enabled = false;
        }
    }
}
