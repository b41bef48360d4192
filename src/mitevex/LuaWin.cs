/*
 * Creates NGUI windows and UI prefabs under the scene's UIRoot, links windows to Lua scripts
 * through LuaUnity, and converts points between world space and UIRoot local space. init stores
 * the folders that create, createUI and loadLua put in front of names, and can preset the UIRoot;
 * otherwise the UIRoot getter finds and caches it on first use. Creating a window instantiates the
 * prefab, sets up its ucWnd, loads the window's Lua file when it has one, and can hand the window
 * to a Lua callback. func then calls Lua functions named after the window.
 */
using System;
using LuaInterface;
using UnityEngine;
using utils = mitevex.utils;

namespace mitevex
{
    public static class LuaWin
    {
        /// <summary>
        /// Folder prefixes set by init; before init they are null, and string concatenation treats
        /// null as empty, so the paths become the bare names.
        /// </summary>
        static string mLuaWndDir;
        static string mLuaPrefabDir;
        static string mUIPrefabDir;
        private static UIRoot sUIRoot;
        private static UIScreenAdaptive sScreenadaptive;

        public static int ScrWidth
        {
            get
            {
                // Looked up lazily on the UIRoot object and cached.
                if (sScreenadaptive == null) sScreenadaptive = utils.tryComponent<UIScreenAdaptive>(UIRoot.gameObject);
                return sScreenadaptive.aspectRatioWidth;
            }
        }

        /// <summary>
        /// UI 逻辑屏幕高度，即 UIRoot.manualHeight。
        /// </summary>
        public static int ScrHeight
        {
            get
            {
                // sUIRoot is assigned by init or the UIRoot getter, which finds it here if neither ran.
                if (sUIRoot == null) sUIRoot = UIRoot.GetComponent<UIRoot>();
                return sUIRoot.manualHeight;
            }
        }

        public static float ScrRatio
        {
            get
            {
                // The cast keeps the fraction: a 1280 by 720 screen gives 1.777..., where integer
                // division would give 1.
                return (float)ScrWidth / ScrHeight;
            }
        }

        public static Transform UIRoot
        {
            get
            {
                if (sUIRoot != null) return sUIRoot.transform;
                // Searched only while sUIRoot is unset; the result is cached for later calls.
                sUIRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
                utils.assert(sUIRoot != null, "UIRoot NOT FOUND!");
                return sUIRoot.transform;
            }
        }

        public static void init(string luaWndDir, string luaPrefabDir, string uiPrefabDir)
        {
            init(luaWndDir, luaPrefabDir, uiPrefabDir, null);
        }

        public static void init(string luaWndDir, string luaPrefabDir, string uiPrefabDir, Transform uiRoot)
        {
            mLuaWndDir = luaWndDir;
            mLuaPrefabDir = luaPrefabDir;
            mUIPrefabDir = uiPrefabDir;
            // A null uiRoot leaves any cached UIRoot as it is.
            if (uiRoot != null) sUIRoot = uiRoot.GetComponent<UIRoot>();
        }

        /// <summary>
        /// 载入指定窗体的lua文件
        /// </summary>
        /// <param name="wndName"></param>
        /// <returns></returns>
        public static object[] loadLua(string wndName)
        {
            return LuaUnity.loadLua(mLuaWndDir + wndName + ".lua");
        }

        /// <summary>
        /// 调用窗体中的lua函数
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="wnd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static object[] func(string funcName, ucWnd wnd, params object[] args)
        {
            // Lua functions are looked up by window name, so a window named Bag with funcName
            // onShow calls Bag.onShow, with the window joined to the arguments by
            // utils.appendArgs.
            string s = wnd.name + "." + funcName;

            //销毁窗体时，可能lua函数不存在，不能使用assert来检查
            if (funcName == "onDestroy") return LuaUnity.callLuaIfExist(s, utils.appendArgs(wnd, args));
            return LuaUnity.callLua(s, utils.appendArgs(wnd, args));
        }
        /// <summary>
        /// 创建窗体
        /// </summary>
        /// <param name="wndName">窗体名称</param>
        /// <returns></returns>
        public static ucWnd create(string wndName)
        {
            return create(wndName, null);
        }

        public static ucWnd create(string wndName, object fnLua)
        {
            var wnd = _create(wndName, null);

            if (fnLua != null)
            {
                // fnLua must be a LuaFunction, or the cast throws; it is called with the new
                // window as its only argument, after the window's Lua file has been loaded.
                var fn = (LuaFunction)fnLua;
                fn.Call(new object[] { wnd });
            }

            return wnd;
        }

