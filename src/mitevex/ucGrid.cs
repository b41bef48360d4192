/*
 * Manages an NGUI grid whose rows are clones of a template transform. ResetAllItems rebuilds the
 * children from scratch. reshow grows the list or hides rows to match a count, and calls a Lua
 * function for each new row. addItem clones one or more rows, and reset makes UIGrid lay them out
 * again. The index helpers map between transform order and the grid's own child list, or report
 * the child centred by UICenterOnChild.
 */
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

namespace mitevex
{
	public class ucGrid : ucBase
	{
		[HideInInspector]
		public UIGrid inst;
		public Transform template;
		bool templateInited = false;
		public float cellWidth
		{
			get { return inst.cellWidth; }
			// The cast drops the fraction, so 12.7 is stored as 12. The same holds for itemHeight.
			set { inst.cellWidth = (int)value; }
		}
		public float itemHeight                                                    
		{
			get { return inst.cellHeight; }
			set { inst.cellHeight = (int)value; }
		}
		public UICenterOnChild mCenterOnChild;

		public int resetItemNum = 0;
		public string resetItemName = "item";

		int itemSerial = 1;
		public void Awake()
		{
			base.Awake();
			inst = initComponent<UIGrid>();
			// mCenterOnChild is overwritten only when the component exists; otherwise the
			// inspector value is kept.
			if(this.transform.GetComponent<UICenterOnChild>() != null)
			{
				mCenterOnChild = this.transform.GetComponent<UICenterOnChild>();
			}
		}

		[ContextMenu("ResetAllItems")]
		public void ResetAllItems()
		{
			ResetAllItems(resetItemNum);
		}

		public void ResetAllItems(int num)
		{
			// inst is fetched here in case Awake has not set it yet.
			if(inst == null)
			{
				inst = initComponent<UIGrid>();
			}

			if(template == null)
			{
				Debug.LogWarning("must assign template item first!");
				return;
			}

			if(string.IsNullOrEmpty(resetItemName))
			{
				resetItemName = template.name;
			}

			int count = 0;
			// Children are gathered first and destroyed afterwards, so the transform enumeration
			// is not changed while it runs.
			Transform[] removedTrans = new Transform[this.transform.childCount];
			foreach(Transform child in this.transform)
			{
				if(child.GetInstanceID() != template.GetInstanceID())
				{
					removedTrans[count++] = child;
				}
			}
			for(int i = 0;i < count;i++)
			{
				DestroyImmediate(removedTrans[i].gameObject);
			}

			int beginIndex = 0;
			// A template that is a child of this grid is renamed and counts as the first item.
			// With num 3 and name "item", the template becomes item01 and clones item02 and
			// item03; otherwise the clones are item01 to item03. The d2 format pads to two digits,
			// so 12 stays "12" and 100 stays "100".
			if(template.parent == transform)
			{
				template.name = string.Format("{0}{1:d2}", resetItemName, beginIndex+1);
				beginIndex = 1;
			}
			for(int i = beginIndex;i < num;i++)
			{
				GameObject go = NGUITools.AddChild(this.gameObject, template.gameObject);
				go.name = string.Format("{0}{1:d2}", resetItemName, i+1);
			}
			reset();
		}

		public void reshow(int nItems, object fnLua = null)
		{
			LuaFunction func;
			if(fnLua != null)
			{
				func = (LuaFunction)fnLua;
			}
			else
			{
				func = null;
			}
			// n0 counts every transform child, inactive ones and the template included.
			int n0 = itemTotalNum;
			// The template is passed to the Lua function as index 1, only once per component, and
			// only when it is the first child.
			if(!templateInited && nItems > 0 && transform.childCount>0 && template!=null && transform.GetChild(0)==template)
			{
				if(func!=null)
				{
					ucBase b = utils.initComponent<ucBase>(template);
					templateInited = true;
					func.Call(1, b);
				}
			}
			// Children at positions below nItems are shown and the rest hidden. With 3 children
			// and nItems 2, the third is hidden.
			for(int i = 0; i < n0; i++)
			{
				base.transform.GetChild(i).gameObject.SetActive(i < nItems);
			}
			if(n0 < nItems)
			{
				// New rows continue the 1-based numbering. With 3 children and nItems 5, two
				// clones are made and the Lua function gets 4 and 5. Existing rows are not passed
				// again.
				int idx = n0 + 1;
				for(int i = 0, count = nItems - n0; i < count; i++)
				{
					ucBase b = addItem(false);
					if(func != null)
					{
						func.Call(idx, b);
					}
					idx++;
				}
			}
			reset();
		}

