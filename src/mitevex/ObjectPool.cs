/*
 * Keeps pools of reusable objects in a static registry, each pool identified by its index there.
 * addPool registers a pool with its create, reset and destroy callbacks, and getPool finds it by
 * that index. Callers take objects out with pop and return them with push. The static update trims
 * every pool to its limit at most once per UPDATE_INTERVAL seconds.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using System.Collections;
using UnityEngine;

namespace mitevex
{
    //对象池，for lua主要用于缓存GameObject的对象池
    public class ObjectPool
    {
        const float UPDATE_INTERVAL = 10.0f;        //缓存杆数的更新间隔
        const int INIT_POOL_NUM = 10;				//构造时初始化的池的数量
        const int INC_POOL_NUM = 10;				//池的数量不足时的增量
        static int sNum;            //拥有池的数量
        /// <summary>
        /// Grows by INC_POOL_NUM when full, so registering the 11th pool resizes it from 10 to 20
        /// slots.
        /// </summary>
        static ObjectPool[] sPools = new ObjectPool[INIT_POOL_NUM];
        static float sLastUpdate;

        public int mID;
        private FuncCreate m_fnCreate;
        private FuncDestroy m_fnOnDestroy;
        private FuncReset m_fnReset;
        private Stack<object> mPool;
        private int mMaxNum;

        //创建，fnCreate 不能为 null
        public ObjectPool(int idx, FuncCreate fnCreate, FuncReset fnReset=null, FuncDestroy fnOnDestroy=null , int maxNum = -1)
        {
            mID = idx;
            m_fnCreate = fnCreate;
            m_fnOnDestroy = fnOnDestroy;
            m_fnReset = fnReset;
            mMaxNum = maxNum;
            mPool = new Stack<object>();
        }
        //对象生成
        public delegate object FuncCreate();
        //对象重置
        public delegate void FuncReset(object o);
        public delegate void FuncDestroy(object o);

        //向对象池注册函数(最大缓存杆数)
        public static ObjectPool addPool(FuncCreate fnCreate, FuncReset fnReset = null, FuncDestroy fnOnDestroy = null, int maxCacheNum = -1)
        {
            if (sNum >= sPools.Length )
            {
                Array.Resize<ObjectPool>(ref sPools, sPools.Length + INC_POOL_NUM);
            }
			sPools[sNum] = new ObjectPool (sNum, fnCreate, fnReset, fnOnDestroy, maxCacheNum);
			return sPools[sNum++];
        }

        //获取 ObjectPool
        public static ObjectPool getPool(int id)
        {
			// addPool hands out ids in order, so an id at or past sNum gets null.
			if( id < sNum)
			{
				return sPools[id];
			}
			return null;
        }

        //更新所有 ObjectPool
        public static void update()
        {
            //控制刷新频率，10秒刷新一次
            if (Time.realtimeSinceStartup - sLastUpdate < UPDATE_INTERVAL) return;
            // sLastUpdate starts at zero, so calls in the first ten seconds after startup do
            // nothing.
            sLastUpdate = Time.realtimeSinceStartup;

            for (int i = 0; i < sNum; i++)
            {
                sPools[i].updateSize();
            }
        }

        //获取对象
        public object pop()
        {
            object o;
            if (mPool.Count > 0)
            {
                o = mPool.Pop();
                // Reset runs only on reused objects; freshly created ones are returned as fnCreate
                // made them.
                if (m_fnReset != null) m_fnReset(o);
            }
            else
            {
                o = m_fnCreate();
            }

            if (o == null)
                Debug.LogError("ObjectPool.pop() return a null, something error.");
            return o;
        }

        public void push(object o)
        {
            // No limit is applied here; a pool can hold more than mMaxNum until the next
            // updateSize.
            mPool.Push(o);
        }

        public void updateSize()
        {
            if (mMaxNum < 0) return;
            // Surplus is taken from the top, newest first: with mMaxNum 5 and 8 pooled, the last
            // three pushed go to the destroy callback; a negative mMaxNum never trims.
            while (mPool.Count > mMaxNum)
            {
                object o = mPool.Pop();
                if (m_fnOnDestroy != null) m_fnOnDestroy(o);
                o = null;
            }
        }
    }
}
