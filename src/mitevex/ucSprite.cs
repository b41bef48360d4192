/*
 * Wraps an NGUI UISprite so callers can set its sprite name, atlas, color, alpha, size and edge
 * anchors through plain properties. Awake fills inst, and also picks up an optional BoxCollider
 * and Rigidbody on the sprite's GameObject and an optional UILabel on a child named Label. Atlases
 * are resolved by name through a static loader delegate that the program assigns once for all
 * instances. Icons map an integer id to an atlas and sprite name through a second static delegate
 * and are then applied through setPic. Members that touch inst or the optional components rely on
 * Awake having filled them first.
 */
#define DEBUG
using System;
using System.Diagnostics;
using UnityEngine;

namespace mitevex
{
    public class ucSprite : ucBase
    {
        [HideInInspector]
        public UISprite inst;
        /// <summary>
        /// Stays null when the GameObject had no BoxCollider at Awake; isEnabled reads and writes
        /// it.
        /// </summary>
        private BoxCollider mCollider; // 鼠标响应, 碰撞
        private UILabel mLabel;
        private Rigidbody mRigidbody; // 启用物理


        /// <summary>
        /// Shared by every instance; while it is null, loadAtlas returns null, so assigning atlas
        /// leaves the sprite without one.
        /// </summary>
        public delegate UIAtlas loadAtlasDelegate(string name);
        public static loadAtlasDelegate sLoadAtlasFunc;

        /// <summary>
        /// The out names are used only when the delegate returns true; false means the id has no
        /// mapping and the picture is left as it is.
        /// </summary>
        public delegate bool getIconInfoDelegate(int iconID, out string atlasName, out string spriteName);
        public static getIconInfoDelegate sGetIconInfoFunc;


#region attributes

        #region icon


        /// <summary>
        /// Last id accepted by the icon setter; it is updated only while sGetIconInfoFunc is set,
        /// and it keeps the new id even when the lookup fails.
        /// </summary>
        private int mIcon;


#endregion


#endregion

#region property
        public string sprite {
            get { return inst.spriteName; }
            set { inst.spriteName = value; }
        }

        public override UIWidget widget
        {
            get { return inst; }
        }

        public bool isValid
        {
            get { return inst.isValid; }
        }

        public string atlas
        {
            get { return inst.atlas.name; }
            // The loader runs only when there is no atlas or the name differs: if the current
            // atlas is "A", assigning "A" again makes no loader call.
            set { if ( inst.atlas == null || inst.atlas.name != value) inst.atlas = loadAtlas(value); }
         }



        /// <summary>
        /// Switches the atlas first, loading it only if the name changed, and then sets the sprite
        /// name.
        /// </summary>
        public void setPic(string atlas, string sprite) {
            this.atlas = atlas;
            this.sprite = sprite;
        }

        public Color color
        {
            get { return inst.color; }
            set { inst.color = value; }
        }

        public float alpha
        {
            get { return inst.alpha; }
            set { inst.alpha = value; }
        }


        public override float w
        {
            get { return inst.width; }
            // The cast truncates toward zero, so 10.7 becomes width 10 and -0.5 becomes 0.
            set { inst.width = (int)value; }
        }

        public override float h
        {
            get { return inst.height; }
            set { inst.height = (int)value; }
        }

        public string text
        {
            // mLabel exists only if Awake found a direct child named Label that has a UILabel.
            get { utils.assert(mLabel!=null, String.Format("ucTexture {0} has no child named Label!",name)); return mLabel.text; }
            set { utils.assert(mLabel!=null, String.Format("ucTexture {0} has no child named Label!",name)); mLabel.text=value;}
        }

        public bool isEnabled
        {
            // Toggles the BoxCollider found at Awake, so the sprite stops or resumes taking
            // collider hits; mCollider is null when there was none.
            get { utils.assert(mCollider!=null, String.Format("ucButton {0} has no child named Label!",name)); return mCollider.enabled; }
            set { utils.assert(mCollider!=null, String.Format("ucButton {0} has no child named Label!",name)); mCollider.enabled=value;}
        }
        
         /// <summary>
         /// Anchors the bottom edge to obj's transform, with r as NGUI's relative position on the
         /// target and abs as a pixel offset; the three setters below do the same for the other
         /// edges.
         /// </summary>
         public void setBottomAnchor(GameObject obj, float r, float abs)
        {
            inst.bottomAnchor.Set(obj.transform, r, abs);
        }

        public void setTopAnchor(GameObject obj, float r, float abs)
        {
            inst.topAnchor.Set(obj.transform, r, abs);
        }

        public void setRightAnchor(GameObject obj, float r, float abs)
        {
            inst.rightAnchor.Set(obj.transform, r, abs);
        }

        public void setLeftAnchor(GameObject obj, float r, float abs)
        {
            inst.leftAnchor.Set(obj.transform, r, abs);
        }


        /// <summary>
        /// The base Awake runs before anything else. The collider and rigidbody are read from
        /// inst's GameObject, and the label is searched for by name among the direct children.
        /// </summary>
        public void Awake()
        {
            base.Awake();
            inst = initComponent<UISprite>();

            if (inst.gameObject.GetComponent<BoxCollider>() != null)
            {
                mCollider = inst.gameObject.GetComponent<BoxCollider>();
            }

            if (inst.gameObject.GetComponent<Rigidbody>() != null)
            {
                mRigidbody = inst.gameObject.GetComponent<Rigidbody>();
            }

            Transform childLabel = this.transform.FindChild("Label");
            if (childLabel != null)
            {
                mLabel = childLabel.GetComponent<UILabel>();
            }

        }

        /// <summary>
        /// Needs a Rigidbody present at Awake; mRigidbody is null otherwise.
        /// </summary>
        public bool gravity
        {
            get { return mRigidbody.useGravity; }
            set { mRigidbody.useGravity = value; }
        }
        

    #endregion
        
    #region loader

        /// <summary>
        /// Returns null when no loader has been assigned; otherwise it returns whatever
        /// sLoadAtlasFunc gives for the name.
        /// </summary>
        public static UIAtlas loadAtlas(string name)
        {
            if (sLoadAtlasFunc != null)
            {
                return sLoadAtlasFunc(name);
            }
            return null;
        }

        public int icon {
            get { return mIcon; }
            // Example: setting icon to 5 while the delegate returns true with atlas "X" and sprite
            // "y" stores 5 and then calls setPic("X", "y"); if it returns false, 5 is still stored
            // but the picture is unchanged.
            set {
                if (sGetIconInfoFunc != null)
                {
                    mIcon = value;
                    string atlasName, spriteName;
                    if (sGetIconInfoFunc(value, out atlasName, out spriteName))
                    {
                        setPic(atlasName, spriteName);
                    }
                }
                else {
                    // mIcon keeps its old value in this branch.
                    UnityEngine.Debug.LogError( string.Format("set ucSprite.icon={0}, but getIconInfoDelegate not setting up!", value) );
                }
            }
        }
#endregion
    }
}
