/*
 * Wraps an NGUI panel. One value sets both its depth and its sorting order, and each part of its
 * clip region can be set on its own. New children are cloned from a template named with a running
 * serial, and removeAllChild asks Unity to destroy every child.
 */
using UnityEngine;

namespace mitevex
{
	public class ucPanel : ucBase {
		[HideInInspector]
		public UIPanel inst;
		public Transform template;
		int itemSerial = 1;
		public int plane
		{
			get { return inst.depth; }
			// Depth and sortingOrder always receive the same value, and each is written only if it
			// differs.
			set { 
				if(inst.depth != value)
				{
					inst.depth = value;
				}

				if(inst.sortingOrder != value)
				{
					inst.sortingOrder = value;
				}
			}
		}
		public float px
		{
			get { return inst.baseClipRegion.x; }
			// baseClipRegion is a Vector4, so each setter builds a new one that changes only its
			// own part.
			set { inst.baseClipRegion = new Vector4(value, inst.baseClipRegion.y, inst.baseClipRegion.z, inst.baseClipRegion.w); }
		}
		public float py
		{
			get { return inst.baseClipRegion.y; }
			set { inst.baseClipRegion = new Vector4(inst.baseClipRegion.x, value, inst.baseClipRegion.z, inst.baseClipRegion.w); }
		}
		public float pw
		{
			get { return inst.baseClipRegion.z; }
			set { inst.baseClipRegion = new Vector4(inst.baseClipRegion.x, inst.baseClipRegion.y, value, inst.baseClipRegion.w); }
		}
		public float ph
		{
			get { return inst.baseClipRegion.w; }
			set { inst.baseClipRegion = new Vector4(inst.baseClipRegion.x, inst.baseClipRegion.y, inst.baseClipRegion.z, value); }
		}
		
		public void Awake()
		{
			base.Awake();
			inst = initComponent<UIPanel>();
		}

		public ucBase addItem()
		{
			// Without an assigned template, the first child is used and kept.
			if(!template)
			{
				template = transform.GetChild(0);
			}
			utils.assert(template != null, "ucPanel:addItem() template is null!");
			ucBase item = addItem(template.gameObject);
			return item;
		}

		ucBase addItem(GameObject item)
		{
			if(inst != null)
			{
				GameObject go = NGUITools.AddChild(inst.gameObject, item);
				// Clones are named from the template plus a serial starting at 1. Unlike ucGrid,
				// they are not activated here.
				go.name = item.name + itemSerial++;
				return go.GetComponent<ucBase>();
			}
			else
			{
				Debug.LogError("ucgrid instance is gone(gameObject name:" + gameObject.name + ")");
				return null;
			}
		}

		public bool removeAllChild()
		{
			if(childCount == 0)
			{
				return false;
			}
			// Destroy takes effect only after the current update, so GetChild(i) still finds each
			// original child during the loop.
			for(int i = 0; i < childCount; i++)
			{
				Transform t = this.transform.GetChild(i);
				Destroy(t.gameObject);
			}
			return true;
		}
	}
}
