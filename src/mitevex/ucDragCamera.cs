using UnityEngine;

namespace mitevex
{
	/// <summary>
	/// Holds drag hooks that Lua scripts fill in through evtDragDropStart and evtDragDropRelease;
	/// each registration appends to the delegate chain.
	/// </summary>
	public class ucDragCamera : ucBase {
		[HideInInspector]
		public UIDraggableCamera inst;
		public delegate bool DragDropStartDelegate(GameObject dragging);
		public delegate bool DragDropReleaseDelegate(GameObject dragging, GameObject target);
		public DragDropStartDelegate onCamDragDropStart;
		public DragDropReleaseDelegate onCamDragDropRelease;

		public void Awake()
		{
			base.Awake();
			inst = initComponent<UIDraggableCamera>();
		}

		protected override bool handleEvent(int evt, object fnLua, object[] args)
		{
			if(evt == evtDragDropStart)
			{
				// With several handlers chained, the caller gets only the last handler's bool.
				onCamDragDropStart += (dragging) => { return (bool)onLuaRet(dragging, fnLua, args); };
				return true;
			}
			else if(evt == evtDragDropRelease)
			{
				// The drop target is appended to the Lua arguments, so the script receives it
				// after its own args.
				onCamDragDropRelease += (dragging, target) => { return (bool)onLuaRet(dragging, fnLua, appendArgs(target, args)); };
				return true;
			}
			return false;
		}
	} // class ucDragCamera
} // namespace mitevex
