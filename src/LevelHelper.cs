/*
 * Debug helper that lets a tester open a game-master window with F1, a touch or mouse gesture, or
 * a device shake. It also reloads the current UI window with F5, pauses or sets game speed with
 * hotkeys, and dumps asset-bundle info from the context menu. Update polls input each frame and
 * calls isGestureDone, which keeps its stroke points in instance fields between frames. The static
 * gmWnd is shared with reloadCurWindow, so a rebuilt game-master window stays the one that gets
 * toggled. HandleLog and parseError read error log text and pull out a source file path and line
 * number.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

using mitevex;
using Math = System.Math;

public class LevelHelper : MonoBehaviour
{
	[HideInInspector]
	public int spawnID;

	[HideInInspector]
	ucWnd_Level mWndLevel;
	/// <summary>
	/// Finds the "lwLevel" child under the UI root on first access, then returns the cached
	/// component.
	/// </summary>
	public ucWnd_Level wndLevel
	{ 
		get
		{
			if (mWndLevel == null)
			{
				Transform tr = mitevex.utils.findChild(LuaWin.UIRoot, "lwLevel", true);
				mWndLevel = tr.GetComponent<ucWnd_Level>();
			}
			return mWndLevel;
		} 
	}
	
	[HideInInspector]
	public float gameSpeed = 1.0f;
	[HideInInspector]
	public bool hideLwWindow;
	
	public TextAsset abInfoAsset;
	
	void Awake()
	{
		// When set, hides every ucWnd under the UI root and deactivates every StageCtrl so the
		// view is not covered.
		if (hideLwWindow)
		{
			mitevex.utils.iterateComponents<ucWnd>(LuaWin.UIRoot, false,
				(ucWnd wnd, object arg) => {
					wnd.visible = false;
					return true;
				}, null);
			mitevex.utils.iterateComponents<StageCtrl>(LuaWin.UIRoot, false,
				(StageCtrl sc, object arg) => {
					sc.gameObject.SetActive(false);
					return true;
				}, null);
		}
	}
	
	static bool isDebuged = true;
	
	public static void reloadCurWindow()
	{
		ucWnd cur = null;
		// The callback overwrites cur on each window it visits, so cur ends up as the last window
		// the iteration reaches.
		mitevex.utils.iterateComponents<ucWnd>(LuaWin.UIRoot, false, (ucWnd wnd, object arg) => { cur = wnd; return true; }, null);
		if (cur != null)
		{
			string name = cur.name;
			bool isGm = cur == gmWnd;
			DestroyImmediate(cur.gameObject);
			ucWnd wnd = LuaWin.create(name);
			// Points gmWnd at the rebuilt window, so later toggles in Update act on the live
			// object and not the destroyed one.
			if (isGm) gmWnd = wnd;
		}
	}
	
	// 上滑+右滑+屡动作检测
	List<Vector2> gestureDetector = new List<Vector2>();
	Vector2 gestureSum = Vector2.zero;
	float gestureLength;
	
	int gestureCount;
	
	public int numOfCircleToShow = 1;
	
	float lastShakeTick;
	public bool shakeToOpenGM = true;
	public float shakeAcceleration = 3f;
	
	bool isGestureDone()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			if (Input.touches.Length != 1)
			{
				gestureDetector.Clear();
				gestureCount = 0;
			}
			else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
			{
				gestureDetector.Clear();
			}
			else if (Input.touches[0].phase == TouchPhase.Moved)
			{
				Vector2 pos = Input.touches[0].position;
				// A point is kept only if it is more than 10 pixels from the last one, so small
				// jitter does not fill the list.
				if (gestureDetector.Count == 0 || (pos - gestureDetector[gestureDetector.Count - 1]).magnitude > 10f)
					gestureDetector.Add(pos);
			}
		}
		else
		{
			if (Input.GetMouseButtonUp(0))
			{
				gestureDetector.Clear();
				gestureCount = 0;
			}
			else if (Input.GetMouseButton(0))
			{
				Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				if (gestureDetector.Count == 0 || (pos - gestureDetector[gestureDetector.Count - 1]).magnitude > 10f)
					gestureDetector.Add(pos);
			}
		}
		
		// At least 10 points are needed before the stroke is judged.
		if (gestureDetector.Count < 10) return false;
		
		gestureSum = Vector2.zero;
		gestureLength = 0;
		Vector2 previousDelta = Vector2.zero;
		for (int i = 0; i < gestureDetector.Count - 1; ++i)
		{
			Vector2 delta = gestureDetector[i + 1] - gestureDetector[i];
			float deltaMag = delta.magnitude;
			gestureSum += delta;
			gestureLength += deltaMag;

			float dot = Vector2.Dot(delta, previousDelta);
			// Any turn of more than 90 degrees between two segments drops the stroke and resets
			// the count.
			if (dot < 0f)
			{
				gestureDetector.Clear();
				gestureCount = 0;
				return false;
			}
			previousDelta = delta;
		}
		
		// For a 1920x1080 screen the offset is 750, so the path must be longer than 750 pixels and
		// end less than 375 pixels from its start.
		int gestureOffset = (Screen.width + Screen.height) / 4;
		if (gestureLength > gestureOffset && gestureSum.magnitude < gestureOffset / 2)
		{
			gestureDetector.Clear();
			gestureCount++;
			
			// Each matching stroke raises the count, and the method returns true once
			// numOfCircleToShow strokes have been made.
			if (gestureCount >= numOfCircleToShow)
				return true;
		}
		return false;
	}

	static ucWnd gmWnd;
	
	void Update()
	{
		// Shake compares squared acceleration with shakeAcceleration and needs 3 seconds since the
		// last trigger; any trigger, F1 too, resets that timer.
		if (Input.GetKeyDown(KeyCode.F1) || isGestureDone() ||
			(shakeToOpenGM) && (Input.acceleration.sqrMagnitude > shakeAcceleration && Time.time - lastShakeTick >= 3f))
		{
			lastShakeTick = Time.time;
			
			if (gmWnd == null)
				gmWnd = LuaWin.create("lwGameMaster");
			else
				gmWnd.visible = !gmWnd.visible;
		}
		else if (Input.GetKeyDown(KeyCode.F5))
		{
			reloadCurWindow();
		}
		else if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			// Toggles between paused and normal speed, and UI input is enabled only while the game
			// runs.
			GameMain.gameSpeed = GameMain.gameSpeed > 0f ? 0f : 1f;
			GameMain.uiEnabled = GameMain.gameSpeed > 0f;
			Debug.LogWarning(GameMain.gameSpeed > 0f ? "Game Continue" : "Game Pause");
		}
		else if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			GameMain.gameSpeed = 1;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			GameMain.gameSpeed = 2;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			GameMain.gameSpeed = 3;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			GameMain.gameSpeed = 4;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha9))
		{
			GameMain.gameSpeed = 9;
		}
	}
	
	public void spawn(int id, int align)
	{
		Debug.LogWarning("this function was disabled now");
	}

	void OnEnable()
	{
	}
	
	void OnDisable()
	{	
	}

	[ContextMenu("dump abinfos")]
	public void dumpAbInfos()
	{
		// GameMain is set up before the bytes of abInfoAsset are parsed.
		GameMain.init(false, false);

		abInfoManager aim;
		if (abInfoManager.load(abInfoAsset.bytes, out aim))
		{
			Debug.Log("abInfos:\n" + aim.ToString(true));
		}
		else
		{
			Debug.LogWarning("can't load infos");
		}
	}

	public static bool parseError(string message)
	{
		// 处理luajit和xlua的错误
		Match m = Regex.Match(message, @".*(D:.*\.php).*on line\D*(\d+)", RegexOptions.IgnoreCase);
		if (m.Success)
		{
			luaErrorPath = m.Groups[1].Value;
			int.TryParse(m.Groups[2].Value, out luaErrorLine);
			return true;
		}

		m = Regex.Match(message, @"luajit: (D:.*\.lua):(\d+):", RegexOptions.IgnoreCase);
		if (m.Success)
		{
			luaErrorPath = m.Groups[1].Value;
			int.TryParse(m.Groups[2].Value, out luaErrorLine);
			return true;
		}

		// Uses the last chunk-name match in the message and builds the full path from
		// Application.dataPath and AB_SRC_DIR. An empty line group leaves luaErrorLine at 0.
		MatchCollection mc = Regex.Matches(message, @"\[string ""([a-zA-z0-9_/\.]+\.lua)""\]:(\d*):", RegexOptions.IgnoreCase);
		if (mc.Count > 0)
		{
			m = mc[mc.Count - 1];
			luaErrorPath = string.Format("{0}/{1}{2}", Application.dataPath, GameMain.AB_SRC_DIR, m.Groups[1].Value);
			int.TryParse(m.Groups[2].Value, out luaErrorLine);
			return true;
		}

		return false;
	}

	static string luaErrorPath;
	static int luaErrorLine;
	
	public static void HandleLog(string message, string stackTrace, LogType type)
	{
		if (string.IsNullOrEmpty(luaErrorPath) || isDebuged)
		{
			// Only errors and exceptions are parsed. The path and line are cleared right after
			// parseError runs.
			if (type == LogType.Error || type == LogType.Exception)
			{
				isDebuged = false;
				parseError(message);
				luaErrorPath = null;
				luaErrorLine = 0;
			}
		}
	}
	
	public static void debugLua()
	{
	}
}
