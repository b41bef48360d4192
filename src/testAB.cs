#if UNITY_EDITOR
using System;
using System.Security.Cryptography;
using UnityEditor;
#endif

using System.IO;
using UnityEngine;
using mitevex;

public class testAB : MonoBehaviour {
    public UnityEngine.Object abObject;

    //------------------------------------------------------------
    // Use this for initialization
    void Start ()
    {
        GameMain.init(true, false);
        abLoader.abDir = GameMain.AB_DIR;
        createAbObj(1);
    }

    private void createAbObj(int idx)
    {
        string path = string.Empty;
#if UNITY_EDITOR
        if (abObject != null)
        {
            path = AssetDatabase.GetAssetPath(abObject);
        }
#else
        Debug.LogError("can't run without UNITY EIDOTR!");
#endif
        string prefix = "Assets/" + abLoader.abDir;
        if (path.Length > prefix.Length)
        {
            string fp = Path.ChangeExtension(path.Substring(prefix.Length), abLoader.AB_EXT);
            abLoader.loadAbInfos();
            abLoader.loadDependBundleLocal(fp);
            GameObject ab = instaceAbFile(fp);
            if (ab != null)
            {
                Animator anim = ab.GetComponent<Animator>();
                if (anim != null)
                {
                }
                ab.name = idx.ToString();
            }
        }
        
        if (string.IsNullOrEmpty(path))
        {
            Debug.LogWarning("can't find obj's asset path, obj: " + abObject);
            return;
        }
    }

    static public GameObject instaceAbFile(string dpath)
    {
        Debug.Log("instanceAbFile: "+dpath);

        AssetBundle bundle = abLoader.loadBundleLocal(dpath, abLoader.BUNDLE_KEEPTIME);
        if (bundle == null)
        {
            Debug.LogError("instance FAILED!");
            return null;
        }

        UnityEngine.Object o = bundle.mainAsset;
        if (o == null)
        {
            Debug.LogWarning("mainAsset is null!");
            return null;
        }

        GameObject ginst = GameObject.Instantiate(o) as GameObject;

        ginst.name = Path.GetFileNameWithoutExtension(dpath);

        Transform troot = LuaWin.UIRoot.FindChild("UI");
        GameObject groot = troot != null ? troot.gameObject : null;
        if (groot != null)
        {
            Vector3 pos = ginst.transform.localPosition;
            Vector3 scale = ginst.transform.localScale;
            ginst.transform.parent = groot.transform;
            ginst.transform.localPosition = pos;
            ginst.transform.localScale = scale;
            ginst.layer = groot.layer;
        }

        bundle.Unload(false);
        return ginst;
    }

    // Update is called once per frame
    void Update ()
    {
        abLoader.update();
    }

    void OnDestroy()
    {
        abLoader.deinit();
        Debug.Log("abLoader.deinit();");
    }
}
