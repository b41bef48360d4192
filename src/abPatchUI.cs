/*
 * Startup screen that plays a logo and story, handshakes with the account server, downloads asset
 * bundle patches when needed, then activates `GameMain` and hides itself once loading completes.
 * `Awake` loads the strings, the local profile and the handshake client before `Start` builds the
 * UI and launches the handshake and coroutines. The current patch job `abp` is shared state: the
 * handshake callback or the patch marks it done with an optional error. `Update` polls it to drive
 * the progress bars, then either continues to `waitGameInit` or shows the error box, whose buttons
 * restart the handshake. A small physics jump game runs while the player waits.
 */
using UnityEngine;

using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using p31.json;
using mitevex;

using Debug = UnityEngine.Debug;


public class abPatchUI : MonoBehaviour
{
    public GameMain gm;

    public TextAsset stringsAsset;
    public TextAsset profileAsset;
    public AudioClip musicOP;
    public AudioClip musicStage;
    public AudioClip soundJump;

    AudioSource mAudioSource;
    AudioListener mAudioListener;

    /// <summary>
    /// Built in `Awake` from the local profile's account URL.
    /// </summary>
    GameHttp svrHandshake;
    GameJson strings;
    Dictionary<string, object> mProfile;
    /// <summary>
    /// Current patch job; `Update` sets it back to null after reporting its result, so each outcome
    /// is handled once.
    /// </summary>
    abPatch abp;
    UILabel lblLoading;
    UILabel lblTip;
    UILabel lblTipTitle;
    UILabel lblError;

    UILabel lblVersion;

    UISlider barDownloadTotal;
    UISlider barDownloadFile;
    UISlider barLoading;

    GameObject goStory;
    GameObject goDownload;
    GameObject goLoading;
    GameObject goMsgbox;
    GameObject goExitGame;
    GameObject goLogo;

    Rigidbody rbPlayer;

    /// <summary>
    /// Falls back to the numeric id as text when no strings are loaded; `Start` installs it as the
    /// global lookup for UI text.
    /// </summary>
    public string langStr(int strId)
    {
        if (strings != null) return strings.str(strId, "string");
        else return strId.ToString();
    }

    void Awake()
    {
        transform.localPosition = Vector3.zero;


        mAudioListener = utils.tryComponent<AudioListener>(gameObject);
        mAudioSource = utils.tryComponent<AudioSource>(gameObject);
        mAudioSource.loop = true;
        mAudioSource.volume = 1;

        Debug.Log("===abPatchUI.Awake()");

        // Loaded in `Awake` so `Start` and the handshake callback can rely on them;
        // `loadLocalProfile` needs `gm` assigned.
        strings = new GameJson(stringsAsset.text);

        // Starts as the local profile; a successful handshake may replace it with the server's.
        GameMain.profile = mProfile = loadLocalProfile();
        svrHandshake = new GameHttp(mProfile["accountURL"] as string, gameObject);
    }

