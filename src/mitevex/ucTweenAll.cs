/*
 * Runs up to five NGUI tweens on one GameObject (position, scale, rotation, color and alpha) as a
 * group. Awake stores only the tween types that are present. Every group method checks each field
 * and skips the null ones. play and playRev start all stored tweens forward or in reverse, reset
 * rewinds them, and stop disables them; the reset variants combine these calls. FormPos, ToPos,
 * style and duration act on tPos only and need a TweenPosition.
 */
using UnityEngine;

namespace mitevex
{
    public class ucTweenAll : ucBase
    {
        [HideInInspector]
        public TweenPosition tPos;
        [HideInInspector]
        public TweenScale tScale;
        [HideInInspector]
        public TweenRotation tRotation;
        [HideInInspector]
        public TweenColor tColor;
        [HideInInspector]
        public TweenAlpha tAlpha;

        #region property
        /// <summary>
        /// Reads and writes the position tween's start point; the tween must exist.
        /// </summary>
        public Vector3 FormPos
        {
            get { return tPos.from; }
            set { tPos.from = value; }
        }

        public Vector3 ToPos
        {
            get { return tPos.to; }
            set { tPos.to = value; }
        }

        /// <summary>
        /// The int is cast to and from the UITweener.Style enum, so it must match that enum's
        /// underlying values.
        /// </summary>
        public int style
        {
            get { return (int)tPos.style; }
            set { tPos.style = (UITweener.Style)value; }
        }

        /// <summary>
        /// Only the position tween's duration changes; the other tweens keep their own durations.
        /// </summary>
        public float duration
        {
            get { return tPos.duration; }
            set { tPos.duration = value; }
        }
        #endregion

        #region functions

        public void play()
        {
            if (tPos != null)
            {
                tPos.PlayForward();
            }

            if (tScale != null)
            {
                tScale.PlayForward();
            }

            if (tColor != null)
            {
                tColor.PlayForward();
            }

            if (tAlpha != null)
            {
                tAlpha.PlayForward();
            }

            if (tRotation != null)
            {
                tRotation.PlayForward();
            }           
        }

        /// <summary>
        /// ResetToBeginning rewinds each tween to the start of the direction it last played in, so
        /// call play or playRev first to choose which end that is.
        /// </summary>
        public void reset()
        {

            if (tPos != null)
            {
                tPos.ResetToBeginning();
            }

            if (tScale != null)
            {
                tScale.ResetToBeginning();
            }

            if (tColor != null)
            {
                tColor.ResetToBeginning();
            }

            if (tAlpha != null)
            {
                tAlpha.ResetToBeginning();
            }

            if (tRotation != null)
            {
                tRotation.ResetToBeginning();
            }     
        }

        /// <summary>
        /// Play sets the direction first, so the reset goes to the forward start; playing again
        /// restarts a tween that was already at its end.
        /// </summary>
        public void resetPlay()
        {
            play();
            reset();
            play();
        }

        public void playRev()
        {
            if (tPos != null)
            {
                tPos.PlayReverse();
            }

            if (tScale != null)
            {
                tScale.PlayReverse();
            }

            if (tColor != null)
            {
                tColor.PlayReverse();
            }

            if (tAlpha != null)
            {
                tAlpha.PlayReverse();
            }

            if (tRotation != null)
            {
                tRotation.PlayReverse();
            }           
        }

        /// <summary>
        /// Mirror of resetPlay: playRev sets the reverse direction, reset then rewinds to the
        /// reverse start, and the second playRev runs the tweens from there.
        /// </summary>
        public void resetPlayRev()
        {
            playRev();
            reset();
            playRev();
        }

        // 停止(停了之后元素就不动了), 调用此函数会让组件被disable
        public void stop()
        {
            if (tPos != null)
            {
                tPos.enabled = false;
            }

            if (tScale != null)
            {
                tScale.enabled = false;
            }

            if (tColor != null)
            {
                tColor.enabled = false;
            }

            if (tAlpha != null)
            {
                tAlpha.enabled = false;
            }

            if (tRotation != null)
            {
                tRotation.enabled = false;
            }           
        }

        /// <summary>
        /// Stops first and then rewinds, so the tweens end up at their start values without this
        /// call starting them again.
        /// </summary>
        public void resetStop()
        {
            stop();
            reset();
        }

        #endregion

        #region default functions
        /// <summary>
        /// Each type is looked up before initComponent is called, so a missing tween leaves its
        /// field null.
        /// </summary>
        public void Awake()
        {
            base.Awake();

            // get all tweens
            if ( GetComponent<TweenPosition>() != null )
            {
                tPos = initComponent<TweenPosition>();
            }

            if ( GetComponent<TweenScale>() != null )
            {
                tScale = initComponent<TweenScale>();
            }

            if ( GetComponent<TweenColor>() != null )
            {
                tColor = initComponent<TweenColor>();
            }

            if ( GetComponent<TweenAlpha>() != null )
            {
                tAlpha = initComponent<TweenAlpha>();
            }

            if ( GetComponent<TweenRotation>() != null )
            {
                tRotation = initComponent<TweenRotation>();
            }
        }
        #endregion
    }
}
