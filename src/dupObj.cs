/*
 * At startup, fills a grid of rowNum by colNum copies of the target under root. Each copy sits in
 * its own positioned container, and the copy and its children are moved to the UI layer.
 */
using UnityEngine;

public class dupObj : MonoBehaviour {
	public GameObject root;
	public GameObject target;
	public int rowNum = 8;
	public int colNum = 20;
	public float w = 100;
	public float h = 150;

    //------------------------------------------------------
	// Use this for initialization
	void Awake () {
		if( target == null )
		{
			Debug.LogWarning("dup target not assigned.");
			return;
		}
		
		target.SetActive(true);
		root.SetActive(true);
		float x = target.transform.localPosition.x;
		float y = target.transform.localPosition.y;
		// Origin offset applied to every cell; with scr at 1, offsets are not scaled.
		float scrX = -640;
		float scrY = -360;
		float scr = 1.0f;

		for( int i = 0; i < rowNum; ++i )
		{
			for( int j = 0; j < colNum; ++j )
			{
				// With x at 0 and w at 100, column 3 lands at -640 + 300 = -340; rows step by h in
				// the same way.
				float curX = scrX + scr * (x + j * w);
				float curY = scrY + scr * (y + i * h);
				float curZ = 0;
				GameObject parent = NGUITools.AddChild(root);
				parent.transform.localScale = Vector3.one;
				parent.transform.localPosition = new Vector3(curX, curY, curZ);

				GameObject g_Char = mitevex.LuaUnity.instance(target, null, parent);
				mitevex.utils.setLayerAll(g_Char.transform, LayerMask.NameToLayer("UI"));
				g_Char.transform.localScale = Vector3.one;
			}
		}
	}
}
