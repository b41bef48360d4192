// The host's part of the start: what the Unity scene holds (cameras, UIRoot with its dev tools, _gamemain and the
// launcher with the children abPatchUI looks up) built as objects, the way the scene file would lay them out.
using System;
using System.IO;
using UnityEngine;

public static class Scene
{
    /// <summary>Builds the scene from the settings in dataDir and returns the launcher; frames are run by the caller.</summary>
    public static abPatchUI Build(string dataDir, int profileId, bool useAssetBundle)
    {
        Application.dataPath = Path.GetFullPath(dataDir);
        Application.persistentDataPath = Path.Combine(Application.dataPath, "save");
        var profile = new TextAsset(File.ReadAllText(Path.Combine(dataDir, "profile.json")));
        var strings = new TextAsset(File.ReadAllText(Path.Combine(dataDir, "strings.json")));

        Add(null, "UICamera", typeof(Camera), typeof(UICamera));
        Add(null, "StageCamera", typeof(Camera), typeof(UICamera));
        var uiRoot = Add(null, "UIRoot", typeof(UIRoot), typeof(UIScreenAdaptive));
        // GameConsole is internal to the scripts, as the scene file names it by type only.
        Add(uiRoot, "dev", typeof(LevelHelper), typeof(GameMain).Assembly.GetType("GameConsole")).SetActive(false);

        // Both are filled before they wake, as the scene's saved fields would be; the launcher comes first, so its
        // Start puts _gamemain to sleep before GameMain starts.
        var gmObj = Add(null, "_gamemain");
        gmObj.SetActive(false);
        var launcher = Add(uiRoot, "launcher");
        launcher.SetActive(false);
        var ui = launcher.AddComponent<abPatchUI>();
        var gm = gmObj.AddComponent<GameMain>();
        gm.profileAsset = profile;
        gm.profileType = (GameMain.ProfileType)profileId;
        gm.useAssetBundle = useAssetBundle;

        ui.gm = gm;
        ui.profileAsset = profile;
        ui.stringsAsset = strings;

        Add(launcher, "pLoading/label", typeof(UILabel));
        Add(launcher, "pLoading/_barLoading", typeof(UISlider));
        Add(launcher, "tip/_lblTip", typeof(UILabel));
        Add(launcher, "tip/title", typeof(UILabel));
        Add(launcher, "pDownload/_barTotal", typeof(UISlider));
        Add(launcher, "pDownload/_barFile", typeof(UISlider));
        Add(launcher, "_story/bg", typeof(UISprite), typeof(BoxCollider));
        foreach (var page in new[] { "02", "03", "04" }) {
            Add(launcher, "_story/" + page, typeof(UISprite)).SetActive(false);
        }
        Find(launcher, "_story").SetActive(false);
        Add(launcher, "pMsgBox/lblError", typeof(UILabel));
        Add(launcher, "pExitGame");
        var logo = Add(launcher, "pLogo/logo", typeof(UISprite), typeof(TweenAlpha)).GetComponent<TweenAlpha>();
        logo.from = 0;
        logo.to = 1;
        logo.enabled = false;
        // The player stands on a ground box and jumps when onPlayerJump is sent.
        Add(launcher, "pPlayer/lowsai/root", typeof(Rigidbody)).GetComponent<Rigidbody>().mass = 0.1f;
        var ground = Add(launcher, "pPlayer/ground", typeof(BoxCollider)).GetComponent<BoxCollider>();
        ground.size = new Vector3(2000, 100, 1);
        ground.center = new Vector3(0, -50, 0);
        Add(launcher, "_lblVersion", typeof(UILabel));

        launcher.SetActive(true);
        gmObj.SetActive(true);
        return ui;
    }

    /// <summary>Finds the object at a path ("UIRoot/launcher/pMsgBox"), inactive ones too.</summary>
    public static GameObject Find(string path)
    {
        var slash = path.IndexOf('/');
        var top = GameObject.Find(slash < 0 ? path : path.Substring(0, slash));
        return top == null || slash < 0 ? top : Find(top, path.Substring(slash + 1));
    }

    static GameObject Find(GameObject root, string path)
    {
        var t = root.transform.Find(path);
        return t != null ? t.gameObject : null;
    }

    static GameObject Add(GameObject parent, string path, params Type[] components)
    {
        var go = parent;
        if (go == null) {
            go = new GameObject(path);
        } else {
            foreach (var name in path.Split('/')) {
                go = mitevex.utils.tryChild(go.transform, name).gameObject;
            }
        }
        foreach (var type in components) {
            go.AddComponent(type);
        }
        return go;
    }
}
