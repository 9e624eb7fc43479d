/*
 * Singleton built at type load around a ConcurrentQueue. The update worker enqueues status text
 * from its thread while the UI timer dequeues it in FIFO order.
 */
using System;
using System.Collections.Concurrent;

namespace AlleMex {
	public class MessageMgr {
		private static readonly MessageMgr m_MsgMgr = new MessageMgr();
		private ConcurrentQueue<string> m_MsgQueue = new ConcurrentQueue<string>();

		public static MessageMgr Instance {
			get { return m_MsgMgr; }
		}

		public void EnqueueMsg(string Msg) {
			m_MsgQueue.Enqueue(Msg);
		}

		public bool DequeueMsg(out string Msg) {
			return m_MsgQueue.TryDequeue(out Msg);
		}
	}
}
