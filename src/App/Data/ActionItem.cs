/*
 * Base of every queued action. ExecuteIn either starts a new ActionContext and processes its base
 * queue, or, when the session already has a context, places the item in an existing queue
 * according to the edit mode. Process prepares the item once and lets its target rowset visit it
 * once. It then runs the child queue built by AttachChild between BeforeChildren and
 * AfterChildren, or calls Apply when no children were attached. Each child shares the context and
 * the root item of the item that attached it.
 */
namespace App.Data {
	internal abstract class ActionItem {
		protected C1.Data.Internal.RowsetSession Session;
		protected ActionContext Context;
		protected BaseRowset RowsetTarget;
		
		/// <summary>
		/// Next links items within one queue. Parent is the item this one was linked after, not the
		/// owner of a child queue.
		/// </summary>
		protected ActionItem Next;
		protected ActionItem Parent;
		
		protected ActionQueue Queue;
		protected ActionQueue Children;

		/// <summary>
		/// Root of the spawning tree. Each item starts as its own root, and AttachChild copies the
		/// attaching item's root into the child.
		/// </summary>
		protected ActionItem Owner;

		protected bool IsEnabled;
		protected bool IsRegistered;
		protected bool IsPrepared;

		protected ActionPhase Phase = ActionPhase.Default;
		
		internal ActionItem(C1.Data.Internal.RowsetSession session, BaseRowset rowset, ActionPhase phase) { 
			Session = session;
			RowsetTarget = rowset;
			Phase = phase;
			Owner = this;
			IsEnabled = true;
		}

		
		/// <summary>
		/// When a context exists, the Nested argument is replaced by the context's ExecutionMode.
		/// When a new context is created, the argument is not used.
		/// </summary>
		internal void Execute() {

			ExecuteIn(true, EditMode.Nested);
		}

		
		internal void ExecuteIn(bool isStandard, EditMode queueMode) { 

			// EnterChange and ExitChange are paired through finally, so every path reaches ExitChange.
			Session.EnterChange();
			try { 

				Context = Session.GetActionContext();
				// With no context yet, this item becomes the head of a new base queue and runs
				// now. The context is removed from the session afterwards, even if processing
				// throws.
				if (Context == null) { 
					Context = new ActionContext(this); 
					try {
						Context.CurrentQueue.Process();
					}
					finally {
						Session.RemoveContext(Context);
					}
				}
				else { 
					// Standard callers follow the mode of the current queue, while other callers
					// keep their own. AfterCurrent and Append only link the item, so it runs later
					// when that queue's loop reaches it; Nested runs it before returning.
					if (isStandard) { 
						queueMode = Context.ExecutionMode;
					}
					switch (queueMode) { 
						case EditMode.AfterCurrent:
							Context.ActiveQueue.LinkAfter(Context.ActiveQueue.Current, this);
							break;
						case EditMode.Append:
							Context.CurrentQueue.Enqueue(this);
							break;
				
						case EditMode.RootAfterCurrent:
							// The root modes bypass nested queues and target the base queue, or
							// the base queue's innermost child queue for RootAfterCurrent.
							Context.BaseQueue.InnermostQueue.LinkAfter(Context.BaseQueue.InnermostQueue.Current, this);
							break;
						case EditMode.RootAppend:
							Context.BaseQueue.Enqueue(this);
							break;
				
						case EditMode.Nested:
							Context.ExecuteNested(this);
							break;
					}
				}
			}
			finally {
				Session.ExitChange();
			}
		}

		
		internal virtual void Process() {
			// Preparation and the rowset visit happen only while no children exist and only once.
			// AttachChild can preset the Prepared and Registered flags to skip them.
			if (Children == null) { 
				if (!IsPrepared) { 
					Prepare();
				}
				IsPrepared = true;
				if (Children == null && RowsetTarget != null && IsRegistered == false) { 
					RowsetTarget.Visit(this);
				}
				IsRegistered = true;
			}

			// Prepare or the rowset visit may have attached children, so this is tested again.
			if (Children != null) { 
				BeforeChildren();
				Children.Process();
				AfterChildren(); 
			}
			else { 
				Apply(); 
			}
		}

