/*
 * Button control that binds NGUI's UIButton, the UIPlaySound, the UISprite and an optional child
 * Label on the same object during Awake, then exposes text, sound, sprite, icon, colour and size
 * to Lua.
 */
using UnityEngine;

namespace mitevex
{
    public class ucButton : ucBase
    {
		[HideInInspector]
		public UIButton inst;
		UILabel mLabel;
		UIPlaySound mSound;
		UISprite mSprite;
		public int strId;
		ucSprite mucSprite = null;

		public UILabel label { get { return mLabel; } set { mLabel = value; } }
		public string text { 
			get { 
				utils.assert(mLabel != null, string.Format("ucButton {0} has no child named Label!", this.name));
				return mLabel.text; 
			} 
			set { 
				utils.assert(mLabel != null, string.Format("ucButton {0} has no child named Label!", this.name));
				mLabel.text = value; 
			} 
		}
		public Color textColor { 
			get { 
				utils.assert(mLabel != null, string.Format("ucButton {0} has no child named Label!", this.name));
				return mLabel.color; 
			} 
			set { 
				utils.assert(mLabel != null, string.Format("ucButton {0} has no child named Label!", this.name));
				mLabel.color = value; 
			} 
		}
		/// <summary>
		/// The assigned name is prefixed with GameMain.SOUND_DIR and loaded as a clip; the getter
		/// returns the clip's own name.
		/// </summary>
		public string sound { 
			get { return mSound.audioClip.name; } 
			set { mSound.audioClip = LuaUnity.loadAudioClip(GameMain.SOUND_DIR + value); } 
		}

		public Color color { 
			get { return mSprite.color; } 
			set { mSprite.color = value; } 
		}

		/// <summary>
		/// Also sets UIButton.normalSprite so the button's normal state shows the new sprite, then
		/// resizes the sprite to its pixel-perfect size.
		/// </summary>
		public string sprite { 
			get { return mSprite.spriteName; } 
			set { 
				mSprite.spriteName = value; 
				inst.normalSprite = value;
				mSprite.MakePixelPerfect();
			} 
		}

		/// <summary>
		/// Gets or adds a ucSprite on the sprite's GameObject the first time it is read, then
		/// reuses it.
		/// </summary>
		public ucSprite spr 
		{ 
			get { 
				if (mucSprite == null) {
					mucSprite = utils.tryComponent<ucSprite> (mSprite.gameObject);
				}
				return mucSprite;
			} 
		}

		/// <summary>
		/// After the icon changes the sprite, normalSprite is copied from it so the button keeps
		/// the icon in its normal state.
		/// </summary>
		public int icon { 
			get { return spr.icon; } 
			set { 
				spr.icon = value; 
				inst.normalSprite = mSprite.spriteName;
			} 
		}

        public bool isEnabled { get { return inst.isEnabled; } set { inst.isEnabled = value;  } }

		/// <summary>
		/// Sizes come from the button's own UISprite instead of the base widget, with the int cast
		/// truncating fractions.
		/// </summary>
		public override float w { get { return mSprite.width; } set { mSprite.width = (int)value; } }
		public override float h { get { return mSprite.height; } set { mSprite.height = (int)value; } }

        public void Awake() {

			// Runs the base Awake so isAwaked and the drag-drop controller lookup still happen.
			base.Awake ();

			inst = this.initComponent<UIButton>();
            // The Label child is optional here; the text accessors assert later if it is missing.
            Transform lb = this.transform.FindChild("Label");
			if (lb != null) {
				mLabel = lb.GetComponent<UILabel>();
			}
			mSound = this.initComponent<UIPlaySound>();
			mSprite = this.initComponent<UISprite>();

			// A positive strId replaces the label text with the localized string, so a button with
			// a strId needs a Label child.
			if (strId > 0) {
				text = langStr(strId);
			}
        }
    }
}
