/*
 * Extends the NGUI drag-and-drop item so the start and release of a drag are reported to a ucBase
 * and to the hooks on ucDragCamera. A UIDragCamera on the same object is switched off while the
 * item is held.
 */
using UnityEngine;
namespace mitevex
{
	public class ucDragDropItemCtrl : UIDragDropItem
	{
		public ucBase mBase;
		public ucDragCamera mDragCamera;
		private UIDragCamera mUIDragCamera;

		public void Awake()
		{
			mUIDragCamera = GetComponent<UIDragCamera>();
		}

		public void Start()
		{
			base.Start();
			// If no ucBase was assigned in the inspector, this falls back to the one on the same
			// object.
			if(mBase == null)
			{
				mBase = GetComponent<ucBase>();
			}
		}

		protected override void StartDragging()
		{
			base.StartDragging();
			// With cloneOnDrag the object under the touch is the clone. The clone gets this mBase
			// so that its own release also reports to the same ucBase.
			if(cloneOnDrag)
			{
				GameObject go = UICamera.currentTouch.dragged;
				ucDragDropItemCtrl uiDragDropItemCtrl = go.GetComponent<ucDragDropItemCtrl>();
				if(mBase != null)
				{
					uiDragDropItemCtrl.mBase = mBase;
					mBase.OnDragDropStart(go);
				}
			}
			else
			{
				if(mBase != null)
				{
					mBase.OnDragDropStart(gameObject);
				}
			}
		}

		protected override void OnDragDropStart()
		{
			if(mDragCamera != null)
			{
				// The early return skips the offset, the UIDragCamera switch and the base call
				// alike.
				if(!mDragging)
				{
					return;
				}
				// The item is shifted left by the camera's local x. For example, an item at x 250
				// with the camera at x 200 moves to x 50.
				Vector3 p = mTrans.localPosition;
				p.x -= mDragCamera.transform.localPosition.x;
				mTrans.localPosition = p;
				if(mDragCamera.onCamDragDropStart != null)
				{
					mDragCamera.onCamDragDropStart(gameObject);
				}
			}
			if(mUIDragCamera != null)
			{
				// Stops the item also dragging the camera while it is being moved; release turns it on again.
				mUIDragCamera.enabled = false;
			}
			base.OnDragDropStart();
		}

		protected override void OnDragDropMove(Vector2 delta)
		{
			base.OnDragDropMove(delta);
		}

		protected override void OnDragDropRelease(GameObject surface)
		{
			// Release reports to ucBase first, then to the camera hook, then turns the drag camera
			// back on before NGUI's own handling runs.
			if(mBase != null)
			{
				mBase.OnDragDropRelease(gameObject, surface);
			}
			if(mDragCamera != null && mDragCamera.onCamDragDropRelease != null)
			{
				mDragCamera.onCamDragDropRelease(gameObject, surface);
			}
			if(mUIDragCamera != null)
			{
				mUIDragCamera.enabled = true;
			}
			base.OnDragDropRelease(surface);
		}
	}
}
