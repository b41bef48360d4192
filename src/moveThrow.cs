/*
 * Moves the object along a parabola from its start position, rising at speedY and pulled down by
 * g, until it falls just below where it started.
 */
using UnityEngine;

public class moveThrow : MonoBehaviour {
	private float speedY = 100;
	private float speed;
	private float g = 100.0f;
	private float t;
	private float period;
	private float ground;
	private Vector3 srcPos;

    //--------------------------------------------------------------
	void Start () {
		t = 0;
		speed = 0;
		Debug.LogWarning("period:" + period);
		// Ground sits 0.1 below the start, so the first Update, at the start height, still passes
		// the check.
		ground = transform.localPosition.y - 0.1f;
		Debug.LogWarning("ground:" + ground);
		srcPos = gameObject.transform.localPosition;
		Debug.LogWarning("ground:" + ground + ", srcPos: " + srcPos);
	}
	
	void Update ()
	{
		if( transform.localPosition.y > ground )
		{
			t += Time.deltaTime;
			// The height offset 100t - 100t² peaks at t = 0.5 s and returns to zero at t = 1 s,
			// after which the object drops under ground and stops.
			Vector3 pos = new Vector3(srcPos.x + speed * t, 
				srcPos.y + speedY * t - g * t * t, 
				0);
			gameObject.transform.localPosition = pos;
		}
	}
}
