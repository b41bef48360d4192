/*
 * Extends ucBar by caching, on Awake, the UIButton on the "Foreground" child.
 */
using LuaInterface;
using UnityEngine;

namespace mitevex
{
    public class ucSlider : ucBar
    {
        UIButton mButton;
        public void Awake()
        {
            base.Awake();
            mButton = transform.Find("Foreground").GetComponent<UIButton>();
        }
    }
}
