/*
 * Runs queued work items on a pool of background threads that each poll one shared, locked queue
 * and pass every item to the callback given at construction. Callers enqueue through pushWork or
 * pushWorkObj, start workers with createThreads, and stop them with destroyThreads, which by
 * default waits for the queue to empty first.
 */
using System.Collections.Generic;
using System.Threading;

namespace mitevex
{
	public class ThreadManager
	{
		public class WorkObject
		{
			/// <summary>
			/// The manager only sets starting values; the callback, which receives this object, is
			/// the only code here that can update finished or ret.
			/// </summary>
			public bool finished = false;
			public object req;
			public object ret;
		}
		
		public delegate object onWorkDelegate(object work);
		
		public class ThreadWorker
		{
			public bool isRunning;
			private ThreadManager mManager;

			public ThreadWorker(ThreadManager tm) {
				mManager = tm;
				isRunning = true;
			}

			public void run() {
				while (isRunning) {
					object work = mManager.popWork();
					if (work != null) {
						mManager.onWork(work);
					}
					// The worker sleeps 100 ms after every poll, even when it processed an item,
					// so each thread takes about ten items per second at most.
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		private ThreadManager.onWorkDelegate onWork;
		private List<KeyValuePair<Thread, ThreadWorker>> mThreads = new List<KeyValuePair<Thread, ThreadWorker>>();
		private Queue<object> mQueue = new Queue<object>();

		public ThreadManager(ThreadManager.onWorkDelegate cb) {
			onWork = cb;
		}

		public WorkObject pushWorkObj(object req) {
			ThreadManager.WorkObject wo = new ThreadManager.WorkObject();
			wo.finished = false;
			wo.req = req;
			wo.ret = null;
			pushWork(wo);
			return wo;
		}
		
		public void pushWork(object work) {
			lock(mQueue) {
				mQueue.Enqueue(work);
			}
		}

		public object popWork() {
			lock(mQueue) {
				if (mQueue.Count > 0) {
					return mQueue.Dequeue();
				}
			}
			return null;
		}
		
		public int workNum() {
			return mQueue.Count;
		}

		/// <summary>
		/// Existing workers are stopped first, which blocks until the queue is empty.
		/// </summary>
		public void createThreads(int num) {
			destroyThreads(false);
			for (int i = 0; i < num; i++) {
				ThreadWorker w = new ThreadWorker(this);
				Thread t = new Thread(w.run);
				mThreads.Add(new KeyValuePair<Thread, ThreadWorker>(t, w));
				t.Start();
			}
		}

		public void destroyThreads(bool forceQuit = false) {
			if (!forceQuit) {
				// An empty queue means only that every item was taken; workers may still be
				// running their last item, and the Join below waits for it.
				while (workNum() > 0) {
					Thread.Sleep(1000);
				}
			}
			foreach (KeyValuePair<Thread, ThreadWorker> item in mThreads) {
				item.Value.isRunning = false;
				if (item.Key.IsAlive) {
					item.Key.Join();
				}
			}
			mThreads.Clear();
		}
	}
}
