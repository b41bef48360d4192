/*
 * Wraps an NGUI label. Text written through it can be grouped as a whole number and wrapped in
 * strikethrough markup. Size and colour come from the UILabel, and any TypewriterEffect on the
 * same object is exposed as writer.
 */
using UnityEngine;
namespace mitevex
{
	public class ucLabel : ucBase
	{
		[HideInInspector]
		public UILabel inst;
		[HideInInspector]
		public TypewriterEffect mTypewriterEffect;
		public int strId;
		public bool bStrikethrough; //text is Strikethrough effect
		public bool bCurrencies; //text is Currencies style
		public override UIWidget widget
		{
			get { return inst; }
		}
		public string text
		{
			// Returns the stored text, including any markup or separators added by the setter.
			get { return inst.text; }
			set
			{ 
				inst.text = ProecessString(value);
			}
		}
		public TypewriterEffect writer
		{
			get { return mTypewriterEffect; }
		}
		public override float w
		{
			get { return inst.width; }
			set { inst.width = (int)value; }
		}
		public override float h
		{
			get { return inst.height; }
			set { inst.height = (int)value; }
		}

		public Color color 
		{ 
			get { return  inst.color; }
			set { inst.color = value; }
		}

		private string ProecessString(string str)
		{
			// Grouping comes before the strikethrough, so "1234567" with both flags becomes
			// "[s]1,234,567[/s]".
			if(bCurrencies)
			{
				str = Currencies(str);
			}
			if(bStrikethrough)
			{
				str = "[s]" + str + "[/s]";
			}
			return str;
		}

		private string Currencies(string str)
		{
			int num;
			bool bIsNum = int.TryParse(str,out num);
			if(bIsNum)
			{
				// The "#,0" format inserts group separators for the current culture.
				return num.ToString("#,0"); 
			}
			else
			{
				// Text that is not a whole number is logged and left as it is.
				Debug.LogError("Value can't string to int");
				return str;
			}
		}

		public void Awake()
		{
			base.Awake();
			inst = initComponent<UILabel>();
			if(transform.GetComponent<TypewriterEffect>() != null)
			{
				mTypewriterEffect = transform.GetComponent<TypewriterEffect>();
			}
			if(strId > 0)
			{
				// The localized string goes through the text setter, so both formatting flags
				// apply to it.
				text = langStr(strId);
			}
		}
	}
}