		internal virtual void Apply() {
		}

		internal virtual void BeforeChildren() {
		}

		internal virtual void AfterChildren() {
		}

		internal virtual void Prepare() {
		}


		internal virtual int FieldCount {
			get  {
				return 0; // overridden by subclasses
			}
		}

		internal virtual BaseField GetField(int index) {
			return null;
		}

		internal virtual bool MatchesRelation(RowsetRelation rel) {
			return false;
		}

		/// <summary>
		/// Returns null and attaches nothing when CreateItem gives null or a disabled item.
		/// </summary>
		internal ActionItem Spawn(BaseRowset rowset, RowProxy row, int fieldOrdinal, ActionPhase phase, bool connectForward, bool insertAfter) {
			ActionItem newActionItem = CreateItem(rowset, row, fieldOrdinal, phase);
			if (newActionItem != null && newActionItem.Enabled) { 
				AttachChild(newActionItem, connectForward, insertAfter);
				return newActionItem;
			}
			return null;
		}

		
		/// <summary>
		/// The two flags become the child's Registered and Prepared states, so true skips the
		/// rowset visit or Prepare when the child runs. The child queue is created on first use,
		/// with this item as its parent.
		/// </summary>
		internal void AttachChild(ActionItem newActionItem, bool connectForward, bool insertAfter) {

			newActionItem.OwnerContext = Context;
			newActionItem.RootItem = Owner;

			newActionItem.Registered = connectForward;
			newActionItem.Prepared = insertAfter;


			if (Children == null) { 
				
				Children = new ActionQueue(Context, this, null);
			}

			Children.Enqueue(newActionItem);
		}

		internal abstract ActionItem CreateItem(BaseRowset rowset, RowProxy row, int fieldOrdinal, ActionPhase phase);
		
		
		internal void Notify(BaseRowset rowset, RowProxy row, DependencyState dependents, System.ComponentModel.ListChangedType changeType, BaseRowset sourceRowset, RowProxy sourceRow, BaseField sourceField, RowsetRelation sourceRef) {

			// Queue is set only once the item has been linked into a queue, so Notify needs that
			// to have happened first.
			Queue.AddChange(new RowChange(rowset, row, dependents, changeType, sourceRowset, sourceRow, sourceField, sourceRef));
		}

		
		internal void SetQueue(ActionItem parent, ActionQueue prevLevelQueue) {

			Queue = prevLevelQueue;
			Parent = parent;

			if (parent != null) { 
				// The new item takes its predecessor's old successor; LinkAfter then points the
				// predecessor at this item, which splices it in.
				Next = parent.NextItem;
			}
		}

		
		internal void SetNext(ActionItem nextAction) {

			Next = nextAction;
		}

		// accessors
		internal ActionContext OwnerContext {
			get  {
				return Context;
			}
			set  {
				Context = value;
			}
		}

		internal ActionQueue ChangeQueue {
			get  {
				return Queue;
			}
		}

		internal ActionQueue ChildQueue {
			get  {
				return Children;
			}
		}

		internal C1.Data.Internal.RowsetSession ActiveSession {
			get  {
				return Session;
			}
		}

		internal BaseRowset TargetRowset {
			get  {
				return RowsetTarget;
			}
		}

		internal ActionPhase ActivePhase {
			get  {
				return Phase;
			}
		}

		internal ActionItem NextItem {
			get  {
				return Next;
			}
		}

		internal ActionItem ParentItem {
			get  {
				return Parent;
			}
		}

		internal ActionItem RootItem {
			get  {
				return Owner;
			}
			set  {
				Owner = value;
			}
		}

		internal bool Registered {
			get  {
				return IsRegistered;
			}
			set  {
				IsRegistered = value;
			}
		}

		internal bool Prepared {
			get  {
				return IsPrepared;
			}
			set  {
				IsPrepared = value;
			}
		}

		internal bool Enabled {
			get  {
				return IsEnabled;
			}
		}
	}
}
