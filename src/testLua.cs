/*
 * At start, runs test.lua in a new LuaState. Lua file loading is first routed to LoadLuaSource,
 * which reads raw bytes from the project's Lua folder.
 */
using System.IO;
using UnityEngine;
using LuaInterface;

public class testLua : MonoBehaviour
{
    public Object abObject;
    //---------------------------------------------------------
    // Use this for initialization
    void Awake()
    {
        Debug.Log("testLua Awake()");
    }

    void Start()
    {
        rawTest();
    }

    private void rawTest()
    {
        LuaState lua = new LuaState();
        // Set before DoFile, so the file load goes through LoadLuaSource.
        LuaStatic.LoadLua = LoadLuaSource;
        lua.DoFile("test.lua");
    }

    static public byte[] LoadLuaSource(string name)
    {
        byte[] res = null;
        string filename = Application.dataPath + "/0rg/Lua/" + name;
		using (FileStream _File = new FileStream(filename, FileMode.Open))
		{
			// The buffer is sized from the file length, and a single Read call fills it.
			res = new byte[(int)_File.Length];
			_File.Read(res, 0, res.Length);
			_File.Close();
		}
        return res;
    }
    
    //---------------------------------------------------------
    // Update is called once per frame
    void Update()
    {

    }

    void OnDestroy()
    {
        Debug.Log("testLua.deinit();");
    }
}