    void Start()
    {
        ucBase.sLangStrFunc = langStr;

        // `GameMain` stays inactive until `waitGameInit` activates it.
        gm.gameObject.SetActive(false);
        // The loader is initialised before `doHandshake` reads the bundle info file.
        abLoader.init(GameMain.AB_SRC_DIR, GameMain.AB_DIR, null, GameMain.CRYPT_KEY);

        Debug.Log("===abPatchUI.Start()");


        lblLoading = utils.initChild<UILabel>(transform, "pLoading/label");
        lblTip = utils.initChild<UILabel>(transform, "tip/_lblTip");
        lblTipTitle = utils.initChild<UILabel>(transform, "tip/title");
        lblTipTitle.text = strings.str(9901, "string");

        goDownload = utils.initChild(transform, "pDownload").gameObject;


        barDownloadTotal = utils.initChild<UISlider>(transform, "pDownload/_barTotal");
        barDownloadTotal.value = 0;
        barDownloadFile = utils.initChild<UISlider>(transform, "pDownload/_barFile");
        barDownloadFile.value = 0;

        goLoading = utils.initChild(transform, "pLoading").gameObject;
        barLoading = utils.initChild<UISlider>(transform, "pLoading/_barLoading");
        barLoading.value = 0;

        goStory = utils.initChild(transform, "_story").gameObject;
        // Error box and exit panel start hidden while the logo is shown.
        goMsgbox = utils.initChild(transform, "pMsgBox").gameObject; goMsgbox.SetActive(false);
        goExitGame = utils.initChild(transform, "pExitGame").gameObject; goExitGame.SetActive(false);
        goLogo = utils.initChild(transform, "pLogo").gameObject; goLogo.SetActive(true);

        lblError = utils.initChild<UILabel>(goMsgbox.transform, "lblError");

        rbPlayer = utils.initChild<Rigidbody>(transform, "pPlayer/lowsai/root");

        lblVersion = utils.initChild<UILabel>(transform, "_lblVersion");
        goLoading.SetActive(false);
        goDownload.SetActive(true);

        // The handshake runs alongside three endless or long-running coroutines: tips, logo and
        // story, and the jump game's reset loop.
        doHandshake();

        StartCoroutine(coTips());
        StartCoroutine(coStory(goStory, goLogo));

        StartCoroutine(coGame());
    }

    void OnEnable()
    {
        // The listener follows this object's active state; `waitGameInit` also turns it off before
        // `GameMain` starts.
        mAudioListener.enabled = true;
    }

    void OnDisable()
    {
        mAudioListener.enabled = false;
    }


    public Dictionary<string, object> loadLocalProfile()
    {
        var json = new GameJson(profileAsset.text);
        // Picks the profile entry that matches `gm.profileTypeInt`.
        var profile = json.get(gm.profileTypeInt);
        return profile;
    }

    IEnumerator coTips()
    {
        while (true)
        {
            // A tip id drawn by `utils.rand` between 9001 and 9035 replaces the tip every 5
            // seconds for as long as the coroutine runs.
            var id = utils.rand(9001, 9035);
            lblTip.text = strings.str(id, "string");
            yield return new WaitForSeconds(5f);
        }
    }

    public void onPlayerJump()
    {
        var ltp = rbPlayer.transform.localPosition;
        // Jumps only when at or below y 0; a small forward push is added while x is at most 350.
        if (ltp.y <= 0)
        {
            var dx = ltp.x <= 350 ? 2 : 0;
            rbPlayer.AddForce(dx, 17, 0);

            if (soundJump != null)
                mAudioSource.PlayOneShot(soundJump);
        }
    }

    IEnumerator coGame()
    {
        while (true)
        {
            // Returns the player to the origin once it has drifted to x -600 or beyond.
            if (rbPlayer.transform.localPosition.x <= -600)
            {
                rbPlayer.transform.localPosition = Vector3.zero;
            }
            yield return null;
        }
    }

    void Update()
    {
        // Once INITFLAG_PATCH is set the download bars are ignored and only loading progress is
        // shown.
        if (gm.isInited(GameMain.INITFLAG_PATCH))
        {
            barLoading.value = gm.loadingProcess;
        }
        else
        {
            if (abp != null)
            {
                // Overall and per-file download progress straight from the patch job.
                barDownloadTotal.value = abp.progress;
                barDownloadFile.value = abp.fileProgress;

                // Shows the incoming bundle version once known, otherwise the installed one, after
                // the build version.
                if (string.IsNullOrEmpty(abp.newVersion))
                    lblVersion.text = string.Format("v{0}.{1}", GameMain.profile["version"], abp.version);
                else
                    lblVersion.text = string.Format("v{0}.{1}", GameMain.profile["version"], abp.newVersion);

                // A finished job either continues to loading or shows its error.
                if (abp.isDone)
                {
                    if (abp.error == null)
                    {
                        nextWnd();
                    }
                    else
                    {
                        Debug.LogError("error : " + abp.error);
                        msgbox(abp.error);
                    }
                    abp = null;
                }
            }
        }
    }

