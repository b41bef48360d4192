/*
 * Wraps the NGUI UITable found in Awake; reset sets repositionNow so that NGUI lays out the
 * table's children again.
 */
using UnityEngine;

namespace mitevex
{
    public class ucTable : ucBase
    {
        [HideInInspector]
        public UITable inst;
        #region default functions
        public void Awake()
        {
            base.Awake();
            inst = initComponent<UITable>();
        }     
        #endregion

        public void reset()
        {
            inst.repositionNow = true;
        }
    }
}
