/*
 * Runs round-trip checks of the compression helpers and logs the elapsed time. It also holds
 * manual experiments: key setup with file and prefab compression, a scan of built .ab files that
 * lists those failing to decompress, shell script launches, local bundle loads and bundle info
 * loading. Start runs only testAbEncode, and no other method in this class calls the remaining
 * tests. The tests that compress or decompress through utils call initKey first, and the bundle
 * tests call abLoader.init first.
 */
using System;
using System.IO;
using UnityEngine;
using mitevex;

public class testCompress : MonoBehaviour
{
    // Use this for initialization
    //-------------------------------------------------------------------
    void Start ()
    {
        testAbEncode();
    }

    private void testAbEncode()
    {
        // A font file under the data folder serves as sample input; a null load result stops the
        // test with an error.
        string fp = Application.dataPath + "/0rg/02font/font1_24.ttf";
        byte[] bytes = utils.loadFile(fp);
        if (bytes == null)
        {
            Debug.LogError("load file error: " + fp);
            return;
        }

        // Timing starts after loading, so the logged seconds cover only encoding, decoding and
        // comparison.
        float t0 = utils.tick;

        byte[] bCom = abLoader.encode(bytes);
        byte[] bDecom = abLoader.decode(bCom);
        // Walks the original length and stops at the first differing byte, logging its index.
        for (int i = 0; i < bytes.Length; ++i)
        {
            if (bytes[i] != bDecom[i])
            {
                Debug.LogError("ERROR IN byte " + i);
                return;
            }
        }
        Debug.Log("COMPLETED. " + (utils.tick - t0) + " secs");
    }

    private void testClzfFile()
    {
        string fp = Application.dataPath + "/0rg/02font/font1_24.ttf";
        byte[] bytes = utils.loadFile(fp);
        if (bytes == null)
        {
            Debug.LogError("load file error: " + fp);
            return;
        }

        float t0 = utils.tick;

        // Same round trip as testAbEncode, but through CLZF2 directly instead of abLoader.
        byte[] bCom = CLZF2.Compress(bytes);
        byte[] bDecom = CLZF2.Decompress(bCom);
        for (int i = 0; i < bytes.Length; ++i)
        {
            if (bytes[i] != bDecom[i])
            {
                Debug.LogError("ERROR IN byte " + i);
                return;
            }
        }
        Debug.Log("COMPLETED. " + (utils.tick - t0) + " secs");
    }

    private void testClzfString()
    {
        string s0 = "abcde12345";
        byte[] bytes0 = utils.str2bytes(s0);
        byte[] bCom = CLZF2.Compress(bytes0);
        byte[] bDecom = CLZF2.Decompress(bCom);
        // Both the original and the restored string are logged so they can be compared by eye.
        string s1 = utils.bytes2str(bDecom);
        Debug.Log("s1: " + s0);
        Debug.Log("s2: " + s1);
    }

