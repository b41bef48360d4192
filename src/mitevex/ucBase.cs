/*
 * Wraps a Unity GameObject so Lua code can move, size, find, clone, time and wire up UI objects
 * through flat properties and methods. Lua callbacks passed to addEvent are wrapped in closures
 * attached either to NGUI's UIEventListener or to this class's own drag delegates. The OnDrag* and
 * OnDragDrop* methods fire those delegates, and onLua or onLuaRet makes the actual Lua call,
 * handing over the sender's ucBase when it has one. Subclasses override widget to supply size and
 * pivot data, and override handleEvent to claim events before the built-in switch. Timers run as
 * coroutines on this component, so they only start while the object is active in the hierarchy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using LuaInterface;

namespace mitevex
{
    public class ucBase : MonoBehaviour
    {
		public delegate void DragStartDelegate(GameObject o);
		public delegate void DragEndDelegate(GameObject o, GameObject hoveredObject);
		public delegate void ObjectDelegate(GameObject go, GameObject obj);
		public delegate void VoidDelegate(GameObject go);

		/// <summary>
		/// Event ids shared with Lua; addEvent, clearEvent and sendEvent each accept only a subset
		/// of them.
		/// </summary>
		public const int evtClick = 0;
		public const int evtSubmit = 1;
		public const int evtDoubleClick = 2;
		public const int evtHover = 3;
		public const int evtPress = 4;
		public const int evtSelect = 5;
		public const int evtScroll = 6;
		public const int evtDrag = 7;
		public const int evtDrop = 8;
		public const int evtKey = 9;
		public const int evtChange = 10;
		public const int evtDragFinished = 11;
		public const int evtDragStarted = 12;
		public const int evtMomentumMove = 13;
		public const int evtStoppedMoving = 14;
		public const int evtShow = 15;
        public const int evtCreate = 16;
		public const int evtDragDropStart = 17;
		public const int evtDragDropRelease = 18;
		public const int evtDragEnd = 19;
		public const int evtDragStart = 20;
		public const int evtWrapContentItem = 21;
		
		/// <summary>
		/// Maps event ids to the method names sendEvent broadcasts; only evtClick is mapped, so
		/// sendEvent logs an error for every other id.
		/// </summary>
		public static Dictionary<int, string> eventNames = new Dictionary<int, string>() {
			{ evtClick, "OnClick" },
		};

		/// <summary>
		/// Name-to-child cache, filled only by collectChild and read first by getObj; created
		/// lazily through cachedNames.
		/// </summary>
		private Dictionary<string, GameObject> mCachedNames;
		[HideInInspector]
		public 	bool isAwaked = false;
		/// <summary>
		/// Fired by OnDragStart with this GameObject; addEvent(evtDragStart) appends Lua wrappers
		/// with +=.
		/// </summary>
		public  DragStartDelegate  onDragStart;
		public 	DragEndDelegate onDragEnd;
		public 	VoidDelegate onDragDropStart;
		public  ObjectDelegate onDragDropRelease;

		// implement uid
		public int uid { get{ return GetInstanceID (); } }

		#region rectangle
		public virtual float x {
			get{ return transform.localPosition.x; }
			set{ transform.localPosition = new Vector3 (value, transform.localPosition.y, 
				transform.localPosition.z); }
		}
		public virtual float y {
			get{ return transform.localPosition.y; }
			set{ transform.localPosition = new Vector3 (transform.localPosition.x, value, 
				transform.localPosition.z); }
		}
		/// <summary>
		/// When a subclass supplies a widget, size comes from the widget's pixel size; otherwise
		/// localScale stands in for it.
		/// </summary>
		public virtual float w {
			get {
				if (widget != null) {
					return widget.width;
				}
				return transform.localScale.x; 
			}
			set { 
				if (widget != null) {
					// The int cast truncates, so setting 10.7 stores 10.
					widget.width = (int)value; 
				} else {
					transform.localScale = new Vector3 (value, transform.localScale.y, transform.localScale.z); 
				}
			}
		}
		public virtual float h {
			get { 
				if (widget != null) {
					return widget.height;
				}
				return transform.localScale.y; 
			}
			set {				
				if (widget != null) {
					widget.height = (int)value; 
				} else {
					transform.localScale = new Vector3 (transform.localScale.x, value, transform.localScale.z); 
				}
			}
		}
		public virtual float rx { 
			get{ return transform.localEulerAngles.x; }
			set{ transform.localEulerAngles = new Vector3 (value, transform.localEulerAngles.y, 
				transform.localEulerAngles.z); }
		}
		public virtual float ry { 
			get{ return transform.localEulerAngles.y; }
			set{ transform.localEulerAngles = new Vector3 (transform.localEulerAngles.x, value, 
				transform.localEulerAngles.z); }
		}
		public virtual float rz { 
			get{ return transform.localEulerAngles.z; }
			set{ transform.localEulerAngles = new Vector3 (transform.localEulerAngles.x, transform.localEulerAngles.y,
				value); }
		}
		public Vector3 rotation { 
			get{ return transform.localEulerAngles; }
			set{ transform.localEulerAngles = value; }
		}
		public Vector3 scale {
			get{ return transform.localScale; }
			set{ transform.localScale = value; }
		}
		/// <summary>
		/// Reads only the y scale but writes the same value to all three axes, so a scale of
		/// (2,3,1) reads as 3 and becomes (3,3,3) after assigning 3.
		/// </summary>
		public float zoom { 
			get{ return transform.localScale.y; }
			set{ transform.localScale = new Vector3 (value, value, value); }
		}
		public int layer { 
			get { return gameObject.layer; }
			set { 
                // Logs an error with the current stack trace, then the old and new layers,
                // whenever an object named DragMap is given any layer other than 0; the change
                // still goes ahead.
                if (gameObject.name == "DragMap" && value != 0)
                {
                    Debug.LogError(string.Format("!!! DragMap LAYER !!! CallStack: {0}", Environment.StackTrace));
                    Debug.LogWarning(string.Format("Layer {0} => {1}", gameObject.layer, value));
                }
                // Applies the layer to the whole subtree through utils.setLayerAll, then to this
                // object itself.
                utils.setLayerAll (transform, value);
				gameObject.layer = value; 
			}
		}
		#endregion
		public Dictionary<string, GameObject> cachedNames { 
			get { 
				if (null == mCachedNames) {
					mCachedNames = new Dictionary<string, GameObject>();
				}
				return mCachedNames;				
			} 
		}
		public GameObject parentObj { get { return transform.parent.gameObject; } }
		/// <summary>
		/// Returns null and logs an error when the parent has no ucBase; callers must handle null.
		/// </summary>
		public ucBase parent { get { 
				Transform parentTransform = transform.parent;
				ucBase com = parentTransform.GetComponent<ucBase>();
				if (com == null) {
					Debug.LogError (string.Format("ucBase {0} its parent {1} not a ucBase!", name, parentTransform.name));
					return null;
				}
				return com;
			} 
			// Reparents through Transform.parent, which keeps the world position rather than the
			// local one.
			set { transform.parent = value.transform; }
		}
		public GameObject obj { get { return transform.gameObject; } }
		public string objName { get { return transform.gameObject.name; } }
		public Vector3 pos { get { return transform.localPosition; } set { transform.localPosition = value; } }

		public int childCount { get{ return transform.childCount; } }

		/// <summary>
		/// Must run before canDragDrop works, because it captures the optional ucDragDropItemCtrl
		/// only once here.
		/// </summary>
		public void Awake()
        {
			isAwaked = true;
			mDragDropCtrl = GetComponent<ucDragDropItemCtrl>();
		}
		#region naming
		/// <summary>
		/// Looks in the name cache first, then falls back to Transform.Find, which also accepts
		/// slash-separated paths such as "a/b".
		/// </summary>
		public GameObject getObj(string goName, bool showWarning=true) {
            Transform trans;
			// The second test uses Unity's object truth check, so a cached child that has been
			// destroyed is skipped and looked up again by Find; getObj never writes to the cache.
			if( this.cachedNames.ContainsKey(goName) && this.cachedNames[goName] ) {
				return this.cachedNames[goName];
			}

            trans = this.transform.Find(goName);
            if (trans == null) {
                if(showWarning) Debug.LogWarning ("gameobject not found in " + this.name + ", name: " + goName, this.gameObject);
                return null;
            }
            return trans.gameObject;
		}

		/// <summary>
		/// Returns null both when the child is missing and when it lacks a ucBase, and logs a
		/// warning in each case unless showWarning is false.
		/// </summary>
		public ucBase get(string goName, bool showWarning=true) {
			GameObject obj = getObj (goName, showWarning);
			if ( obj != null) {
				ucBase uc = obj.GetComponent<ucBase> ();
				if (uc != null) {
					return uc;
				} else {
					if(showWarning) Debug.LogWarning ("component ucBase not found in " + this.name + ", name: " + goName, obj);
				}
			}
			return null;
		}

        /// <summary>
        /// Looks up a direct child by position and returns its ucBase, or null with a warning when
        /// that child has none.
        /// </summary>
        public ucBase child(int index)
        {
			Transform child = transform.GetChild (index);
			if (child == null) {
				return null;
			}
			GameObject goObj = child.gameObject;


			if ( goObj != null) {
				ucBase uc = goObj.GetComponent<ucBase> ();
				if (uc != null) {
					return uc;
				} else {
					Debug.LogWarning ("component ucBase not found in index :" + index);
				}
			}
			return null;
		}

		[Obsolete("Use 'child' instead")]
		public ucBase getByIndex(int index) {
			return child (index);
		}

		/// <summary>
		/// Toggles only this object's own active flag, and calls SetActive only when the value
		/// actually changes.
		/// </summary>
		public bool visible { 
			get { return gameObject.activeSelf; } 
			set { 
				if (gameObject.activeSelf != value) {
					gameObject.SetActive(value);
				}
			} 
		}

		/// <summary>
		/// Can be false while visible is true, when an ancestor is inactive.
		/// </summary>
		public bool cansee { get { return gameObject.activeInHierarchy; } }

		/// <summary>
		/// Caches direct children only, keyed by name.
		/// </summary>
		public void collectChild() {
			GameObject obj = null;
			Transform t = transform;
			for (int i = 0; i < t.childCount; i++) {
				obj = t.GetChild (i).gameObject;
				// When children share a name, the later one overwrites the earlier, so getObj then
				// returns the last match.
				if (cachedNames.ContainsKey (obj.name)) {
					cachedNames [obj.name] = obj;
				} else {
					cachedNames.Add (obj.name, obj);
				}
			}
		}
		#endregion


        #region application functions


		/// <summary>
		/// Initializes the component by a component. If t is null, self is used.
		/// </summary>
		/// <returns>The component.</returns>
		/// <param name="t">T.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
        protected T initComponent<T>(Transform t) where T: Component
        {
            // A null transform means "look on this object itself"; a missing component is reported
            // through utils.assert.
            if (t == null) {
                t = gameObject.transform;
            }
            T c = t.GetComponent<T>();
            utils.assert(c != null, "should has a " + (typeof(T)).Name + " component in go: " + t.name);
            return c;
        }

		/// <summary>
		/// Initializes the component by a component. from self
		/// </summary>
		/// <returns>The component.</returns>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
        protected T initComponent<T>() where T: Component
        {
			return this.initComponent<T>(null);
        }

		/// <summary>
		/// Initializes a child in gameobject by name.
		/// </summary>
		/// <returns>The child.</returns>
		/// <param name="name">name.</param>
		/// <param name="t">The transform.</param>
        protected Transform initChild(string name, Transform t)
        {
            // Same null-means-self rule as initComponent, applied to a child name lookup.
            if (t == null) {
                t = gameObject.transform;
            }
            Transform f = t.Find(name);
            utils.assert(f != null, "should has a " + name + " gameobject in transform: " + t.name);
            return f;
        }

		public Component comp( string componentName ) {
			return this.gameObject.GetComponent(componentName);
		}

		/// <summary>
		/// When the component is absent, it is added by resolving the name with Type.GetType, so
		/// the name must be resolvable that way.
		/// </summary>
		public Component trycomp( string componentName ) {
			if (this.gameObject.GetComponent(componentName) == null) {
				return this.gameObject.AddComponent(Type.GetType(componentName));
			}
			else {
				return this.gameObject.GetComponent(componentName);
			}
		}

        protected Transform initChild(string name)
        {
			return this.initChild(name, null);
        }

        /// <summary>
        /// handle all kinds of event here
        /// </summary>
        /// <returns></returns>
        /// <param name="luaFunc">Lua func.</param>
		protected virtual bool handleEvent(int evt, object luaFunc, object[] args)
		{
			// Override hook for addEvent: returning true claims the event and skips the built-in
			// switch below.
			return false;
		}

		/// <summary>
		/// Calls a Lua function with the sender first, replaced by its ucBase when it has one,
		/// followed by args; any Lua return value is discarded.
		/// </summary>
		protected void onLua(GameObject from, object luaFunc, params object[] args)
		{
			LuaFunction func = (LuaFunction)luaFunc;
			ucBase uc = from.GetComponent<ucBase>();
			if (uc == null) {
				func.Call (utils.appendArgs (from, args));
			}
			else {
				func.Call( utils.appendArgs(uc, args) );
			}
		}     

		/// <summary>
		/// Same call as onLua but returns the first Lua return value, or null when there is none.
		/// </summary>
		protected object onLuaRet(GameObject from, object luaFunc, params object[] args)
		{
			// Returns null without calling Lua at all while this object's own active flag is off.
			if (! visible) {
				return null;
			}

			object[] parms;
			LuaFunction func = (LuaFunction)luaFunc;
			ucBase uc = from.GetComponent<ucBase>();
			if (uc == null) {
				parms = func.Call (utils.appendArgs (from, args));
			}
			else {
				parms = func.Call( utils.appendArgs(uc, args) );
			}

			if (parms != null && parms.Length > 0) {
				return parms[0];
			} else {
				return null;
			}
			
		}   

		/// <summary>
		/// Forwards to the onDragStart delegate with this GameObject; does nothing when no handler
		/// has been added.
		/// </summary>
		public void OnDragStart()
		{
			if (onDragStart != null) {
				onDragStart(gameObject);
			}
		}
	
		public void OnDragEnd() {
			if (null != onDragEnd) {
				// Passes UICamera.hoveredObject, which is the object under the pointer when the
				// drag ends.
				onDragEnd(gameObject, UICamera.hoveredObject);
			}
		}


		#endregion

		/// <summary>
		/// Only click and the two drag-drop events can be cleared. Clearing click nulls the whole
		/// UIEventListener onClick, including handlers that were added by other code.
		/// </summary>
		public void clearEvent(int evt) {
			switch (evt) {
			case evtClick:
				UIEventListener.Get(gameObject).onClick = null;
				break;
			case evtDragDropStart:
				onDragDropStart = null;
				break;
			case evtDragDropRelease:
				onDragDropRelease = null;
				break;
			default:
				Debug.LogError ("non supported event for clear: " + evt);
				break;
			}
		}

        public void addEvent(int evt, object fnLua) {
			this.addEvent (evt, fnLua, null);
        }

        /// <summary>
        /// clearEvent runs first, so handlers do not pile up. For events that clearEvent does not
        /// support, it logs an error and the new handler is still added.
        /// </summary>
        public void resetEvent(int evt, object fnLua) {
            clearEvent(evt);
			this.addEvent (evt, fnLua, null);
        }

        public void resetEvent(int evt, object fnLua, params object[] args)
        {
            clearEvent(evt);
            addEvent(evt, fnLua, args);
        }

		public void sendEvent(int evt) {
			sendEvent (evt, null);
		}

		/// <summary>
		/// Delivers through SendMessage to every script on this GameObject, passing the args array
		/// as a single parameter; a missing receiver is not an error.
		/// </summary>
		public void sendEvent(int evt, params object[] args) {
			if (!eventNames.ContainsKey(evt)) {
				Debug.LogError(this.gameObject.name + " - sendEvent evt not found: " + evt, this.gameObject);
				return;
			}
			gameObject.SendMessage (eventNames [evt], args, SendMessageOptions.DontRequireReceiver);
		}

		public void OnDragDropStart(GameObject dragging) {
			if (onDragDropStart != null) {
				onDragDropStart(dragging);
			}
		}

		public void OnDragDropRelease(GameObject dragging, GameObject target) {
			if (onDragDropRelease != null) {
				onDragDropRelease(dragging, target);
			}
		}

		/// <summary>
		/// Reads false and ignores writes when Awake found no ucDragDropItemCtrl on this object.
		/// </summary>
		public bool canDragDrop { 
			get {
				if (mDragDropCtrl != null) {
					return mDragDropCtrl.enabled;
				} else {
					return false;
				}
			}
			set {
				if (mDragDropCtrl != null) {
					mDragDropCtrl.enabled = value;
				}
			}
		}

		private ucDragDropItemCtrl mDragDropCtrl = null;
		/// <summary>
		/// Each call adds another closure with +=, so binding the same event twice makes Lua run
		/// twice per event. The closure captures fnLua and args, so they are reused for every
		/// firing.
		/// </summary>
		public void addEvent(int evt, object fnLua, params object[] args) {
			if (! handleEvent (evt, fnLua, args)) {
				switch (evt) {
				case ucBase.evtClick:
					// On a click with args {5}, Lua receives the clicked object (or its ucBase)
					// together with 5.
					UIEventListener.Get (this.gameObject).onClick += (GameObject o) => {
						this.onLua (o, fnLua, args);
					};
					break;
				case ucBase.evtPress:
					// The pressed flag is joined to the args, so Lua can tell press from release.
					UIEventListener.Get (this.gameObject).onPress += (GameObject o, bool pressed) => {
						this.onLua (o, fnLua, utils.appendArgs (pressed, args));
					};
					break;
				case ucBase.evtSubmit:
					UIEventListener.Get (this.gameObject).onSubmit += (GameObject o) => {
						this.onLua (o, fnLua, args);
					};
                    break;
				case ucBase.evtDrop:
					// The dropped object goes through utils.appendArgs unconverted, so Lua gets
					// the dragged GameObject rather than its ucBase.
					UIEventListener.Get(gameObject).onDrop += (GameObject o, GameObject draggedObject) => {
						this.onLua (o, fnLua, utils.appendArgs(draggedObject, args));
					};
					break;
				case evtDragStart:
					onDragStart += (GameObject o) => {
						this.onLua (o, fnLua, args);
					};
					break;
				case evtDrag:
					UIEventListener.Get(gameObject).onDrag += (GameObject o, Vector2 delta) => {
						this.onLua (o, fnLua, utils.appendArgs(delta, args));
					};
					break;
				case evtDragEnd:
					onDragEnd += (GameObject o, GameObject hoveredObject) => {
						// Uses this class's appendArgs, so a hovered object that has a ucBase
						// reaches Lua as that ucBase.
						this.onLua (o, fnLua, appendArgs(hoveredObject, args));
					};
					break;
				case evtDragDropStart:
					onDragDropStart += (GameObject dragging) => {
						// Goes through onLuaRet, so nothing reaches Lua while this object is
						// inactive, and the Lua return value is dropped.
						this.onLuaRet (dragging, fnLua, args);
					};
					break;
				case evtDragDropRelease:
					onDragDropRelease += (GameObject dragging, GameObject target) => {
						this.onLuaRet (dragging, fnLua, utils.appendArgs(target, args));
					};
					break;
				default:
					Debug.LogError (this + " - addEvent() has no event hanlded: " + evt);
					break;
				}
			}
		}


		/// <summary>
		/// convert gameobject obj to its ucbase control
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="arg1">Arg1.</param>
		/// <param name="argArray">Argument array.</param>
		public static object[] appendArgs(object arg1, object[] argArray) {
			// Replaces a GameObject that has a ucBase with that ucBase before delegating to
			// utils.appendArgs; all other values pass through unchanged.
			if (arg1 is GameObject) {
				ucBase c = ((GameObject)arg1).GetComponent<ucBase>();
				if (c != null) {
					arg1 = c;
				}
			}
			return utils.appendArgs (arg1, argArray);
		}

		/// <summary>
		/// Two-value form of the same GameObject-to-ucBase substitution, applied to each value
		/// separately.
		/// </summary>
		public static object[] appendArgs(object arg1, object arg2,object[] argArray) {
			ucBase c;
			if (arg1 is GameObject) {
				c = ((GameObject)arg1).GetComponent<ucBase>();
				if (c != null) {
					arg1 = c;
				}
			}
			if (arg2 is GameObject) {
				c = ((GameObject)arg2).GetComponent<ucBase>();
				if (c != null) {
					arg2 = c;
				}
			}
			return utils.appendArgs (arg1, arg2, argArray);
		}

		public static object[] appendArgs(object arg1, object arg2, object arg3, object[] argArray) {
			ucBase c;
			if (arg1 is GameObject) {
				c = ((GameObject)arg1).GetComponent<ucBase>();
				if (c != null) {
					arg1 = c;
				}
			}
			if (arg2 is GameObject) {
				c = ((GameObject)arg2).GetComponent<ucBase>();
				if (c != null) {
					arg2 = c;
				}
			}
			if (arg3 is GameObject) {
				c = ((GameObject)arg3).GetComponent<ucBase>();
				if (c != null) {
					arg3 = c;
				}
			}
			return utils.appendArgs (arg1, arg2, arg3, argArray);
		}



        #region lua api
        /// <summary>
        /// With no parent given, the copy is attached to this object's parent, so it becomes a
        /// sibling.
        /// </summary>
        public ucBase dup(string newName, GameObject parent = null) {
            if (parent == null) {
                parent = this.parentObj;
            }
            // NGUITools.AddChild instantiates a copy of this GameObject under the parent.
            GameObject o = NGUITools.AddChild(parent, gameObject);
            // A null name leaves the name that the instantiation gave the copy.
            if(newName != null)
                o.name = newName;
            ucBase uc = o.GetComponent<ucBase>();
            if(uc == null) {
                Debug.LogWarning ("component ucBase not found in " + o.name);
            }
            else {
                return uc;
            }
            return null;
        }

        public ucBase dup() {
			return dup (null, null);
        }

		/// <summary>
		/// Attaches a copy of addObj beneath this object and returns its ucBase, or null with a
		/// warning when the copy has none.
		/// </summary>
		public ucBase addGamObject(string newName, GameObject addObj) {
			GameObject o = NGUITools.AddChild(gameObject, addObj);
			if(newName != null)
				o.name = newName;
			ucBase uc = o.GetComponent<ucBase>();
			if(uc == null) {
				Debug.LogWarning ("component ucBase not found in " + o.name);
			}
			else {
				return uc;
			}
			return null;
		}
		public bool delObj(GameObject deletObj) {
			Destroy (deletObj);
			return true;
		}

        public void destroySelf() {
			Destroy (this.gameObject);
        }

		public void destroyAllChilds() {
			LuaUnity.destroyAllChilds(this.gameObject);
		}

        /// <summary>
        /// StartCoroutine is refused on inactive objects, so the call is skipped with a warning
        /// instead.
        /// </summary>
        public void regUpdate(float time, object fnLua) {
            if (this.gameObject.activeInHierarchy) {
                StartCoroutine(fnUpdate(time, fnLua));
            }else {
                Debug.LogWarning("ucBase:regUpdate() called, but object is not active, obj: " + this.gameObject.name);
            }
        }

		/// <summary>
		/// Calls Lua right away, then every updateTime seconds. The loop stops only when Lua's
		/// first return value is false; returning nothing keeps it running.
		/// </summary>
		public static IEnumerator fnUpdate(float updateTime, object fnLua) {
			while (true) {
				LuaFunction func = (LuaFunction)fnLua ;
				object[] r = func.Call (updateTime);
				if (r != null && r.Length > 0 && (bool)r [0] == false) {
					break;
				}
				yield return new WaitForSeconds (updateTime);
			}
		}

        #endregion


        public delegate bool boolDelegate(float deltaTime);
        /// <summary>
        /// Delegate variant of the Lua timer; unlike the Lua variant it starts nothing silently
        /// when the object is inactive.
        /// </summary>
        public void regUpdate(float time, boolDelegate cb)
        {
            // Warns when the interval is below 0.016 seconds, which is about one frame at 60 fps.
            if (time < 0.016f) {
                Debug.LogWarning("regUpdate() time must larger then 0.16sec, otherwise it maybe not correct in time operation.");
            }
            if (this.gameObject.activeInHierarchy) {
                StartCoroutine(fnUpdate(time, cb));
            }
        }

		/// <summary>
		/// Waits first, then calls cb, so the first call comes after one interval.
		/// </summary>
		public static IEnumerator fnUpdate(float updateTime, boolDelegate cb) {
			while (true) {
				yield return new WaitForSeconds (updateTime);			
				// Passes Time.deltaTime, which is the last frame's duration, not updateTime; the
				// loop stops as soon as cb returns false.
				if ( ! cb(Time.deltaTime)) {
					break;
				}
			}
		}

        /// <summary>
        /// One-shot timer: calls the Lua function once, with no arguments, after waitTime seconds,
        /// provided the object is active.
        /// </summary>
        public void regTick(float time, object fnLua)
        {
            if (this.gameObject.activeInHierarchy) {
                StartCoroutine(fnTick(time, fnLua));
            }
        }

        public static IEnumerator fnTick(float waitTime, object fnLua) {
			yield return new WaitForSeconds (waitTime);			
			LuaFunction func = (LuaFunction)fnLua ;
			func.Call ();
        }

		/// <summary>
		/// lang string funcions
		/// </summary>
		/// <returns>The str.</returns>
		/// <param name="strId">String identifier.</param>
        public delegate string langStrDelegate(int strId);
        /// <summary>
        /// Optional localization hook installed from outside; when it is unset, langStr falls back
        /// to the id itself.
        /// </summary>
        public static langStrDelegate sLangStrFunc;
        public static string langStr(int strId) {
            if (sLangStrFunc != null) {
                return sLangStrFunc(strId);
            }
            else {
                // For example, id 1024 yields "1024".
                return strId.ToString();
            }
        }

		#region rect props
		/// <summary>
		/// Base returns null; subclasses override it to give w, h, pivot and pivotPos a widget to
		/// work on.
		/// </summary>
		public virtual UIWidget widget
		{
			get{ return null; }
		}

		/// <summary>
		/// Exposes UIWidget.Pivot as its integer value; reads 0 and ignores writes when there is no
		/// widget.
		/// </summary>
		public int pivot {
			get {
				if (this.widget != null) {
					return (int)(this.widget.pivot);
				}
				return 0;
			}
			set {
				if (this.widget != null) {
					this.widget.pivot = (UIWidget.Pivot)value;
				}
			}
		}
		/// <summary>
		/// Returns the local point of the widget for the given pivot: corners give the four corner
		/// cases and midpoints of two corners give the four edge cases. Without a widget it returns
		/// Vector3.zero.
		/// </summary>
		public Vector3 pivotPos(int pv) {
			if (this.widget == null)  return Vector3.zero;
			// From the mapping below, index 0 is bottom-left, 1 top-left, 2 top-right and 3
			// bottom-right.
			Vector3[] corners = this.widget.localCorners;
			switch ((UIWidget.Pivot)pv) {
			case UIWidget.Pivot.TopLeft: return corners[1];
			// With corners[1] at (-50,20) and corners[2] at (50,20), Top yields (0,20).
			case UIWidget.Pivot.Top: return Vector3.Lerp(corners[1], corners[2], 0.5f);
			case UIWidget.Pivot.TopRight: return corners[2];
			case UIWidget.Pivot.Left: return Vector3.Lerp(corners[0], corners[1], 0.5f);
			case UIWidget.Pivot.Center: return this.widget.localCenter;
			case UIWidget.Pivot.Right: return Vector3.Lerp(corners[2], corners[3], 0.5f);
			case UIWidget.Pivot.BottomLeft: return corners[0];
			case UIWidget.Pivot.Bottom: return Vector3.Lerp(corners[0], corners[3], 0.5f);
			case UIWidget.Pivot.BottomRight: return corners[3];
			default:
				return this.widget.localCenter;
			}
		}
		#endregion
	}
}
