/*
 * Drives an Animator from an action chosen in the inspector, also in edit mode. Start binds the
 * Animator on charObj when set, else on this object, and Update plays a state only when the chosen
 * action changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetAnim : MonoBehaviour {

	public Animator Anim;
	public enum Action
	{
		wait,
		run,
		attack,
		hurt,
		cast,
	};

	public Action act;
	/// <summary>
	/// Last action played. Update compares it with act, so each change plays its state once instead
	/// of restarting it every frame.
	/// </summary>
	private Action curAct;
	public gcObject charObj;

	//-----------------------------------------------------------------------
	// Use this for initialization
	void Start () {
		if( charObj == null )
		{
			Anim = mitevex.utils.initComponent<Animator>(transform);
		}
		else
		{
			Anim = mitevex.utils.initComponent<Animator>(charObj.transform);
		}
	}
	
	//-----------------------------------------------------------------------
	// Update is called once per frame
	void Update () {
        if (curAct != act)
        {
            playAnim(act);
            curAct = act;
        }
	}

	//-----------------------------------------------------------------------
	public void playAnim(Action act)
	{
		// Each enum value maps to the Animator state of the same name; a value with no case plays
		// nothing.
		switch(act)
		{
			case Action.attack:
				Anim.Play("attack");
				break;
			case Action.hurt:
				Anim.Play("hurt");
				break;
			case Action.run:
				Anim.Play("run");
				break;
			case Action.wait:
				Anim.Play("wait");
				break;
			case Action.cast:
				Anim.Play("cast");
				break;
		}
	}
}
