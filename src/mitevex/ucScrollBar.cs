/*
 * Wraps an NGUI scroll bar. Its size is read and set on the UISprite on the same object, and its
 * value on the scroll bar itself. A Lua callback can run on each change.
 */
using UnityEngine;

namespace mitevex
{
	public class ucScrollBar : ucBase {
		[HideInInspector]
		public UIScrollBar inst;

		UISprite mSprite;

		public override float w 
		{ 
			get { return mSprite.width; } 
			// The width is stored on the sprite as an int, so fractions are dropped. ucList relies
			// on this when sizing the bar.
			set { mSprite.width = (int)value; }
		}
		public override float h 
		{ 
			get { return mSprite.height; } 
			set { mSprite.height = (int)value; }
		}
		public float value { get { return inst.value; } set { inst.value = value; } }
		public void Awake()
		{
			base.Awake();
			inst = initComponent<UIScrollBar>();
			mSprite = initComponent<UISprite>();
		}

		protected override bool handleEvent(int evt, object fnLua, object[] args)
		{
			if(evt == evtChange)
			{
				// Each registration adds another onChange handler.
				EventDelegate.Add(inst.onChange, () => { onLua(gameObject, fnLua, args); });
				return true;
			}
			return false;
		}
	}
}