    public void msgbox(string error)
    {
        goMsgbox.SetActive(true);
        lblError.text = error;
    }

    public void onReload()
    {
        goMsgbox.SetActive(false);
        doHandshake();
    }

    public void onReset()
    {
        goMsgbox.SetActive(false);
        // Deletes the whole saved bundle directory recursively before handshaking again.
        if (Directory.Exists(abLoader.savePath)) Directory.Delete(abLoader.savePath, true);
        doHandshake();
    }

    public void onExit()
    {
        // Uses the local profile's URL, even when the server sent a different profile.
        Application.OpenURL(mProfile["ggPackageURL"] as string);
    }



    // 1. handshake, check version and get profile tag string
    // 2. depends on profile to do patch (get new packages via network)
    // 3. reload all assets
    public void doHandshake()
    {
        // A fresh patch job per attempt, so retries start clean; its version comes from the bundle
        // info file.
        abp = new abPatch(GameMain.AB_INFOFILE, GameMain.AB_INFOFILE);

        Debug.Log("abVersion from infofile: " + abp.version + ", file: " + abLoader.abFilePath(GameMain.AB_INFOFILE));
        lblVersion.text = "v" + abp.version;

        Debug.Log("profile: " + mProfile["name"] + ", build ver: " + mProfile["version"] +
            ", abVersion: " + abp.version +
            " accountURL " + mProfile["accountURL"]);

        // The request carries both the installed bundle version and the build version.
        var data = new Hashtable();
        data["abVersion"] = abp.version;
        data["version"] = mProfile["version"];


        svrHandshake.send("Account/Handshake", "init", data,
        (WWW www) =>
        {
            if (www.error == null)
            {
                var json = new GameJson(www.text);
                // Failures are reported through the patch job, so `Update` shows them in the error
                // box.
                if (!json.hasData)
                {
                    abp.isDone = true;
                    abp.error = "parse handshake data failed.";
                    Debug.LogError("parse handshake failed, www text: " + www.text);
                    return;
                }

                var clientVer = json.get<object>("newClientVersion");
                // Any `newClientVersion` value stops the flow at the exit panel without marking
                // the job done.
                if (clientVer != null)
                {
                    goExitGame.SetActive(true);
                    return;
                }

                var pf = json.get<System.Collections.Generic.Dictionary<string, object>>("profile");
                if (pf != null)
                {
                    Debug.Log("profile(server): " + pf["name"] + ", version: " + pf["version"] +
                        ", abVersion: " + pf["abVersion"] +
                        ", accountURL " + pf["accountURL"]);

                    GameMain.profile = pf;
                }
                else
                {
                    GameMain.profile = mProfile;
                }

                GameMain.pushLuaCode = json.get<string>("pushLuaCode");


                if (gm.useAssetBundle)
                {

                    // An unparsable local version counts as 0, so any positive server version
                    // triggers a patch.
                    int orgVer;
                    if (!int.TryParse(abp.version, out orgVer))
                    {
                        orgVer = 0;
                    }

                    int newVer;
                    // On parse failure `newVer` stays 0 and only a log line follows, so only
                    // `forcePatch` can start a patch.
                    if (!int.TryParse(GameMain.profile["abVersion"] as string, out newVer))
                    {
                        Debug.LogError("try parse new version failed: " + GameMain.profile["abVersion"]);
                    }

                    Debug.Log("compare version: " + abp.version + " vs " + newVer);
                    // For example, local 12 vs server 15 patches; 15 vs 15 patches only when the
                    // profile has `forcePatch`.
                    if (orgVer < newVer || GameMain.profile.ContainsKey("forcePatch"))
                    {
                        doPatch();
                    }
                    else
                    {
                        nextWnd();
                    }
                }
                else
                {
                    Debug.LogWarning("============ NOT USE ASSETBUNDLE NOW ============");
                    nextWnd();
                }
            }
            else
            {
                // A network error is reported like a failed patch, so the error box offers retry
                // or reset.
                abp.isDone = true;
                abp.error = "can not do handshake. server: " + svrHandshake.url;
            }
        });
    }



