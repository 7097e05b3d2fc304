/*
 * Holds the state of one run of queued actions in a session: a base queue seeded with the first
 * item, a stack of nested queues, the field sets collected so far and a stack of frames.
 * ActionItem.ExecuteIn creates the context when the session has none. CurrentQueue, ActiveQueue
 * and ExecutionMode resolve through the top nested queue when there is one, otherwise through the
 * base queue. PushFrame, TrackRowset and PopAndNotify are used in that order: rowsets touched
 * while a frame is on top are recorded, and when the frame is popped each of them is compacted
 * against the rowset passed in.
 */
using System;

namespace App.Data {
	internal class ActionContext {
		/// <summary>
		/// One entry of the frame stack: the rowset that pushed it, plus the distinct other rowsets
		/// tracked while it was on top.
		/// </summary>
		internal class Frame {
			internal BaseRowset Source;

			internal System.Collections.ArrayList PendingRowsets = new System.Collections.ArrayList();
			public Frame() {
			}
		}

		private System.Threading.Thread ownerThread;
		private ActionQueue baseQueue;
		private System.Collections.Stack nestedQueues;
		private C1.Data.Internal.RowsetSession session;

		private RowFieldSetCollection fieldSetStore;
		private System.Collections.Stack frames;

		/// <summary>
		/// Registers with the item's session and seeds the base queue, so the item is both its head
		/// and its current item. The queue takes its phase from the session's current execution
		/// mode.
		/// </summary>
		internal ActionContext(ActionItem actionItem) { 
			session = actionItem.ActiveSession;
			session.RegisterContext(this);
			baseQueue = new ActionQueue(this, null, null);
			baseQueue.QueuePhase = session.CurrentExecutionMode;
			baseQueue.Enqueue(actionItem);
			baseQueue.Current = actionItem;
			ownerThread = System.Threading.Thread.CurrentThread;
		}

		
		/// <summary>
		/// Runs the item at once in a new queue linked back to the queue that was current at call
		/// time. The pop in finally keeps CurrentQueue correct even when processing throws.
		/// </summary>
		internal void ExecuteNested(ActionItem actionItem) {
			if (nestedQueues == null) { 
				nestedQueues = new System.Collections.Stack();
			}
			ActionQueue queue = new ActionQueue(this, null, CurrentQueue);
			queue.Enqueue(actionItem);
			queue.Current = actionItem;
			nestedQueues.Push(queue);
			try {
				queue.Process();
			}
			finally {
				nestedQueues.Pop();
			}
		}

		
		/// <summary>
		/// When the item's root is a RowUpdateBatch, the field goes straight to that batch.
		/// Otherwise it is gathered in a store created on first use, which the base queue hands on
		/// after it has run.
		/// </summary>
		internal void AddFieldSet(ActionItem actionItem, RowProxy row, BaseField field) {
			RowUpdateBatch calldsetwriter_actionItem = actionItem.RootItem as RowUpdateBatch;
			if (calldsetwriter_actionItem != null) {
				calldsetwriter_actionItem.QueueRowUpdate(row, field);
			}
			else {

				if (fieldSetStore == null) { 
					fieldSetStore = new RowFieldSetCollection();
				}
				fieldSetStore.AddField(row, field);
			}
		}

		
		internal void PushFrame(BaseRowset rowset) { 
			if (frames == null) { 
				frames = new System.Collections.Stack();
			}
			Frame bkState = new Frame();
			bkState.Source = rowset;
			frames.Push(bkState);
		}

		
		/// <summary>
		/// Needs a matching PushFrame; with no frame on the stack this throws.
		/// </summary>
		internal Frame PopFrame() { 
			Frame bkState = (Frame)frames.Pop();
			return bkState;
		}

		
		/// <summary>
		/// Does nothing when no frame is active. The frame's own source and rowsets already listed
		/// are skipped, so each rowset is compacted at most once per frame.
		/// </summary>
		internal void TrackRowset(BaseRowset rowset) { 
			if (frames == null || frames.Count == 0) { 
				return;
			}
			Frame bkState = (Frame)frames.Peek();
			if ((!object.ReferenceEquals(rowset, bkState.Source)) && 
				(bkState.PendingRowsets.IndexOf(rowset) == -1)) { 
				bkState.PendingRowsets.Add(rowset);
			}
		}

		
		/// <summary>
		/// Pops the top frame and runs a RowsetCompactor for each rowset tracked under it, in
		/// tracking order, with the given rowset as the second argument.
		/// </summary>
		internal void PopAndNotify(BaseRowset rowset) {
			Frame bkState = PopFrame();
			for (int i = 0; i < bkState.PendingRowsets.Count; i++) { 
				BaseRowset relatedRowset = (BaseRowset)bkState.PendingRowsets[i];
				RowsetCompactor syncChildrenToParent = new RowsetCompactor(relatedRowset, rowset, true);
				syncChildrenToParent.Compact();
			}
		}

		internal C1.Data.Internal.RowsetSession Session {
			get  {
				return session;
			}
		}

		internal ActionQueue CurrentQueue {
			get  {
				if (nestedQueues == null || nestedQueues.Count == 0) { 
					return baseQueue;
				}
				else { 
					return (ActionQueue)nestedQueues.Peek();
				}
			}
		}

		/// <summary>
		/// Follows the current item's child queues down from CurrentQueue, so it returns the
		/// deepest queue that is running.
		/// </summary>
		internal ActionQueue ActiveQueue {
			get  {
				return CurrentQueue.InnermostQueue;
			}
		}

		internal System.Threading.Thread OwnerThread {
			get  {
				return ownerThread;
			}
		}

		internal ActionQueue BaseQueue {
			get  {
				return baseQueue;
			}
		}

		internal RowFieldSetCollection FieldSetStore {
			get  {
				return fieldSetStore;
			}
			set  {
				fieldSetStore = value;
			}
		}

		/// <summary>
		/// Reads and writes the phase of CurrentQueue, so a mode set during nested execution is
		/// lost when that nested queue is popped.
		/// </summary>
		internal EditMode ExecutionMode {
			get  {
				return CurrentQueue.QueuePhase;
			}
			set  {
				CurrentQueue.QueuePhase = value;
			}
		}
	}
}
