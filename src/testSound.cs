/*
 * Sound playback test. Awake sets up Lua resources, routes effect sounds to playSound, creates an
 * AudioManager on this object and starts a coroutine that plays one sound twenty times at a fixed
 * position with background and action flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using mitevex;

public class testSound : MonoBehaviour
{
    static AudioManager audioMag;

    //---------------------------------------------------------
    void Awake()
    {
        LuaUnity.init(null, "Assets/1res/");
        EffectCtrl.sPlaySoundFunc = playSound;

        audioMag = AudioManager.create(gameObject);

        StartCoroutine(initRoutine());
    }

    IEnumerator initRoutine()
    {
        AudioManager.FLAG flag = AudioManager.FLAG.BG
            | AudioManager.FLAG.ACTIONSOUND;

        for (int i = 0; i < 20; ++i)
        {
            // The path is SOUND_DIR plus the id padded to four digits, so 3 becomes 0003.
            string path = GameMain.SOUND_DIR + string.Format("{0:d4}", 3);
            audioMag.playSoundByPos(path, new Vector3(100, 100, 0), flag, ".ogg");
        }
        yield return null;
    }

    // Update is called once per frame
    //---------------------------------------------------------
    void Update ()
    {
    }

    public AudioSource playSound( int soundID, Vector3 pos, GameObject parent=null, AudioManager.FLAG flag=0, string ext=".ogg" ) 
    {
        // Ids of zero or below play nothing and return null.
        if( soundID > 0 )
        {
            string path = GameMain.SOUND_DIR + string.Format("{0:d4}", soundID);
            return audioMag.playSound(path, pos, parent, flag, ext);
	    }
        return null;
    }
}
