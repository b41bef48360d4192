/*
 * Drives an NGUI UIWrapContent inside a scroll view for Lua. Awake clones the first child until
 * there are enough recycled slots to fill the clip area plus two. setRange sets the inclusive
 * index bounds and repositions the view. curIndex, curIndexTo and visibleNum are derived from the
 * panel clip offset and size divided by itemSize. moveTo scrolls to an index clamped by calcIndex.
 * Lua callbacks registered in handleEvent get each item initialization, and updIndex, cleared
 * every Update, drops repeats within a frame.
 */
using UnityEngine;
using System.Collections;
using mitevex;

namespace mitevex
{
    public class ucWrapContent : ucBase
    {
        [HideInInspector]
        public UIWrapContent inst;
        private UIPanel mPanel;
        private UIScrollView mScrollView;
        private Vector3 orgPos;
        private Vector2 orgOffset;

        /// <summary>
        /// Maps a wrap slot index to the real index most recently sent to Lua for it in the current
        /// frame.
        /// </summary>
        Hashtable updIndex = new Hashtable();
        public int itemSize
        {
            get { return inst.itemSize; }
            set { inst.itemSize = value; }
        }
        public void Awake() {
            base.Awake();
            inst = initComponent<UIWrapContent>();
            mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            orgOffset = mPanel.clipOffset;
            mScrollView = mPanel.GetComponent<UIScrollView>();
            orgPos = mScrollView.transform.localPosition;
            float clipSize;
            Vector2 size = mPanel.GetViewSize();
            
            if (mScrollView != null && mScrollView.movement == UIScrollView.Movement.Horizontal) {
                clipSize = size.x;
            } else {
                clipSize = size.y;
            }
            // For a vertical clip height of 400 and itemSize 100 this gives 4 + 2 = 6 slots.
            int columns = (int)(clipSize / inst.itemSize) + 2 ;

            Transform t = inst.transform.GetChild(0);
            // Counting starts at the existing child count, so with one template child five clones
            // are added, named from the template plus 2 to 6; none are added when enough exist.
            for (int i = inst.transform.childCount; i < columns; i++) {
                GameObject go = NGUITools.AddChild(inst.gameObject, t.gameObject);
                go.name = string.Format("{0}{1}", t.gameObject.name, i + 1);
            }
            // Children are reordered by name, which is why the clones get numbered suffixes.
            inst.SortAlphabetically();
        }
        public void setRange(int min, int max) { // 无限制的滚动,但是通过校正而不是失去区间控制,所以有min,max的概念
            // Unchanged bounds only re-wrap and re-render, leaving the scroll position alone.
            if (inst.minIndex == min && inst.maxIndex == max) {
                render();
            } else {
                inst.minIndex = min;
                inst.maxIndex = max;
                inst.SortAlphabetically();
                // After the bounds change, the view jumps to the clamped position of the current
                // first index so it stays inside the new range.
                Vector3 pos = indexPos(curIndex);
                mScrollView.MoveRelative(pos - mScrollView.transform.localPosition);
                inst.WrapContent();
                inst.render();
            }
        }
        public void render() {
            inst.WrapContent();
            inst.render();
        }
        public int itemNum {
            get {
                // Both bounds zero is treated as never set; it only warns and still returns 1.
                if (inst.minIndex == 0 && inst.maxIndex == 0) {
                    Debug.LogWarning("ucWrapContent not setRange(), but use itemNum property!");
                }
                // The count is inclusive: min 0 and max 9 give 10.
                return inst.maxIndex - inst.minIndex + 1;
            }
        }
        public int curIndex { // 指的是index的开始,最左或最上的index
            get {
                // Vertical scrolling uses the negated y offset; with itemSize 100 and y = -250,
                // curIndex is 2 after truncation.
                if (mScrollView.canMoveHorizontally) {
                    return (int)(x / itemSize);
                } else {
                    return (int)(-y / itemSize);
                }
            }
        }
        public int curIndexTo {
            get {
                if (mScrollView.canMoveHorizontally) {
                    // Adds the viewport extent: x 250, width 400, itemSize 100 gives 6.
                    return (int)((x + width) / itemSize);
                } else {
                    return (int)((-y + height) / itemSize);
                }
            }
        }
        public int visibleNum { // 一屏幕中显示多少个item
            get {
                if (mScrollView.canMoveHorizontally) {
                    return (int)(width / itemSize);
                } else {
                    return (int)(height / itemSize);
                }
            }
        }
        public override float x {
            get { return mPanel.clipOffset.x; } // 离开原点的位置
        }
        public override float y {
            get { return mPanel.clipOffset.y; } // 离开原点的位置
        }
        public float width {
            get { return mPanel.width; }
        }
        public float height {
            get { return mPanel.height; }
        }
        public int calcIndex(int index) {
            if (inst.maxIndex > 0) {
                // With maxIndex 20 and visibleNum 5 the last start index is 15, so 18 becomes 15,
                // and -1 becomes minIndex. When maxIndex is not positive the index passes through
                // unchanged.
                int _maxIndex = inst.maxIndex - visibleNum;
                if (_maxIndex < 0) {
                    return 0;
                }
                if (index > _maxIndex) {
                    return _maxIndex;
                } else if (index < inst.minIndex) {
                    return inst.minIndex;
                } else {
                    return index;
                }
            } else {
                return index;
            }
        }
        public Vector3 indexPos(int index) { // 绝对定位
            Vector3 pos = mScrollView.transform.localPosition; // 这里相对，实际应该是绝对定位到可是第一个，根据 滚动区的rect进行位置定位
            index = calcIndex(index);
            if (mScrollView.canMoveHorizontally) {
                // Index 3 with itemSize 100 gives x = -300 horizontally or y = 300 vertically, and
                // the other axis keeps its current value.
                pos.x = -itemSize * index;
            } else {
                pos.y = itemSize * index;
            }
            return pos;
        }
        public bool moveTo(int index, bool useSpring = true) { // 绝对定位
            Vector3 pos = indexPos(index);
            if (useSpring) {
                // The spring animates toward the target with strength 10. Otherwise any running
                // spring is stopped and the view jumps by the position delta. The method returns
                // true in both cases.
                SpringPanel.Begin(mScrollView.gameObject, pos, 10);
            } else {
                SpringPanel.Stop(mScrollView.gameObject);
                mScrollView.MoveRelative(pos - mScrollView.transform.localPosition);
            }
            return true;
        }
        void Update() {
            // Clearing every frame limits the duplicate check to calls within one frame.
            updIndex.Clear();
        }
        protected override bool handleEvent(int evt, object fnLua, object[] args) { // 优化,一个item，可能翻页时,onInitializeItem会调用两次,所以用updIndex优化
            if (evt == evtWrapContentItem) {
                inst.onInitializeItem += (GameObject go, int wrapIndex, int realIndex) => {
                    // Keeps each slot's last realIndex, so only a repeat of the same slot and
                    // realIndex in one frame is skipped.
                    if (!Equals(updIndex[wrapIndex], realIndex)) {
                        updIndex[wrapIndex] = realIndex;
                        this.onLua(go, fnLua, utils.appendArgs(wrapIndex, realIndex, args));
                    }
                };
                return true;
            }
            // Event ids other than item initialization return false.
            return false;
        }
    }
}