    private void validateAllABFiles()
    {
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("YOUR_AB_KEY"));
        string srcPath = Application.dataPath + "/2ab/";
        // Recurses into subfolders, collecting every .ab file.
        string[] allfiles = Directory.GetFiles(srcPath, "*.ab", SearchOption.AllDirectories);
        StringWriter sw = new StringWriter();
        for (int i = 0; i < allfiles.Length; ++i)
        {
            string fp = allfiles[i];
            byte[] bytesDeCom = utils.loadFile(fp);
            // Files whose decompress result is null are logged one by one and also collected in
            // sw, which is logged once at the end.
            if (utils.decompress(bytesDeCom) == null)
            {
                Debug.LogWarning("FILE[" + i + "]: " + fp);
                sw.WriteLine(fp);
            }
            // Forces a garbage collection after each file, so large byte buffers are not left to
            // pile up across the loop.
            GC.Collect();
        }
        Debug.Log(sw.ToString());
    }

    void testCompressPrefab()
    {
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("YOUR_AB_KEY"));
        string fp = Application.dataPath + "/1res/0/abScripts.prefab";

        Debug.Log("file: " + fp);

        // Output goes beside the input, with .sw appended to the full name, for example
        // abScripts.prefab.sw.
        string fc = string.Format("{0}.sw", fp);
        Debug.Log("compressed file: " + fc);
        utils.compressFile(fp, fc);
    }

    void testCompressFile()
    {
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("YOUR_AB_KEY"));
        string fp = Application.dataPath + "/readme.txt";

        Debug.Log("file: " + fp);

        string fc = string.Format("{0}.sw", fp);
        Debug.Log("compressed file: " + fc);
        utils.compressFile(fp, fc);

        // Decompresses back to readme.txt.unc.txt so the result can be compared with the original
        // file.
        string fu = string.Format("{0}.unc.txt", fp);
        Debug.Log("decompressed file: " + fu);
        utils.decompressFile(fc, fu);
    }

    void testBashStart()
    {
        string fpSh = Application.dataPath + "/a.sh";
        string fpLog = Application.dataPath + "/a.log";
        string cmd = "abc";

        // Arguments go as one space-joined string: script path, command, then log path.
        string param = fpSh + " " + cmd + " " + fpLog;

        System.Diagnostics.Process.Start("/bin/bash", param);
    }

    void testSysCmd()
    {
        string fpSh = Application.dataPath + "/a.sh";
        string fpLog = Application.dataPath + "/c.txt";
        string cmd = "a1";
        string cmds = string.Format("{0} {1} {2}", fpSh, cmd, fpLog);

        string ret = utils.sysCmd(cmds);
        Debug.Log("ret: " + ret);
    }

    //-----------------------------------------------------------
    void testLoadBundleAsync()
    {
        abLoader.init(GameMain.AB_SRC_DIR, GameMain.AB_DIR, null, "YOUR_AB_KEY");

        string src = utils.dataPath + "/2ab/0/abScripts.ab";
        Debug.Log("file: " + src);

        // The callback receives the loaded bundle and logs its main asset.
        StartCoroutine(abLoader.loadBundleLocalAsync(src
            , (ab) => {
                UnityEngine.Object obj = ab.mainAsset;
                Debug.Log(obj);
                return;
        }));
    }

    void testLoadFontBundle()
    {
        abLoader.init(GameMain.AB_SRC_DIR, GameMain.AB_DIR, null, "YOUR_AB_KEY");

        string src = abLoader.destPath( "0/abFonts.ab" );
        Debug.Log("file: " + src);

        // The coroutine continues over later frames, so load ok can be logged before the load has
        // finished.
        StartCoroutine(abLoader.loadBundleLocalAsync(src));
        Debug.Log("load ok");
    }

    void testLoadAbInfos()
    {
        abLoader.init(GameMain.AB_SRC_DIR, GameMain.AB_DIR, null, "YOUR_AB_KEY");

        string fp = utils.dataPath + "/abInfos.bytes.tmp.bytes";
        // Infos are loaded twice, once into abLoader.abInfos and once into a local manager through
        // abInfoManager.load, and both are printed.
        abLoader.loadAbInfos(fp);
        Debug.Log("abinfos: \n" + abLoader.abInfos.ToString(true));

        Debug.Log("file: " + fp);

        abInfoManager abInfos;
        // load reports success through its return value and hands out the manager through abInfos.
        if( abInfoManager.load(fp, out abInfos) )
        {
            Debug.Log(abInfos.ToString(true));
        }
        else
        {
            Debug.Log("error");
        }
    }

    void testCompressString()
    {
        SevenZip.Compression.LZMA.Helper.initKey(utils.str2bytes("YOUR_AB_KEY"));
        string s0 = "abcde12345";
        byte[] bytes0 = utils.str2bytes(s0);
        byte[] bCom = utils.compress(bytes0);
        byte[] bDecom = utils.decompress(bCom);
        string s1 = utils.bytes2str(bDecom);
        Debug.Log("s1: " + s0);
        Debug.Log("s2: " + s1);
    }

    //-----------------------------------------------------------
    void Update ()
    {

    }

    /// <summary>
    /// Does the same logging as the callback in testLoadBundleAsync.
    /// </summary>
    static void logMainAsset(AssetBundle ab)
    {
        UnityEngine.Object obj = ab.mainAsset;
        Debug.Log(obj);
    }
}