		public void reshowAlpha(float fAlpha)
		{
			for(int i = 0;i < this.transform.childCount;++i)
			{
				// The alpha is set on each child's UISprite, whether active or hidden.
				this.transform.GetChild(i).gameObject.GetComponent<UISprite>().alpha = fAlpha;
			}
		}

		[ContextMenu("Reposition")]
		public void reset()
		{
			inst.Reposition();
		}

		public void addItem(int nCount, bool isReposition = true)
		{
			for(int i = 0; i < nCount; i++)
			{
				addItem(false);
			}

			if(isReposition)
			{
				reset();
			}
		}

		public ucBase addItem(bool isReposition = true)
		{
			if(inst == null)
			{
				inst = initComponent<UIGrid>();
			}

			// Without an assigned template, the first child becomes the template for this and
			// later calls.
			if(!template)
			{
				template = transform.GetChild(0);
			}
			utils.assert(template != null, "ucGrid:addItem() template is null!");
			ucBase item = addItem(template.gameObject, isReposition);
			return item;
		}

		ucBase addItem(GameObject item, bool isReposition)
		{
			if(inst != null)
			{
				GameObject go = NGUITools.AddChild(inst.gameObject, item);
				// itemSerial starts at 1 and is never reset, so a template named "item" gives
				// "item1", "item2" and so on, apart from the names made by ResetAllItems.
				go.name = item.name + itemSerial++;
				// The clone is activated, because a hidden template would otherwise give a hidden
				// row.
				go.SetActive(true);
				if(isReposition)
				{
					reset();
				}
				// Returns null if the template has no ucBase.
				return go.GetComponent<ucBase>();
			}
			else
			{
				Debug.LogError("ucgrid instance is gone(gameObject name:" + gameObject.name + ")");
				return null;
			}
		}

		public ucBase getItem(int index)
		{
			// The lookup uses the grid's own child list, not transform order, and gives null with
			// a warning past its end.
			Transform t = inst.GetChild(index);
			if(t != null)
			{
				return t.gameObject.GetComponent<ucBase>();
			}
			else
			{
				Debug.LogWarning("getItem invalid index: " + index + " in gameobject: " + name);
				return null;
			}
		}

		public int itemNum
		{
			get
			{
				// Counts through the grid's child list, unlike itemTotalNum, which counts every
				// transform child.
				List<Transform> l = inst.GetChildList();
				return l.Count;
			}
		}

		public int itemTotalNum
		{
			get
			{
				return transform.childCount;
			}
		}

		public bool removeAllChild()
		{
			List<Transform> l = inst.GetChildList();
			// An empty list returns false without repositioning.
			if(l.Count == 0)
			{
				return false;
			}
			for(int i = l.Count - 1; i >= 0; i--)
			{
				Transform t = l[i];
				DestroyImmediate(t.gameObject);
			}
			reset();
			return true;
		}

		public bool setVisibleAllChild(bool bflag)
		{
			List<Transform> l = inst.GetChildList();
			if(l.Count == 0)
			{
				return false;
			}
			for(int i = l.Count - 1; i >= 0; i--)
			{
				Transform t = l[i];
				t.gameObject.SetActive(bflag);
			}
			reset();
			return true;
		}

		public int getShowIndex(int dataIndex)
		{
			// Maps a transform child position to its place in the grid's list; -1 when out of
			// range.
			if(dataIndex < 0 || dataIndex >= this.transform.childCount)
			{
				return -1;
			}
			return inst.GetIndex(this.transform.GetChild(dataIndex));
		}

		public int getShowIndex()
		{
			// Without a UICenterOnChild there is no centred child, so -1 is returned.
			if(mCenterOnChild == null)
			{
				return -1;
			}
			GameObject obj = mCenterOnChild.centeredObject.gameObject;
			return inst.GetIndex(obj.transform);
		}

		public ucBase getShowUcBase()
		{
			if(mCenterOnChild != null)
			{
				return mCenterOnChild.centeredObject.GetComponent<ucBase>();
			}
			else
			{
				Debug.LogError("ucGrid: mCenterOnChild == null");
				return null;
			}
		}
	}
}
