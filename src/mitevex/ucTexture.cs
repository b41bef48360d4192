/*
 * Wraps an NGUI UITexture so callers can read and set its texture, texture size and color, and set
 * text on an optional child UILabel named Label. Textures are loaded by name through a static
 * delegate that the program assigns, and while it is null, setting tex clears the texture. When
 * strId is positive, Awake replaces the label text with langStr(strId).
 */
using System;
using UnityEngine;

namespace mitevex
{
    public class ucTexture : ucBase
    {
        [HideInInspector]
        public UITexture inst;
        private UILabel mLabel;
        /// <summary>
        /// Values of 0 or below leave the label text as it is.
        /// </summary>
        public int strId = 0; // 纹理上面的文字(可由编辑器序列化决定)

        // 纹理文字
        public string text
        {
            get { utils.assert(mLabel!=null, String.Format("ucTexture {0} has no child named Label!",name)); return mLabel.text; }
            set { utils.assert(mLabel!=null, String.Format("ucTexture {0} has no child named Label!",name)); mLabel.text=value;}
        }

        public override UIWidget widget
        {
            get { return inst; }
        }

        #region texture loader
        public delegate Texture loadTextureDelegate(string name);
        /// <summary>
        /// Shared by all instances; loadTexture returns null while it is unset.
        /// </summary>
        public static loadTextureDelegate sLoadTextureFunc; 

        #endregion

        #region property

        public Texture mainTexture
        {
            get { return inst.mainTexture; }
            set { inst.mainTexture = value; }
        }

        public string tex
        {
            get { return inst.mainTexture.name; }
            // Calls the loader on every assignment, even when the name equals the current
            // texture's name.
            set { inst.mainTexture = loadTexture( value ); }
        }

        public int tw
        {
            get { return inst.mainTexture.width; }
            // Writes to the Texture asset itself, so every widget that shares this texture sees
            // the change.
            set { inst.mainTexture.width = value; }
        }

        public int th
        {
            get { return inst.mainTexture.height; }
            set { inst.mainTexture.height = value; }
        }


        public Color color
        {
            get { return inst.color; }
            set { inst.color = value; }
        }
        #endregion
        
        #region loader
        public static Texture loadTexture(string name)
        {
            if (sLoadTextureFunc != null)
            {
                return sLoadTextureFunc(name);
            }
            return null;
        }
        #endregion

        #region default functions

        public void Awake()
        {
            base.Awake();
            inst = initComponent<UITexture>();

            // The label lookup has to come before the strId step, because the text setter needs
            // mLabel.
            Transform childLabel = this.transform.FindChild("Label");
            if (childLabel != null)
            {
                mLabel = childLabel.GetComponent<UILabel>();
            }
            // 如果存在特殊文字, 则更换图片底下的文本
             if (strId > 0) {
                 text = langStr(strId);
             }
            

        }
        #endregion
    }
}
