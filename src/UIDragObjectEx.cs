/*
 * Makes an NGUI drag object switch off its BoxCollider while dragged and, when isRestorePosition
 * is set, stop moving and snap back to the local position recorded in Awake.
 */
using UnityEngine;


public class UIDragObjectEx : UIDragObject
{
    private Vector3 mOrgPosition;
    private BoxCollider mCollider;
    public bool isRestorePosition = true;

    private void Awake() {
        mOrgPosition = transform.localPosition;
        mCollider = transform.GetComponent<BoxCollider>();
    }
	//所有拖拽控件的事件均直接在该控件上触发，因此，按钮上需要加入 OnReceiveDrag 事件，从而转换为按钮的 OnDragStart、OnDragEnd 事件
	public void OnDragStart()
	{
        mCollider.enabled = false;
	}
    public void OnDragEnd() {
        if (isRestorePosition) {
            CancelMovement();
            transform.localPosition = mOrgPosition;
        }
        mCollider.enabled = true;
    }
}
