/*
 * Wraps an NGUI input field, giving access to its text and keyboard type, with optional localized
 * starting text. A Lua callback can be attached to run on each change.
 */
using UnityEngine;

namespace mitevex
{
  public class ucInput : ucBase {
    public const int KEYBOARD_DEFAULT = 0;
    public const int KEYBOARD_NUMPAD = 4;
    public const int KEYBOARD_EMAIL = 7;

    [HideInInspector]
    public UIInput inst;
    public string text { get { return inst.value; } set { inst.value = value; } }
	public int strId;
    public int keyboard
	{
		get
		{
			return (int)inst.keyboardType;
		}
		set
		{
			// The setter writes only when the value differs; any int is cast straight to
			// UIInput.KeyboardType.
			if((int)inst.keyboardType != value)
			{
				inst.keyboardType = (UIInput.KeyboardType)value;
			}
		}
	}
    
    public void Awake() 
    {
      base.Awake();
	  inst = initComponent<UIInput>();
      if(strId>0)
      {
      	text = ucBase.langStr(strId);
      }
    }
	
    protected override bool handleEvent(int evt, object fnLua, object[] args)
    {
      // Each registration adds another onChange handler.
      if(evt == evtChange)
      {
  	    EventDelegate.Add(inst.onChange, () => { onLua(gameObject, fnLua, args); });
  	    return true;
      }
      return false;
    }
  }
}
