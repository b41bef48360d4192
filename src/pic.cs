/*
 * On start, loads the resource mm under utils.streamPath and assigns it to this object's
 * UITexture.
 */
using UnityEngine;

public class pic : MonoBehaviour {

	// Use this for initialization
	//-------------------------------------------------------------
	void Start () {
		UITexture t = GetComponent<UITexture>();
		// The as cast yields null when the loaded asset is not a Texture.
		t.mainTexture = Resources.Load(mitevex.utils.streamPath + "/mm") as Texture;
	}
	
	// Update is called once per frame
	//-------------------------------------------------------------
	void Update () {
	
	}
}
