/*
 * Context-menu test that parses vip.json as an object of objects and logs the name and diamond
 * fields of each entry.
 */
using System.Collections.Generic;
using UnityEngine;
using mitevex;
using Facebook.MiniJSON;

public class testMiniJson : MonoBehaviour
{
    //-----------------------------------------------------
	// Use this for initialization
	void Start () {
	
	}
	
    //-----------------------------------------------------
	// Update is called once per frame
	void Update () {
	
	}

	//-----------------------------------------------------
	[ContextMenu("Test")]
	void Test()
	{
		string txt = utils.loadTextFile("vip.json");
		var m = (Dictionary<string, object>)Json.Deserialize(txt);
		Debug.Log(m);
		foreach(var kv in m)
		{
			// Each top-level value is cast to a dictionary; an entry that is not an object, or
			// that lacks either key, throws.
			var info = (Dictionary<string, object>)kv.Value;
			Debug.Log(string.Format("{0} : {1}", info["name"], info["diamond"] ));
		}
	}
}
