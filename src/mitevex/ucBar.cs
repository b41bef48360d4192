/*
 * Wraps the UISlider obtained in Awake so scripts can read and set its value and alpha and size it
 * through its background widget. handleEvent lets Lua attach callbacks for value changes and drag
 * end.
 */
using UnityEngine;
using UT;

namespace mitevex {
	public class ucBar:ucBase {
		[HideInInspector]
		public UISlider inst;

		public float value {
			get {
				return inst.value;
			}
			set {
				inst.value = value;
			}
		}
		public float alpha {
			get {
				return inst.alpha;
			}
			set {
				inst.alpha = value;
			}
		}
		public override float w {
			get {
				return inst.backgroundWidget.width;
			}
			// The width is truncated to an int, so 120.7 becomes 120; the same holds for the
			// height.
			set {
				inst.backgroundWidget.width = (int)value;
			}
		}
		public override float h {
			get {
				return inst.backgroundWidget.height;
			}
			set {
				inst.backgroundWidget.height = (int)value;
			}
		}

		public void Awake() {
			base.Awake();
			// inst is null until Awake runs, and every property reads through it.
			inst = base.initComponent<UISlider>();
		}

		override protected bool handleEvent(int evt, System.Object fnLua, System.Object[] args) {
			// evtChange and evtDragFinished add Lua handlers on each call; other ids return false as unhandled.
			if (evt == evtChange) { //onValueChanged
				EventDelegate.Add(inst.onChange, delegate() {
					this.onLua(this.gameObject, fnLua, args);
				});
				return true;
			} else if (evt == evtDragFinished) { //onDragEnd
				inst.onDragFinished += delegate() {
					this.onLua(this.gameObject, fnLua, args);
				};
				return true;
			} else {
				return false;
			}
		}
	}
}