    public void doPatch()
    {
        // set server
        abLoader.serverURL = GameMain.profile["patchURL"] as string;
        abp.beginPatch(this);
    }

    public void nextWnd()
    {
        // Called from the handshake callback or from `Update` after a patch; each call starts
        // another wait coroutine.
        StartCoroutine(waitGameInit());
    }

    /// <summary>
    /// Disables this listener before activating GameMain, leaving only one active listener.
    /// INITFLAG_PATCH starts GameMain loading; this screen closes once INITFLAG_PATCH_COMPLETE holds,
    /// which also waits on INITFLAG_LOGO_STORY from the story.
    /// </summary>
    IEnumerator waitGameInit()
    {
        lblLoading.text = strings.str(9902, "string");
        mAudioListener.enabled = false;
        gm.gameObject.SetActive(true);
        gm.setInitFlag(GameMain.INITFLAG_PATCH);

        goLoading.SetActive(true);
        goDownload.SetActive(false);

        Debug.Log("WAIT FOR GAMEMAIN LOADING.......................");
        // Start tick for the load-time log once `GameMain` reports completion.
        var t = utils.tick;
        while (!gm.isInited(GameMain.INITFLAG_PATCH_COMPLETE))
        {
            yield return 0;
        }

        Debug.LogWarning("GameMain load time: " + (utils.tick - t));


        Debug.Log("close patchUI");
        // Hiding this object also fires `OnDisable`, turning the listener off.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// After the logo fades in and out, pages 02, 03 and 04 show for 9.7, 11.6 and 4.2 seconds.
    /// Clicking the story background skips every remaining page, and a missing page still waits out
    /// its duration.
    /// </summary>
    IEnumerator coStory(GameObject story, GameObject logo)
    {
        GameObject page = null;

        var isSkipStory = false;

        var bgTrans = story.transform.FindChild("bg");
        var bg = bgTrans != null ? bgTrans.gameObject : null;
        logo.SetActive(true);
        var tween = utils.initChild<TweenAlpha>(logo.transform, "logo");
        tween.PlayForward();
        // Holds for the tween's duration plus 0.5 seconds after fading in, and plus 1 second after
        // fading out.
        yield return new WaitForSeconds(tween.duration + 0.5f);
        tween.PlayReverse();
        yield return new WaitForSeconds(tween.duration + 1f);
        logo.SetActive(false);

        // Without a story background, INITFLAG_LOGO_STORY is set at once so loading is not held
        // waiting for the story.
        if (bg == null)
        {
            gm.setInitFlag(GameMain.INITFLAG_LOGO_STORY);
        }
        else
        {
            UIEventListener.Get(bg).onClick += (o) =>
            {
                isSkipStory = true;
            };

            if (musicOP != null)
            {
                mAudioSource.clip = musicOP;
                mAudioSource.Play();
            }

            story.SetActive(true);
            var durations = new float[] { 9.7f, 11.6f, 4.2f };
            for (int i = 0; i < 3; ++i)
            {
                if (page != null) page.SetActive(false);
                var pageTrans = story.transform.FindChild(string.Format("{0:d2}", i + 2));
                page = pageTrans != null ? pageTrans.gameObject : null;
                if (page != null) page.SetActive(true);

                var t = 0f;
                while (t < durations[i])
                {
                    if (isSkipStory) break;
                    t += Time.deltaTime;
                    yield return null;
                }
                if (isSkipStory) break;
            }
            if (page != null) page.SetActive(false);
            story.SetActive(false);
            // The story flag is set whether the story finished or was skipped, then stage music
            // replaces the opening music.
            gm.setInitFlag(GameMain.INITFLAG_LOGO_STORY);
            if (musicStage != null)
            {
                mAudioSource.clip = musicStage;
                mAudioSource.Play();
            }
        }
    }

}
