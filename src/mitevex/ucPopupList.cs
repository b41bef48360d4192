/*
 * Wraps an NGUI popup list and its "Label" child. Code can add entries with attached data and read
 * the selected value, its data and whether the list is open. A Lua callback runs on each selection
 * change.
 */
using UnityEngine;

namespace mitevex
{
	public class ucPopupList : ucBase {
		[HideInInspector]
		public UIPopupList inst;
		
		public string value { get { return inst.value; } set { inst.value = value; } }
		public object data { get { return inst.data; } }
		public bool isOpen { get { return inst.isOpen; } }
		UILabel mLabel;
		public int strId;
		public string text { get { return mLabel.text; } set { mLabel.text = value; } }
		public void addItem(string itemName, object data = null)
		{
			// The data passed here is what the data property returns once this entry is selected.
			inst.AddItem(itemName, data);
		}
		
		public void Awake()
		{
			base.Awake();
			inst = initComponent<UIPopupList>();
			// The label is looked up under a child named "Label".
			mLabel = initComponent<UILabel>(initChild("Label"));
			if(strId > 0)
			{
			  text = langStr(strId);
			}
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
