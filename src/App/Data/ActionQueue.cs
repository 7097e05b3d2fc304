/*
 * A singly linked queue of action items, walked from head to tail by Process, plus the row changes
 * and refreshers gathered while it runs. A child queue, one that has a parent item, passes its
 * collected changes up to the queue its parent sits in. A queue without a parent also turns the
 * context's collected field sets into a RowUpdateBatch or hands them to the session, and then
 * raises merged ListChanged notifications through FlushChanges. Items linked after the last
 * processed item during that flush run in a second pass, followed by another flush. MergeChange
 * folds each new change into a matching entry for the same target rowset where it can.
 */
namespace App.Data {
	internal class ActionQueue {
		private ActionContext context;
		private ActionItem parent;
		
		/// <summary>
		/// Set only for queues made by ActionContext.ExecuteNested; exposed through PreviousQueue.
		/// </summary>
		private ActionQueue previousQueue;
		private ActionItem head;
		private ActionItem tail;
		private ActionItem current;

		private System.Collections.ArrayList changes;
		private System.Collections.ArrayList refreshers;

		private EditMode queuePhase = EditMode.Nested;

		internal ActionQueue(ActionContext ctxt, ActionItem parent, ActionQueue prevLevelQueue) { 
			context = ctxt;
			this.parent = parent;
			previousQueue = prevLevelQueue;
		}
		
