using UnityEngine;
using System.Collections;

/// <summary>
/// Example script that shows how to update the label using FPS readings.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIFPS : MonoBehaviour
{
	int mFrames = 0;
	UILabel mLabel;

	void Start ()
	{
		mLabel = GetComponent<UILabel>();
		StartCoroutine(UpdateFPS());
	}

	IEnumerator UpdateFPS()
	{
		for(;;)
		{
			// One second of real time, whatever the time scale.
			float end = Time.realtimeSinceStartup + 1.0f;
			while (Time.realtimeSinceStartup < end) yield return null;
			if (mLabel.enabled) mLabel.text = mFrames.ToString();
			// The label shows frames counted over the last second, after which the count restarts.
			mFrames = 0;
		}
	}

	/// <summary>
	/// Frames at a time scale of 0.01 or less are not counted, so a paused game reads 0.
	/// </summary>
	void Update () { if (Time.timeScale > 0.01f) ++mFrames; }

	void OnClick () { mLabel.enabled = !mLabel.enabled; }
}
