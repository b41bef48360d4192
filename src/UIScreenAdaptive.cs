using UnityEngine;

/// <summary>
/// Sits on the UIRoot: the UI width that the screen's aspect gives at UIRoot.manualHeight.
/// </summary>
public class UIScreenAdaptive : MonoBehaviour
{
	public int aspectRatioWidth
	{
		get
		{
			UIRoot root = GetComponent<UIRoot>();
			return (int)System.Math.Round(root.manualHeight * (double)Screen.width / Screen.height);
		}
	}
}
