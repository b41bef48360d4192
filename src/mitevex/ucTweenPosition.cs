/*
 * Controls one NGUI TweenPosition and, optionally, a UIGrid taken from a child named UIGrid.
 * Besides play, rewind-and-play and stop, stopIdx jumps the object to the x position of a grid
 * cell and disables the tween.
 */
#define DEBUG
using UnityEngine;

namespace mitevex
{
    public class ucTweenPosition : ucBase
    {
        [HideInInspector]
        public TweenPosition inst;
        public UIGrid mGrid;

        public void play()
        {
            inst.PlayForward();
        }

        /// <summary>
        /// Rewinds before playing forward, so a tween that already finished runs again from its
        /// start.
        /// </summary>
        public void resetPlay()
        {
            inst.ResetToBeginning();
            inst.PlayForward();
        }

        public void stop() {
            inst.enabled = false;
        }

        /// <summary>
        /// Example: from.x = 100, cellWidth = 200 and idx = 3 give x2 = 400, so the local position
        /// becomes (-300, 0, 0); idx 1 gives from.x. y and z are always set to 0, and mGrid must
        /// have been found in Awake.
        /// </summary>
        public void stopIdx(int idx) {
            float x1 = inst.from.x;

            float x2 = mGrid.cellWidth * (idx-1);
	    
            Vector3 v = new Vector3(x1-x2, 0, 0);

            inst.transform.localPosition = v;
            inst.enabled = false;
        }

        public Vector3 from {
            set { inst.from = value; }
            get { return inst.from; }
        }

        public Vector3 to {
            set { inst.to = value; }
            get { return inst.to; }
        }

        #region default functions
        public void Awake()
        {
            base.Awake(); 
           inst = initComponent<TweenPosition>(); 

            // 获取网格
            Transform childGrid = transform.FindChild("UIGrid");

            if (childGrid != null)
            {              mGrid = childGrid.gameObject.GetComponent<UIGrid>() ;
            }

          
        }
        #endregion
    }
}
