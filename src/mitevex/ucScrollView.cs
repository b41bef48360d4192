/*
 * Manages an NGUI scroll view whose items are clones of a hidden "template" child, placed under a
 * "UIGrid" child, plus a "selection" marker that is reparented onto the selected item. Awake must
 * run first, because it caches the scroll view, panel, grid and template that the other members
 * use. Adding an item wires click and drag handlers onto it. A click resolves to a grid index and
 * passes through onSelect, which updates value, moves the marker and fires onSelectFunc, where
 * handleEvent chains Lua handlers. The position and size properties read and write the panel's
 * clip region and clip offset.
 */
using LuaInterface;
using UnityEngine;

namespace mitevex
{
    public class ucScrollView : ucBase
    {
        [HideInInspector] public UIScrollView inst;
        public bool enableSelection = true;
        public bool enableDragDrop = false;
        /// <summary>
        /// When bRenameChid is set, addItem renames the item's child found under sRenameChid to
        /// that name plus the item's serial, so each clone's child gets its own name.
        /// </summary>
        public bool bRenameChid = false;
        public string sRenameChid = string.Empty;
        [HideInInspector] public ucGrid grid;
        [HideInInspector] public ucBase template;
        /// <summary>
        /// The marker is parented to the selected item. Before its item is destroyed, delItem moves
        /// it back under this view.
        /// </summary>
        [HideInInspector] public GameObject selection;
        [HideInInspector] public UIPanel panel;
        [HideInInspector] UICenterOnChild mCenterOnChild;
        UIWrapContent mWrapContent;
        // Getters and Setters
        public float px {
            // Each setter rebuilds the whole Vector4, because baseClipRegion returns a struct copy
            // and changing one component of that copy would not update the panel. x and y are the
            // region's centre, and z and w are its width and height.
            get { return panel.baseClipRegion.x; }
            set { panel.baseClipRegion = new Vector4(value, panel.baseClipRegion.y, panel.baseClipRegion.z, panel.baseClipRegion.w); }
        }
        public float py {
            get { return panel.baseClipRegion.y; }
            set { panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, value, panel.baseClipRegion.z, panel.baseClipRegion.w); }
        }
        public float pw {
            get { return panel.baseClipRegion.z; }
            set { panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, panel.baseClipRegion.y, value, panel.baseClipRegion.w); }
        }
        public float ph {
            get { return panel.baseClipRegion.w; }
            set { panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, panel.baseClipRegion.y, panel.baseClipRegion.z, value); }
        }
        // The view's size is its clip region's (ucList lays the scroll bar out by w and h).
        public override float w { get { return pw; } set { pw = value; } }
        public override float h { get { return ph; } set { ph = value; } }
        public Vector4 baseClipRegion {
            get { return panel.baseClipRegion; }
            set { panel.baseClipRegion = value; }
        }

        public float offsetX {
            // The clip offset shifts the visible region without moving the panel's transform.
            // wrapTo sets offsetX.
            get { return panel.clipOffset.x; }
            set { panel.clipOffset = new Vector2(value, panel.clipOffset.y); }
        }
        public float offsetY {
            get { return panel.clipOffset.y; }
            set { panel.clipOffset = new Vector2(panel.clipOffset.x, value); }
        }
        public Vector2 offset {
            get { return panel.clipOffset; }
            set { panel.clipOffset = value; }
        }

        /// <summary>
        /// Setting true adds a UICenterOnChild to the grid if none is cached, as Awake caches the
        /// grid's one.
        /// </summary>
        public bool centerOnChild {
            get { 
                // With no cached component, centering counts as off.
                if (mCenterOnChild == null)
                    return false;
                return mCenterOnChild.enabled;
            }
            set {
                if (mCenterOnChild == null)
                {
                    // This also runs when setting false with nothing cached, so a component is
                    // obtained and then left disabled.
                    mCenterOnChild = utils.tryComponent<UICenterOnChild>(grid.gameObject);
                }
                if (mCenterOnChild.enabled != value) // avoid NGUI saying useless log
                    mCenterOnChild.enabled = value;
            }
        }

        /// <summary>
        /// The zero-based grid index of the selected item, or -1 when nothing is selected. Lua
        /// handlers receive it plus one.
        /// </summary>
        [HideInInspector] public int value = -1;
        /// <summary>
        /// Used only to name clones. It starts at 1 and is never decreased, so names stay distinct
        /// after deletions.
        /// </summary>
        int itemSerial = 1;

        public void Awake()
        {
            // Base setup runs first. The grid is fetched before the template because the template
            // is then handed to the grid, and the centering component is cached last from the
            // grid.
            base.Awake();
            inst = this.initComponent<UIScrollView>();
            panel = this.initComponent<UIPanel>();
            grid = utils.tryComponent<ucGrid>(initChild("UIGrid").gameObject);
            Transform tranSelection = transform.Find("selection");
            if (enableSelection)
            {
                // If enableSelection is false, the marker may be missing and selection stays null.
                // Code that touches selection either checks enableSelection or checks for null.
                utils.assert(tranSelection != null, "should has a selection gameobject in go: " + gameObject.name);
            }
            if (tranSelection != null)
            {
                selection = tranSelection.gameObject;
                selection.SetActive(false); // because it has a download script
            }
            template = this.initComponent<ucBase>(initChild("template"));
            // The template stays in the hierarchy as the source for clones. addItem activates each
            // clone explicitly.
            template.visible = false; // because it has a download script
            grid.template = template.transform; // a common template to all items
            mCenterOnChild = grid.GetComponent<UICenterOnChild>();

        }
        /// <summary>
        /// Turning endless mode on sets up a UIWrapContent on the grid, using the grid's cell width
        /// as the item size. Turning it off only disables the cached component, which stops the
        /// auto scroll in Update and makes getWrapContentEnabled return false.
        /// </summary>
        public void enableEndless(bool b)
        {
            if (b)
            {
                mWrapContent = utils.tryComponent<UIWrapContent>(grid.gameObject);
                mWrapContent.SortBasedOnScrollMovement();
                mWrapContent.itemSize = (int)grid.inst.cellWidth;
                mWrapContent.cullContent = true;
                mWrapContent.enabled = true; // because UIWrapContent will set cullContent to false if enabled is false
            } else
            {
                if (mWrapContent != null)
                {
                    mWrapContent.enabled = false;
                }
            }
        }
        [HideInInspector] public bool direction = false;
        void Update()
        {
            // While endless mode is on and the view is active, the content scrolls every frame by
            // the frame time. At 60 fps each call passes about 0.0167, or -0.0167 when direction
            // is true.
            if (mWrapContent != null && mWrapContent.enabled && this.gameObject.activeInHierarchy)
            {
                float dx = Time.deltaTime;
                if (direction)
                    dx *= -1;
                inst.Scroll(dx);
            }
        }
        /// <summary>
        /// Maps any clicked object inside an item back to a transform whose grid index is then
        /// selected. A direct child of the grid is used as is.
        /// </summary>
        void onClickItem(GameObject go)
        {
            Transform t;
            if (go.transform.parent == grid.transform)
            {
                t = go.transform; // current go has no ucScrollItem, get its parent
            }
            else
            {
                // The search starts at the parent, so the clicked object's own UIDragScrollView is
                // skipped and an ancestor's is found.
                UIDragScrollView ucItem = NGUITools.FindInParents<UIDragScrollView>(go.transform.parent);
                utils.assert(ucItem != null, "couldn't find UIDragScrollView item when click item: " + go.name);
                t = ucItem.transform;
            }
            onSelect(grid.inst.GetIndex(t));
        }
        public void select(int index)
        {
            onSelect(index, null);
        }
        void onSelect(int index)
        {
            onSelect(index, null);
        }
        void onSelect(int index, Transform t)
        {
            // With no transform given, the index is looked up. A negative index or a missing child
            // clears the selection instead.
            if (t == null)
            {
                t = index >= 0 ? grid.inst.GetChild(index) : null;
            }
            if (t != null)
            {
                value = index;
                if (enableSelection)
                {
                    // The marker becomes a child of the item at its origin, so it follows the item
                    // when the grid lays out or scrolls.
                    selection.transform.parent = t;
                    selection.transform.localPosition = Vector3.zero;
                    selection.SetActive(true);
                    // onSelectFunc fires only when selection is enabled. With selection disabled,
                    // value changes silently.
                    triggerSelect(t.gameObject, index);
                }
            }
            else
            {
                // Clearing the selection hides the marker but does not fire onSelectFunc.
                value = -1;
                if (enableSelection)
                {
                    selection.SetActive(false);
                }
            }
        }
        public delegate void SelectDelegate(GameObject o, int index);
        public SelectDelegate onSelectFunc;
        // functions
        public void reposition()
        {
            // Both versions reset the scroll position first. This one only flags the grid to lay
            // out later, while repositionNow lays it out in the same call.
            inst.ResetPosition();
            grid.inst.repositionNow = true;
        }
        public void repositionNow()
        {
            inst.ResetPosition();
            grid.inst.Reposition();
        }
        public void updatePos()
        {
            inst.UpdatePosition();
        }
        public ucBase addItem()
        {
            // Clones the shared template.
            return addItem(template.GetComponent<ucBase>());
        }
        public ucBase addItem(ucBase uc)
        {
            GameObject go = addItem(uc.gameObject);
            return go.GetComponent<ucBase>();
        }
        /// <summary>
        /// After each add the list is repositioned, and the first item added while no selection is
        /// shown becomes selected at its own index.
        /// </summary>
        GameObject addItem(GameObject template)
        {
            // AddChild parents the clone under the grid. The third item ever added is named
            // "Item3", even if earlier items were deleted.
            GameObject go = NGUITools.AddChild(grid.gameObject, template);
            go.name = "Item" + itemSerial;
            go.SetActive(true);
            addScrollViewEventsOnItem(go.transform);
            if (bRenameChid && go.transform.FindChild(sRenameChid))
            {
                GameObject goChild = go.transform.FindChild(sRenameChid).gameObject;
                goChild.name = sRenameChid + itemSerial;
            }
            itemSerial++;
            reposition();
            // An inactive marker means nothing is selected, so the first item added then,
            // including after the selection was cleared, selects itself.
            if (enableSelection && !selection.activeSelf) // default select first one
            {
                onSelect(grid.inst.GetIndex(go.transform), go.transform);
            }
            return go;
        }
        /// <summary>
        /// Walks the item and all its descendants. Each object with a BoxCollider gets a click
        /// listener, a UIDragScrollView bound to this view and, when enabled, a UIDragDropItem. An
        /// existing UIDragScrollView keeps its own scrollView.
        /// </summary>
        void addScrollViewEventsOnItem(Transform t)
        {
            if (t.GetComponent<BoxCollider>() != null)
            {
                UIEventListener.Get(t.gameObject).onClick += onClickItem;
                if (t.gameObject.GetComponent<UIDragScrollView>() == null)
                {
                    UIDragScrollView uiDrag = t.gameObject.AddComponent<UIDragScrollView>();
                    uiDrag.scrollView = this.inst;
                }
                if (enableDragDrop)
                {
                    t.gameObject.AddComponent<UIDragDropItem>();
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                addScrollViewEventsOnItem(t.GetChild(i));
            }
        }
        public bool delItem(ucBase uc)
        {
            return delItem(uc.gameObject);
        }
        public bool delItem(GameObject go)
        {
            // The index is read before destruction, while the item is still in the grid.
            bool deleteSelection = selection != null && selection.transform.parent.gameObject == go;
            int index = grid.inst.GetIndex(go.transform);
            if (deleteSelection)
            {
                // Moving the marker out first keeps DestroyImmediate from destroying it along with
                // the item.
                selection.transform.parent = transform;
                selection.transform.localPosition = Vector3.zero;
            }
            MonoBehaviour.DestroyImmediate(go);
            if (deleteSelection)
            {
                // Clamps the selection to the remaining items. With 5 items and index 4 selected,
                // deleting it leaves 4 items, so value becomes 3 and the new last item is
                // selected. Deleting index 1 keeps value 1, selecting the next item. Deleting the
                // only item gives -1 and clears the selection.
                if (value >= itemNum)
                {
                    value--;
                }
                onSelect(value);
            }
            else if (index >= 0 && index < value)
            {
                // Deleting index 1 while index 3 is selected changes value to 2.
                value--; // the selected item moved up one place
            }
            reposition();
            return true;
        }
        public bool delItem(int index)
        {
            // Invalid indexes return false and change nothing.
            if (index < 0)
                return false;
            Transform t = grid.inst.GetChild(index);
            if (t != null)
            {
                return delItem(t.gameObject);
            }
            return false;
        }
        public bool delItem()
        {
            // Deletes the selected item. Returns false when nothing is selected.
            return delItem(value);
        }
        public ucBase getItem(int index)
        {
            Transform t = grid.inst.GetChild(index);
            if (t != null)
            {
                return t.gameObject.GetComponent<ucBase>();
            }
            // An invalid index logs a warning and returns null.
            UnityEngine.Debug.LogWarning("getItem invalid index: " + index + " in gameobject: " + base.name);
            return null;
        }
        public int itemNum {
            // The grid's child list is built on each call and may differ from itemTotalNum, which
            // counts every child transform, including those hidden by reshow.
            get { return grid.inst.GetChildList().Count; } // too slow
        }
        public int itemTotalNum {
            get { return grid.transform.childCount; }
        }
        public int getIndex(ucBase uc)
        {
            return grid.inst.GetIndex(uc.transform);
        }
        public int getShowIndex(int dataIndex)
        {
            return grid.getShowIndex(dataIndex);
        }
        /// <summary>
        /// Shows exactly nItems items, reusing existing children and never destroying any. With 3
        /// children and nItems 5, all 3 stay shown and 2 are added, and fn gets 4 and 5 as
        /// one-based data indexes. Reused items get no callback. fnLua must be a LuaFunction or the
        /// cast throws.
        /// </summary>
        public void reshow(int nItems, object fnLua = null)
        {
            LuaFunction fn;
            if (fnLua != null)
            {
                fn = (LuaFunction)fnLua;
            } else {
                fn = null;
            }

            int cur = itemTotalNum;
            for (int i = 0; i < cur; i++)
            {
                grid.transform.GetChild(i).gameObject.SetActive(i<nItems);
            }
            if (cur < nItems)
            {
                int dataIndex = cur+1;
                for (int i = 0, nAdd = nItems - cur; i < nAdd; i++)
                {
                    ucBase uc = addItem();
                    if (fn!=null)
                        fn.Call(dataIndex, uc);
                    dataIndex++;
                }
            }
            reposition();
        }
        public SpringPanel mSpring {
            // Each read calls tryComponent again.
            get { return utils.tryComponent<SpringPanel>(this.gameObject); }
        }
        public bool wrapTo(int index)
        {
            // With cellWidth 100 and index 3, the clip offset becomes 300 and the view's x becomes
            // -300. The grid is also reset to its origin.
            offsetX =  grid.inst.cellWidth * index;
            x = -offsetX;
            grid.transform.localPosition = Vector3.zero;
            return true;
        }
        public bool moveTo(int index, bool useSpring=true)
        {
            // While the user is dragging, the move is refused with a warning and false is
            // returned.
            if (!inst.isDragging)
            {
                Vector3 targetObjAnchorPos;
                UIDragCamera uiDragCamera = null;
                Transform t = grid.inst.GetChild(index); // you must wait a while to call moveTo if use downloaded items
                if (t != null)
                {
                    uiDragCamera = t.GetComponent<UIDragCamera>();
                }
                // Items carrying a UIDragCamera move the dragged camera. Otherwise the scroll view
                // itself moves. If the index has no child, the scroll view branch is used.
                if (uiDragCamera != null)
                {
                    if (inst.canMoveHorizontally)
                    {
                        // The camera moves opposite to the panel. With cellWidth 100 and index 2,
                        // the camera goes to x 200, keeping its y and z.
                        targetObjAnchorPos = new Vector3(grid.inst.cellWidth*index, inst.transform.localPosition.y, inst.transform.localPosition.z);
                    } else
                    {
                        targetObjAnchorPos = new Vector3(inst.transform.localPosition.x, -grid.inst.cellHeight * index, inst.transform.localPosition.z);
                    }
                    if (useSpring)
                    {
                        SpringPanel.Begin(uiDragCamera.draggableCamera.camera.gameObject, targetObjAnchorPos, 10f);
                    } else
                    {
                        uiDragCamera.draggableCamera.camera.transform.localPosition = targetObjAnchorPos;
                    }
                    
                }
                else
                {
                    // The panel moves by whole cells. With cellWidth 100 and index 2 it targets
                    // (-200, 0, 0). Vertically, with cellHeight 80 and index 2, it targets (0,
                    // 160, 0). The spring strength is 10.
                    if (inst.canMoveHorizontally)
                    {
                        targetObjAnchorPos = new Vector3(-grid.inst.cellWidth * index, 0f, 0f);
                    }
                    else
                    {
                        targetObjAnchorPos = new Vector3(0f, grid.inst.cellHeight * index, 0f);
                    }
                    if (useSpring)
                    {
                        SpringPanel.Begin(inst.gameObject, targetObjAnchorPos, 10f);
                    }
                    else
                    {
                        // Without the spring, it moves by the distance to the target, as
                        // ucWrapContent.moveTo does.
                        inst.MoveRelative(targetObjAnchorPos - inst.transform.localPosition);
                    }
                }
                return true;
            } else
            {
                UnityEngine.Debug.LogWarning("moveTo getItem failed. index: " + index);
            }
            return false;
        }
        public bool getWrapContentEnabled()
        {
            // Also false when endless mode was never enabled.
            if (mWrapContent == null)
            {
                return false;
            }
            return mWrapContent.enabled;
        }
        public void triggerSelect(GameObject go, int index)
        {
            if (onSelectFunc != null)
            {
                onSelectFunc.Invoke(go, index);
            }
        }
        protected override bool handleEvent(int evt, object fnLua, object[] args)
        {
            // Each call adds one more delegate, so registering an event twice calls its Lua
            // handler twice. Any other event code returns false.
            switch (evt)
            {
                case evtDragFinished: // dragFinish
                    inst.onDragFinished += delegate () {
                        onLua(gameObject, fnLua, args);
                    };
                    return true;
                case evtDragStarted: // dragStart
                    inst.onDragStarted += delegate () {
                        onLua(gameObject, fnLua, args);
                    };
                    return true;
                case evtMomentumMove: // momentumMove
                    inst.onMomentumMove += delegate () {
                        onLua(gameObject, fnLua, args);
                    };
                    return true;
                case evtStoppedMoving: // stop
                    inst.onStoppedMoving += delegate () {
                        onLua(gameObject, fnLua, args);
                    };
                    return true;
                case evtSelect: // select
                    onSelectFunc += delegate (GameObject selectObj, int index) {
                        // The zero-based grid index reaches Lua as one-based, so the first item
                        // reports 1.
                        onLua(selectObj, fnLua, utils.appendArgs(index + 1, args)); // +1, remove cs zero
                    };
                    return true;
            }
            return false;
        }
    }
}
