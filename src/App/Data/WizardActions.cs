/*
 * Defines four row actions, each of which performs a different operation on one row depending on
 * its Phase. Only DuringValidation, VerifyingChanges and DuringUpdate do anything; every other
 * phase is a no-op. Each CreateItem returns a new instance of its own type for the given row and
 * phase, or null when the row is null. In the validation phase, any exception from the row call is
 * wrapped in DataActionCanceledException together with RowsetTarget.Table. ChildLoadStep also
 * queues constraint checks and related-row steps during validation, and TableAction acts only for
 * modify-disabled relations and writable targets.
 */
using System;

namespace App.Data 
{
	#region Action CommitStep
	//##################################################################
	internal class CommitStep : RowAction
	{
	//##################################################################
	#region Constructors
		internal CommitStep(RowProxy row, ActionPhase phase): base(row, phase)
	{
	}
	#endregion Constructors

	#region Action Logic Methods
		/// <summary>
		/// The rowset and at arguments are ignored; the new item takes only the row and phase
		/// passed in, not this instance's.
		/// </summary>
		internal override ActionItem CreateItem(BaseRowset rowset, 
			RowProxy row, int at, ActionPhase phase)
		{
			if (row == null)
			{
				return null;
			}
			return new CommitStep(row, phase);

		}

		/// <summary>
		/// Matches every relation, so this step is never filtered out by relation.
		/// </summary>
		internal override bool MatchesRelation(RowsetRelation relation)
		{
            return true;
		}

		internal override void Apply()
		{
			switch (this.Phase)
			{
				case ActionPhase.DuringValidation:
                    // Only this phase wraps failures; exceptions from EnterEdit or SaveRow
                    // propagate unchanged.
                    try
                    {
                        Row.CalculateRow();
                    }
                    catch (Exception socEx)
                    {
               			throw DataActionCanceledException.Wrap(RowsetTarget.Table, null, socEx);
                    }
					break;
				case ActionPhase.VerifyingChanges:
					Row.EnterEdit();
					break;
				case ActionPhase.DuringUpdate:
					Row.SaveRow();
					break;
				default:
					break;
			}
		}
	#endregion Action Logic Methods

	//##################################################################
	}
	#endregion

	#region Action ChildLoadStep
	//##################################################################
	internal class ChildLoadStep : RowAction
	{
	//##################################################################
		#region Constructors
		internal ChildLoadStep(RowProxy row, ActionPhase phase): base(row, phase)
		{
		}
		#endregion Constructors

		#region Action Logic Methods
		internal override ActionItem CreateItem(BaseRowset rowset, 
			RowProxy row, int at, ActionPhase phase)
		{
			if (row == null)
			{
				return null;
			}
			return new ChildLoadStep(row, phase);
		}

		/// <summary>
		/// Does nothing outside DuringValidation, so steps created for the other phases add no
		/// children.
		/// </summary>
		internal override void Prepare()
		{
			if (this.Phase != ActionPhase.DuringValidation)
			{
				return;
			}
			// DuringValidation: queue a check for every record constraint of the rowset
			if (RowsetTarget.RecordConstraintSet != null)
			{
				ConstraintAction constraint;
				// One ConstraintAction is attached per validator. If RecordConstraintSet is null,
				// no checks are queued, but the related rows are still spawned.
				foreach (ConstraintValidator validator in RowsetTarget.RecordConstraintSet.Validators)
				{
					constraint = new ConstraintAction(Row, validator, ActionPhase.DuringValidation);
					AttachChild(constraint, true, true);
				}
			}
			// DuringValidation: queue the same step for the related rows
			Spawn(Row.Rowset2, Row, -1, ActionPhase.DuringValidation, true, true);
		}

		internal override bool MatchesRelation(RowsetRelation relation)
		{
            return true;
		}