        //自动加载对应的lua文件(如果有)
        static ucWnd _create(string wndName, GameObject parent)
        {
            // create always passes null, so windows are placed under UIRoot.
            if (parent == null) parent = UIRoot.gameObject;
            GameObject go = LuaUnity.instancePrefab(mLuaPrefabDir + wndName, parent);
            ucWnd cWnd = utils.initComponent<ucWnd>(go.transform);
            // The scale is reset to one once the prefab sits under its parent.
            go.transform.localScale = Vector3.one;

            if (cWnd.haveLuaFile)
            {
                loadLua(wndName);
            }
            return cWnd;
        }

        public static gcObject createObjectWithPanel(string uiName, GameObject parent, int panelDepth)
        {
            return createUIWithPanel<gcObject>(uiName, parent, panelDepth);
        }

        public static ucBase createUIWithPanel(string uiName, GameObject parent, int panelDepth)
        {
            return createUIWithPanel<ucBase>(uiName, parent, panelDepth);
        }

        public static T createUIWithPanel<T>(string uiName, GameObject parent, int panelDepth) where T : Component
        {
            // Gets the UIPanel child named after the UI plus Panel, for example ShopPanel for
            // Shop, and gives it panelDepth as both depth and sorting order before the UI is
            // created inside it.
            UIPanel p = utils.tryChild<UIPanel>(parent.transform, uiName + "Panel");
            p.depth = panelDepth;
            p.sortingOrder = panelDepth;
            return createUI<T>(uiName, p.gameObject);
        }

        public static ucBase createUI(string uiName, GameObject parent)
        {
            return createUI<ucBase>(uiName, parent);
        }

        public static T createUI<T>(string uiName, GameObject parent) where T : Component
        {
            if (parent == null) parent = UIRoot.gameObject;
            // Uses the UI prefab folder and, unlike window creation, loads no Lua file.
            GameObject go = LuaUnity.instancePrefab(mUIPrefabDir + uiName, parent);
            T uc = utils.initComponent<T>(go.transform);
            go.transform.localScale = Vector3.one;

            return uc;
        }



        /// <summary>
        /// 获取点击(手指触摸)屏幕时所在的窗体坐标
        /// </summary>
        /// <returns></returns>
        public static Vector3 getTouchPos()
        {
            Vector3 pt = UICamera.lastTouchPosition;
            // The screen point goes to world space through the current UI camera, then into UIRoot
            // local space, the same space that world2win returns.
            pt = UICamera.currentCamera.ScreenToWorldPoint(pt);
            pt = UIRoot.InverseTransformPoint(pt);
            return pt;
        }

        public static Vector3 lastHitPos
        {
            get { return world2win(UICamera.lastWorldPosition); }
        }

        /// <summary>
        /// 转换屏幕坐标系，从世界坐标系->屏幕坐标系
        /// </summary>
        /// <param name="worldPos">世界坐标系的位置</param>
        /// <returns></returns>
        public static Vector3 world2win(Vector3 worldPos)
        {
            Vector3 pt = worldPos;
            pt = UIRoot.InverseTransformPoint(pt);
            return pt;
        }

        /// <summary>
        /// 转换屏幕坐标系，从屏幕坐标系->世界坐标系
        /// </summary>
        /// <param name="winPos"></param>
        /// <returns></returns>
        public static Vector3 win2world(Vector3 winPos)
        {
            Vector3 pt = winPos;
            pt = UIRoot.TransformPoint(pt);
            return pt;
        }

        public static Vector3 winpos(GameObject go)
        {
            return world2win(go.transform.position);
        }


        /// <summary>
        /// 使整个ucGO和它下面所有的层级都增加一个depth
        /// </summary>
        /// <param name="depth">增加的depth，负数则为减</param>
        public static void addDepthAll(GameObject go, int depth)
        {
            //遍历当前组件下所有的widget(包括未激活的)
            utils.iterateComponents<UIWidget>(go.transform, true, delegate(UIWidget widget, object value){
                // Shifts every widget by the same amount, so their order relative to each other
                // stays the same: depths 3 and 5 with depth -2 become 1 and 3.
                widget.depth += depth;
                return true;
            }, null);
        }
    }
}
