/*
 * Captures every Unity log message through the application log callback and lists them in an
 * on-screen draggable window, which a key press or a device shake toggles. HandleLog only records
 * entries and sets flags. Update runs once per frame and reacts to those flags by opening the
 * window or scrolling to the end. OnGUI draws the window on a fixed virtual canvas 600 units high,
 * scaled to the real screen. The callback is registered while the component is enabled and removed
 * when it is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace mitevex {
internal class SceneConsole : MonoBehaviour {
	protected const int margin = 5;
	
	protected class Log {
		public string message;
		public string stackTrace;
		public LogType type;
	}
	
	private Vector2 scrollPosition;
	protected bool visible;
	protected bool collapse;
	protected bool keepScrollEnd;
	
	// show popup when an error occurs
	protected bool hasError;

	/// <summary>
	/// Every LogType value has an entry, so the lookup in drawLogs finds a colour for any message.
	/// </summary>
	protected static readonly Dictionary<LogType, Color> logTypeColors = new Dictionary<LogType, Color>() {
		{ LogType.Assert, Color.white }, { LogType.Error, Color.red }, { LogType.Exception, Color.red }, { LogType.Log, Color.white }, { LogType.Warning, Color.yellow }
	};

	protected static readonly Dictionary<LogType, Color> logTypeBgColors = new Dictionary<LogType, Color>() {
		{ LogType.Assert, Color.black }, { LogType.Error, Color.white }, { LogType.Exception, Color.white }, { LogType.Log, Color.black }, { LogType.Warning, Color.black }
	};
	
	protected static readonly GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");
	protected static readonly GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");
	protected float INNER_WIDTH;
	protected float INNER_HEIGHT = 600;
	protected Rect windowRect;
	
	public KeyCode toggleKey = KeyCode.BackQuote;
	public bool shakeToOpen = true;
	public float shakeAcceleration = 3f;
	
	protected readonly List <Log> logs = new List<Log>();
	protected bool popupOnError = true;
	
	protected string windowTitle = "Console";
	protected readonly Rect titleBarRect = new Rect(0, 0, 10000, 20);

	private void Awake() {
		updateWindowRect();
	}
	
	protected float lastShakeTick;
	protected Log firstError;
	
	private void updateWindowRect(bool isVertical = false) {
		// Width keeps the screen's aspect ratio at the virtual height: a 1920x1080 screen gives
		// 1920/1080*600 ≈ 1066.7, and the window is inset by margin on each side to about
		// 1056.7x590.
		INNER_WIDTH = (float)Screen.width / Screen.height * INNER_HEIGHT;
		windowRect = new Rect( margin, margin, INNER_WIDTH - margin * 2, INNER_HEIGHT - margin * 2 );
	}
	
	private void OnEnable() {
		Application.RegisterLogCallback(HandleLog);
	}
	
	private void OnDisable() {
		Application.RegisterLogCallback(null);
	}
	private bool hasNewLog;
	
	private void Update() {
		// At most one action runs per frame, in priority order: key toggle, shake toggle, error
		// popup, then auto-scroll; flags still set after an early return are handled on a later
		// frame.
		if (Input.GetKeyDown(toggleKey) && !Input.GetKeyDown(KeyCode.LeftAlt)) {
			visible = !visible;
			return;
		}
		
		if (shakeToOpen) {
			// A shake toggles the window at most once every 3 seconds of game time.
			if (Input.acceleration.sqrMagnitude > shakeAcceleration && Time.time - lastShakeTick >= 3) {
				lastShakeTick = Time.time;
				visible = !visible;
				return;
			}
		}

		// Clearing hasError makes the popup fire once per batch of errors, so a window closed
		// afterwards stays closed until a new error arrives.
		if (hasError && popupOnError) {
			hasError = false;
			scrollEnd();
			visible = true;
			return;
		}
		
		if (hasNewLog && keepScrollEnd ) {
			hasNewLog = false;
			scrollEnd();
		}
	}

	private void OnGUI() {
		if (!visible) {
			return;
		}
		// Scales the virtual canvas up to the real screen; on 1920x1080 both factors are 1.8, so
		// windowRect stays in virtual units.
		GUI.matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.identity, new Vector3(Screen.width / INNER_WIDTH, Screen.height / INNER_HEIGHT, 1.0f));
 
		// The returned rect carries drag moves into the next frame.
		windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, windowTitle);
	}
	
	private void scrollEnd() {
		// The scroll view clamps infinity to its maximum offset, which shows the newest log.
		scrollPosition.y = float.PositiveInfinity;
	}

	private Texture2D MakeTex( int width, int height, Color col ) {
	    Color[] pix = new Color[width * height];
	    for(int i = 0; i < pix.Length; ++i) {
	        pix[i] = col;
	    }
	    Texture2D texX = new Texture2D(width, height);
	    texX.SetPixels(pix);
	    texX.Apply();
	    return texX;
	}

	private Texture2D MakeTexEx( int width, int height, Color textureColor, RectOffset border, Color bordercolor ) {
	    int boardW = width;
	    width += border.left;
	    width += border.right;
	    Color[] pix = new Color[width * (height + border.top + border.bottom)];
	    for(int i = 0; i < pix.Length; ++i) {
	    	if (i < border.bottom * width) {
	    		pix[i] = bordercolor;
	    	} else if (i >= border.bottom * width + height * width) {
	    		pix[i] = bordercolor;
	    	} else if (i % width < border.left) {
	    		pix[i] = bordercolor;
	    	} else if (i % width >= (border.left + boardW)) {
    			pix[i] = bordercolor;
    		} else {
	        	pix[i] = textureColor;
	        }
	    }
	    Texture2D texX = new Texture2D(width, height + border.top + border.bottom);
	    texX.SetPixels(pix);
	    texX.Apply();
	    return texX;		
	}
	
	// Main window for the console.
	protected GUIStyle gsAlterQuest = new GUIStyle();
	public virtual void ConsoleWindow(int windowID) {
		drawLogs();
		drawButtons();

		// Allow the window to be dragged by its title bar.
		GUI.DragWindow(titleBarRect);
	}
	
	protected void drawLogs() {
			scrollPosition = GUILayout.BeginScrollView(scrollPosition);
			
			// Iterate through the recorded logs.
			for (int i = 0; i < logs.Count; i++) {
				var log = logs[i];
				
				// Combine identical messages if collapse option is chosen.
				if (collapse) {
					// Only consecutive repeats are hidden: A, A, B, A draws A, B, A.
					var isPastStringEqueals = (i>0) && log.message == logs[i-1].message;
					if (isPastStringEqueals) {
						continue;
					}
				}

				// firstError is captured once, from the first error or exception drawn, and is not
				// changed afterwards.
				if (firstError == null) {
					if (log.type == LogType.Error || log.type == LogType.Exception) {
						firstError = log;
					}
				}
				
				GUI.contentColor = logTypeColors[log.type];
				GUILayout.Label(log.message);
			}
			GUILayout.EndScrollView();
	}
	
	protected void drawButtons() {
			GUI.contentColor = Color.white;
			
			GUILayout.BeginHorizontal();
				if (GUILayout.Button(clearLabel)) {
					clearLogs();
				}
		
				collapse = GUILayout.Toggle(collapse, collapseLabel, GUILayout.ExpandWidth(false));
				keepScrollEnd = GUILayout.Toggle(keepScrollEnd, "ScrEnd", GUILayout.ExpandWidth(false));
				popupOnError = GUILayout.Toggle(popupOnError, "Auto", GUILayout.ExpandWidth(false));
			GUILayout.EndHorizontal();
	}

	public void clearLogs() {
		// Clearing hasError also cancels a pending popup for errors that are being discarded.
		hasError = false;
		logs.Clear();
	}
	
	// Records a log from the log callback.
	private void HandleLog(string message, string stackTrace, LogType type) {
		// Only records the entry and sets flags; opening the window and scrolling are left to
		// Update.
		hasNewLog = true;
		if (type == LogType.Error || type == LogType.Exception) {
			hasError = true;
		}
		logs.Add(new Log() {
			message = message,
			stackTrace = stackTrace,
			type = type
		});
	}
}
}