		internal override void Apply()
		{
			// Computed once before the switch; a null or empty ChangedChildIndexes list both count
			// as false. The same value feeds SetRowFlag during validation and SetReadOnly during
			// update.
			bool hasChangedChildren = Row.ChangedChildIndexes != null 
				&& Row.ChangedChildIndexes.Count != 0;
			switch (this.Phase)
			{
				case ActionPhase.DuringValidation:
					try
					{
						Row.SetRowFlag(hasChangedChildren);
					}
					catch (Exception socEx)
					{
						throw DataActionCanceledException.Wrap(RowsetTarget.Table, null, socEx);
					}
					break;
				case ActionPhase.VerifyingChanges:
                    // The row commits against its own Rowset2 and itself, with null as the third
                    // argument.
                    Row.CommitChanges(Row.Rowset2, Row, null);
					break;
				case ActionPhase.DuringUpdate:
                    Row.SetReadOnly(hasChangedChildren);
					break;
				default:
					break;
			}
		}
		#endregion Action Logic Methods

		//##################################################################
	}
	#endregion

	#region Action SaveStep
	//##################################################################
	internal class SaveStep : RowAction
	{
	//##################################################################
		#region Constructors
		internal SaveStep(RowProxy row, ActionPhase phase): base(row, phase)
		{
		}
		#endregion Constructors

		#region Action Logic Methods
		internal override ActionItem CreateItem(BaseRowset rowset, 
			RowProxy row, int at, ActionPhase phase)
		{
			if (row == null)
			{
				return null;
			}
			return new SaveStep(row, phase);
		}

		internal override bool MatchesRelation(RowsetRelation relation)
		{
            return true;
		}

		internal override void Apply()
		{
			switch (this.Phase)
			{
				case ActionPhase.DuringValidation:
					try
					{
						// A failure while clearing data cancels the action through the same
						// wrapper the other steps use.
						Row.ClearData();
					}
					catch (Exception socEx)
					{
						throw DataActionCanceledException.Wrap(RowsetTarget.Table, null, socEx);
					}
					break;
				case ActionPhase.VerifyingChanges:
					// Mirrors ChildLoadStep's VerifyingChanges call, but rejects the edit instead
					// of committing it.
					Row.RejectEditCore(Row.Rowset2, Row, null);
					break;
				case ActionPhase.DuringUpdate:
					Row.ReloadRow();
					break;
				default:
					break;
			}
		}
		#endregion Action Logic Methods

		//##################################################################
	}
	#endregion

	#region Action TableAction
	//##################################################################
	internal class TableAction : RowAction
	{
	//##################################################################
		#region Constructors
		internal TableAction(RowProxy row, ActionPhase phase): base(row, phase)
		{
		}
		#endregion Constructors

		#region Action Logic Methods
		internal override ActionItem CreateItem(BaseRowset rowset, 
			RowProxy row, int at, ActionPhase phase)
		{
			if (row == null)
			{
				return null;
			}
			return new TableAction(row, phase);
		}

		/// <summary>
		/// Unlike the other three steps, this one matches only relations whose IsModifyDisabled is
		/// true.
		/// </summary>
		internal override bool MatchesRelation(RowsetRelation relation)
		{
            return relation.IsModifyDisabled;
		}

		internal override void Apply()
		{
		    // A read-only target returns before the switch, so no phase runs and nothing is
		    // wrapped or thrown here.
		    if(RowsetTarget.IsReadOnly)
		        return;
			switch (this.Phase)
			{
				case ActionPhase.DuringValidation:
					try
					{
						Row.UnlinkRow();
					}
					catch (Exception socEx)
					{
						// Unlink failures surface as a canceled action; MarkForModification and
						// NotifyRowChanged are not wrapped.
						throw DataActionCanceledException.Wrap(RowsetTarget.Table, null, socEx);
					}
					break;
				case ActionPhase.VerifyingChanges:
					Row.MarkForModification();
					break;
				case ActionPhase.DuringUpdate:
					Row.NotifyRowChanged();
					break;
				default:
					break;
			}
		}
		#endregion Action Logic Methods

		//##################################################################
	}
	#endregion


}