		internal void Enqueue(ActionItem actionItem) {
			LinkAfter(tail, actionItem);
		}

		
		/// <summary>
		/// Inserts newActionItem after actionItem; Enqueue passes the tail, which is null on an
		/// empty queue, so the first item becomes head, tail and current. Example: with A then B
		/// queued, LinkAfter(A, X) gives X the successor B through SetQueue, points A at X, and
		/// leaves B as the tail.
		/// </summary>
		internal void LinkAfter(ActionItem actionItem, ActionItem newActionItem) {
			newActionItem.SetQueue(actionItem, this);
			if (actionItem != null) { 
				actionItem.SetNext(newActionItem);
			}
			if (head == null) { 
				current = newActionItem;
			}
			if (object.ReferenceEquals(actionItem, tail)) { 
				tail = newActionItem;
			}
			if (actionItem == null) { 
				head = newActionItem;
			}
		}

		
		internal void Process() {
			ActionItem lastActionItem = null;

			// Each item's NextItem is read after it runs, so items it links after itself are
			// processed in this same loop.
			current = head;
			while (current != null) {
				lastActionItem = current;
				current.Process();
				current = current.NextItem;
			}

			// A child queue stops here after handing its changes to the parent item's queue, and
			// raises nothing itself.
			if (parent != null) { 
				if (changes != null) { 
					for (int i = 0; i < changes.Count; i++) {
						RowChange rowsetAction = (RowChange)changes[i];
						parent.ChangeQueue.AddChange(rowsetAction);
					}
					return; 
				}
			}
			else { 
				if (context.FieldSetStore != null) { 
					// Collected field sets go to the session when ChangeInProgress is set. Otherwise they
					// become a RowUpdateBatch that runs on this queue at once.
					if (context.Session.ChangeInProgress) { 
					
						context.Session.AddPendingFieldSets(context.FieldSetStore);
					}
					else { 
					
						RowUpdateBatch dswrActionItem = new RowUpdateBatch(context.Session, context.FieldSetStore, ActionPhase.Default);
						// The store is detached before the batch runs, so any field set added
						// during the run starts a new store rather than changing the one being
						// written.
						context.FieldSetStore = null;
						Enqueue(dswrActionItem);
						current = dswrActionItem;
						while (current != null) { 
							lastActionItem = current;
							current.Process();
							current = current.NextItem;
						}
					}
				}

				FlushChanges(); 

				// Items that FlushChanges linked after the last processed item run in a second
				// pass. The change and refresher lists are cleared first, so the earlier
				// notifications are not raised again.
				if (lastActionItem.NextItem != null) { 
					if (changes != null) { 
						changes.Clear(); 
					}
				
					if (refreshers != null) { 
						refreshers.Clear(); 
					}

					current = lastActionItem.NextItem;
					while (current != null) { 
						current.Process();
						current = current.NextItem;
					}
				
					FlushChanges();
				}
			}
		}

		
		internal bool AddChange(RowChange rowsetAction) {
			return MergeChange(rowsetAction, false);
		}

		
		/// <summary>
		/// Returns true when the change was appended or widened an existing entry, and false when
		/// an entry already covered it. The first entry with the same target rowset absorbs the
		/// change; unless includeDuplicates is set, that entry must also have the same source
		/// rowset, row, field and relation. When nothing matches, the change is appended.
		/// </summary>
		internal bool MergeChange(RowChange rowsetAction, bool includeDuplicates) {

			if (changes == null) { 
				changes = new System.Collections.ArrayList();
			}

			int count = 0;

			for (int i = 0; i < changes.Count; i++) {
				RowChange dupRowsetAction = (RowChange)changes[i];
				if (object.ReferenceEquals(dupRowsetAction.TargetRowset, rowsetAction.TargetRowset)) { 
					
					if (includeDuplicates || 
						(object.ReferenceEquals(dupRowsetAction.SourceRowset, rowsetAction.SourceRowset) && 
						object.ReferenceEquals(dupRowsetAction.SourceRow, rowsetAction.SourceRow) && 
						object.ReferenceEquals(dupRowsetAction.SourceField, rowsetAction.SourceField) && 
						object.ReferenceEquals(dupRowsetAction.SourceRef, rowsetAction.SourceRef)
						)) { 
						
						bool notNeeded = false;

						// When two ItemChanged entries name different rows, the entry widens to
						// the whole list. Example: entries for rows 3 and 5 of one rowset become a
						// single entry with Row null, Dependents Pending and no source.
						if (dupRowsetAction.ChangeType == rowsetAction.ChangeType && (rowsetAction.ChangeType == System.ComponentModel.ListChangedType.ItemChanged)) { 

							// An entry for the whole list that has been spread already covers the new
							// one: spreading it again would pass changes back and forth for ever between
							// two rowsets whose calculations read each other.
							if (rowsetAction.Dependents == DependencyState.Pending && dupRowsetAction.Row != null) { 
								if (dupRowsetAction.Dependents != DependencyState.Pending) {
									notNeeded = true;
								}
								dupRowsetAction.Dependents = DependencyState.Pending;
							}

							if (!object.ReferenceEquals(dupRowsetAction.Row, rowsetAction.Row)) { 
								if (dupRowsetAction.Row != null) { 
									notNeeded = true;
								}
							
								dupRowsetAction.Row = null; 
								dupRowsetAction.Dependents = DependencyState.Pending;

								dupRowsetAction.SourceRowset = null; 
								dupRowsetAction.SourceRow = null; 
								dupRowsetAction.SourceField = null; 
								dupRowsetAction.SourceRef = null; 
							}
						}
						else if (dupRowsetAction.ChangeType == rowsetAction.ChangeType && (rowsetAction.ChangeType == System.ComponentModel.ListChangedType.ItemAdded)
							&& object.ReferenceEquals(dupRowsetAction.Row, rowsetAction.Row)
							&& dupRowsetAction.Dependents == rowsetAction.Dependents
							&& count == 0
							&& (context.Session.NotificationMode & ListChangedFlags.NotifyAddNewTwice) != 0
							) {
							// With the session's NotifyAddNewTwice flag, the first matching
							// ItemAdded for the same row and state is passed over and the scan
							// continues, so the new add can be appended as a second entry. A later
							// match, with count now 1, is merged as usual.
							count++;
							continue;
						}
						else if (!(((rowsetAction.ChangeType == System.ComponentModel.ListChangedType.ItemChanged) || (rowsetAction.ChangeType == System.ComponentModel.ListChangedType.ItemDeleted)) 
							&& object.ReferenceEquals(dupRowsetAction.Row, rowsetAction.Row) && dupRowsetAction.Dependents == rowsetAction.Dependents)) { 
						
							// A change or delete of the same row with the same dependency state is
							// already covered and returns false. Any other combination, such as an
							// ItemAdded meeting an ItemChanged entry, collapses the entry into a
							// Pending Reset of the whole list with no source. That counts as new
							// work unless the entry already was such a Reset.
							notNeeded = !(dupRowsetAction.ChangeType == System.ComponentModel.ListChangedType.Reset && dupRowsetAction.Dependents == DependencyState.Pending);

							dupRowsetAction.ChangeType = System.ComponentModel.ListChangedType.Reset;
							dupRowsetAction.Row = null; 
							dupRowsetAction.Dependents = DependencyState.Pending;

							dupRowsetAction.SourceRowset = null; 
							dupRowsetAction.SourceRow = null; 
							dupRowsetAction.SourceField = null; 
							dupRowsetAction.SourceRef = null; 
						}

						return notNeeded;
					}
				}
			}

			// No entry for this target and source matched, so the change becomes a new entry.
			changes.Add(rowsetAction);
			return true;
		}

		
		internal void AddRefresher(EventSink member) {
			// make sure Refresh is called once per member
			if (refreshers == null) { 
				refreshers = new System.Collections.ArrayList(); 
			}
			if (refreshers.IndexOf(member) == -1) { 
				refreshers.Add(member);
			}
		}

		
		/// <summary>
		/// Spreads each change to linked rowsets and value-linked relations, restarting the scan
		/// after any new addition until nothing changes. It then merges per target and raises
		/// ListChanged once per entry. Nothing is raised while the session's NotificationsBlocked flag is set.
		/// </summary>
		internal void FlushChanges() {

			if (context.Session.NotificationsBlocked) { 
			
				return;
			}

			if (changes != null) { 

				// cleanPass is set when spreading added or widened an entry, and the scan then
				// restarts from the top. Entries are marked NoOp before they spread, so an entry
				// spreads again only if a later merge sets it back to Pending; the loop ends after
				// a pass that adds nothing.
				bool cleanPass = true;

				while (cleanPass) {
					cleanPass = false;
					for (int i = 0; i < changes.Count; i++) {
						RowChange rowsetAction = (RowChange)changes[i];

						if (rowsetAction.Dependents != DependencyState.NoOp) { 
						
							rowsetAction.Dependents = DependencyState.NoOp;

							RowChange newAction;
							foreach (BaseRowset inheritingRowset in rowsetAction.TargetRowset.RowsetLinkList) {
								newAction = new RowChange(inheritingRowset, null, DependencyState.Pending, System.ComponentModel.ListChangedType.ItemChanged, null, null, null, null);
								if (AddChange(newAction)) { 
									cleanPass = true;
								}
							}
							RowChange newPeerAction;
							// Adds and deletes spread only through RowsetLinkList; only the other
							// change types reach value-linked relations.
							if (rowsetAction.ChangeType != System.ComponentModel.ListChangedType.ItemDeleted && rowsetAction.ChangeType != System.ComponentModel.ListChangedType.ItemAdded) {
						
								foreach (RowsetRelation sourceRef in rowsetAction.TargetRowset.ValueLinkList) { 
									newPeerAction = sourceRef.CreateChangeArgs(rowsetAction);
									if (newPeerAction != null && AddChange(newPeerAction)) { 
										cleanPass = true;
									}
								}
							}

							if (cleanPass) {
								break;
							}
						}
					}
				}

				// Merging again with includeDuplicates ignores the source fields. Changes to the
				// same target rowset therefore collapse into its first entry, apart from the
				// second ItemAdded that NotifyAddNewTwice lets through.
				System.Collections.ArrayList preAppliedRowsetActions = changes;
				changes = new System.Collections.ArrayList();

				for (int i = 0; i < preAppliedRowsetActions.Count; i++) {
					
					RowChange rowsetAction = (RowChange)preAppliedRowsetActions[i];

					MergeChange(rowsetAction, true); 
				}

				for (int i = 0; i < changes.Count; i++) {

					RowChange rowsetAction = (RowChange)changes[i];
					// A whole-list entry has no row and is raised with index -1.
					int index = (rowsetAction.Row == null) ? -1 : rowsetAction.Row.RowIndex2;

					// notify the world!
					rowsetAction.TargetRowset.RaiseListChangedCore(rowsetAction.ChangeType, index, DependencyState.NoOp, null, null, null, null, false);
				}
			}

			// Refreshers run even when no changes were collected, but not while notifications are
			// blocked.
			if (refreshers != null) {
				foreach (EventSink member in refreshers) { 
					member.Refresh(false);
				}
			}
		}

		
		internal ActionItem Parent {
			get  {
				return parent;
			}
		}

		
		internal ActionQueue PreviousQueue {
			get  {
				return previousQueue;
			}
		}

		
		internal EditMode QueuePhase {
			get  {
				return queuePhase;
			}
			set  {
				queuePhase = value;
			}
		}

		internal ActionItem Head {
			get  {
				return head;
			}
		}

		internal ActionItem Tail {
			get  {
				return tail;
			}
		}

		
		internal ActionItem Current {
			get  {
				return current;
			}
			set  {
				current = value;
			}
		}

		/// <summary>
		/// Descends through the current item's child queues one level at a time; it reads current,
		/// so the queue needs a current item.
		/// </summary>
		internal ActionQueue InnermostQueue {
			get  {
				if (current.ChildQueue != null) {
					return current.ChildQueue.InnermostQueue;
				}
				else {
					return this;
				}
			}
		}
	}
}
