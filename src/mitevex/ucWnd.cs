/*
 * Wraps an NGUI UIPanel as a window whose lifecycle is forwarded to Lua through LuaWin.func and to
 * C# delegates that Lua registers. Awake finds the panel and indexes every descendant whose name
 * starts with an underscore into mArgs, so arg can return those controls by name. Start calls Lua
 * onCreate, then the registered onCreate callbacks, sets isCreated, then fires onShow. OnEnable
 * and OnDisable fire onShow with true or false. handleEvent appends closures to onShow and
 * onCreate that relay to onLua.
 */
using UnityEngine;
using System.Collections.Generic;
using mitevex;
using System;

namespace mitevex
{
    public class ucWnd : ucBase
    {
        [HideInInspector]
        public UIPanel inst;
        [HideInInspector]
        public bool enableUpdate = false;
        // true 代表资源有lua文件 false 代表资源没有lua文件
        public bool haveLuaFile = true;
        /// <summary>
        /// Maps underscore-prefixed child names to that child's ucBase component, or to its
        /// GameObject when it has none; collectArgs rebuilds it.
        /// </summary>
        Dictionary<string, UnityEngine.Object> mArgs = new Dictionary<string, UnityEngine.Object>();

	    public Dictionary<string, UnityEngine.Object> args {
	        get { return mArgs; }
	    }
	  
        // 与 UIPanel.depth相等!虽然面重复冗余,但是是入口编辑时的方便
        public int plane {
            get { return inst.depth; }
            // Keeps depth and sortingOrder both equal to the assigned value, for example plane = 5
            // sets both to 5, and skips each write when it already matches.
            set {
                if (inst.depth != value) {
                    inst.depth = value;
                }
                if (inst.sortingOrder != value) {
                    inst.sortingOrder = value;
                }
            }
        }

        public void Awake()
        {
            base.Awake();
            inst = initComponent<UIPanel>();
            // Collecting in Awake means the argument table is filled before Start calls the Lua
            // onCreate.
            collectArgs();
        }

        public void Start() {
			// With haveLuaFile false, every LuaWin call in Start, Update and OnDestroy is skipped,
			// but the C# delegates still run.
			if(haveLuaFile) { 
            	LuaWin.func("onCreate", this);
			}
            if (onCreate != null)
            {
                onCreate(gameObject);
            }

            isCreated = true;
            if (onShow != null)
            {
                onShow(gameObject, true);
            }
        }
         
        public void Update() {
			// Lua onUpdate runs only while enableUpdate is set and receives the frame's delta
			// time.
			if(haveLuaFile && enableUpdate) { 
            	LuaWin.func("onUpdate", this, Time.deltaTime);
			}
		}

        public void OnDestroy() {
			if(haveLuaFile) { 
            	LuaWin.func("onDestroy", this);
			}
            isCreated = false;
        }

        public object[] func(string funcName, params object[] args) {
            return LuaWin.func(funcName, this, args);
        }

        public UnityEngine.Object arg(string name) {
            UnityEngine.Object val;
            if (mArgs.TryGetValue(name, out val)) {
                return val;
            }
            // A missing name logs a warning and yields null rather than throwing.
            Debug.LogWarning("ucWnd "+gameObject.name+" has no argument: "+name);
            return null;
        }

        // 搜集以"_"字符开头的name
        // 原理,凡是需要lua层访问的控件对象,都设计成以_字符为以为的name
        public void collectArgs() {
            // Clearing first makes a repeat call rebuild the table instead of keeping stale
            // entries.
            mArgs.Clear();
            collectChildArgs(transform);
        }

        private void collectChildArgs(Transform parent) {
            for (int i = 0; i < parent.childCount; i++) {
                Transform t = parent.GetChild(i);
                // Duplicate names are only warned about, and the later child in depth-first order
                // overwrites the earlier entry.
                if (t.name[0] == '_') {
                    if (mArgs.ContainsKey(t.name)) {
                        Debug.LogWarning("Exist Argument Name: "+t.name);
                    }
                    ucBase uc = t.gameObject.GetComponent<ucBase>();
                    if (uc == null) {
                        mArgs[t.name] = t.gameObject;
                    } else {
                        mArgs[t.name] = uc;
                    }
                }
                // Recursion continues below every child whether or not it matched, so in
                // _list/_item both names are collected.
                collectChildArgs(t);
            }
        }

        public delegate void onShowDelegate(GameObject o, bool isShow);
        public delegate void onCreateDelegate(GameObject o);
        onShowDelegate onShow;
        onCreateDelegate onCreate;
        public bool isCreated = false;
        /// <summary>
        /// Re-fires onShow with true without any change in enabled state.
        /// </summary>
        public void updata() {
            if (onShow != null) {
                onShow(gameObject, true);
            }
        }
        public void OnEnable() { //触发lua的函数
            if (onShow != null) {
                onShow(gameObject, true);
            }
        }
        public void OnDisable() { //触发lua的函数
            if (onShow != null) {
                onShow(gameObject, false);
            }
            // Coroutines started on this component end when the window is disabled.
            StopAllCoroutines();
        }
       
        public ucBase finduc(string ucName)
        {
            Transform ts = utils.findChild(this.transform, ucName, true);
            if(ts != null)
            {
                return ts.GetComponent<ucBase>();
            }

            return null;
        }

        protected override bool handleEvent(int evt, object fnLua, object[] args) {
            if (evt == evtShow)
            {
                // Each registration adds another closure, so several Lua handlers stack and all
                // run; the handler gets isShow combined with the registered args.
                onShow += (GameObject o, bool isShow) =>
                {
                    this.onLua(o, fnLua, utils.appendArgs(isShow, args));
                };

                return true;
            }

            if (evt == evtCreate)
            {
                onCreate += (GameObject o) =>
                {
                    this.onLua(o, fnLua, args);
                };

                return true;
            }

            // Event ids other than show and create return false.
            return false;
        }
    }
}
