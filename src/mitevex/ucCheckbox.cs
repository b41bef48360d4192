/*
 * Wraps an NGUI toggle so code can read and set its group, checked state, enabled flag and label
 * text. The label comes from an optional child named "Label". A Lua callback can be attached so it
 * runs on every change.
 */
using UnityEngine;

namespace mitevex
{
	public class ucCheckbox : ucBase {
		[HideInInspector]
		public UIToggle inst;
		UILabel mLabel;

		/// <summary>
		/// In NGUI, toggles that share a non-zero group act as a radio set, so only one of them can
		/// be checked.
		/// </summary>
		public int group { get { return inst.group; } set { inst.group = value; } }
		public bool value { get { return inst.value; } set { inst.value = value; } }
		public int strId;
		public string text { get { return mLabel.text; } set { mLabel.text = value; } }
		public bool isEnabled { get { return inst.enabled; } set { inst.enabled = value; } }

		public void Awake()
		{
			base.Awake();
			inst = initComponent<UIToggle>();
			// If there is no child named "Label", mLabel stays unset.
			if(transform.FindChild("Label") != null)
			{
				mLabel = initComponent<UILabel>(initChild("Label"));
			}
			// A strId of zero or less keeps the label text set in the scene.
			if(strId > 0)
			{
				text = langStr(strId);
			}
		}

		protected override bool handleEvent(int evt, object fnLua, object[] args)
		{
			// evtChange attaches the Lua callback to onChange; each call adds another handler, none
			// are removed here.
			if(evt == evtChange)
			{
				EventDelegate.Add(inst.onChange, () => { onLua(gameObject, fnLua, args); });
				return true;
			}
			return false;
		}
	}
}
