/*
 * Raises mDestroyEvent with itself and its GameObject when Unity destroys the component, so
 * listeners can react to the object going away.
 */
using UnityEngine;

namespace mitevex
{
    //摧毁触发器
    public class Destroyable : MonoBehaviour
    {
        //摧毁触发器，就是为了触发该句柄，使得摧毁时可以调用回调函数
        //此事件处理句柄
        public delegate void DestroyHandler(Destroyable sender, GameObject target);
        public event DestroyHandler mDestroyEvent;			//对象摧毁事件处理句柄

        public void OnDestroy()
        {
            if (mDestroyEvent != null) mDestroyEvent(this, gameObject);
        }
    }
}
