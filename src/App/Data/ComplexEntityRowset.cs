/*
 * Acts as the hidden definition rowset behind a ComplexRowset. It has no storage of its own: every
 * column it defines is created on the owning ComplexRowset's table, including the field columns
 * and the integer (or integer plus long) row-number column added for each link. Links form a tree
 * rooted at firstLink. The root's NextLink chain sets the order of key fields and picks the last
 * link, which handles deletes and the add/delete permissions. Rows are ComplexRow objects appended
 * by AddRow at the same positions as the owning rowset's rows, and SetRowIndex and RemoveSlot keep
 * the two lists paired.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using C1.Data.SchemaObjects;
using App.Data;

namespace App.Data
{
	internal class ComplexEntityRowset : BaseRowset
	{
		/// <summary>
		/// Owning view: its storage table receives every column created here, and slot removal is
		/// handed to it.
		/// </summary>
		private ComplexRowset complexRowset;
		private LinkRelation firstLink;
		/// <summary>
		/// Set by Attach when a link before the last one in the chain references the same rowset as
		/// the last link; it makes AllowDelete return false.
		/// </summary>
		bool hasRepeatedRowset;

		internal ComplexEntityRowset(ComplexRowset complexDiagramEntity, string name, C1.Data.SchemaObjects.CompositeTable entity) : base(name, entity)
		{
			this.complexRowset = complexDiagramEntity;
		}

		internal LinkRelation CreateLink(SimpleRowset rowset, LinkNode parent, C1.Data.SchemaObjects.TableView view, DataRelation relation, string name)
		{
			// The first link created becomes the root and is not attached to parent, so parent is
			// ignored on that call; later links become children of parent. Each link gets a new
			// int column on the owning rowset, and the linked rowset registers the link as a value
			// link.
			if (firstLink == null) {
				firstLink = new LinkRelation(this, rowset, view, this.complexRowset.AddRefColumn(BaseRowset.IntType), relation, name);
				rowset.RegisterValueLink(firstLink);
				return firstLink;
			}
			LinkRelation newLink = new LinkRelation(this, rowset, view, this.complexRowset.AddRefColumn(BaseRowset.IntType), relation, name);
			parent.AddChildLink(newLink);
			rowset.RegisterValueLink(newLink);
			return newLink;
		}

		internal ChildRelation2 CreateDualKeyLink(SimpleRowset rowset, LinkNode parent, C1.Data.SchemaObjects.TableView view, DataRelation relation, string name)
		{
			// Dual-key links get two row-number columns on the owning rowset, an int one and a
			// long one. They are always placed under parent and never become the root.
			ChildRelation2 newLink = new ChildRelation2(this, rowset, view, this.complexRowset.AddRefColumn(BaseRowset.IntType), this.complexRowset.AddRefColumn(BaseRowset.LongType), relation, name);
			parent.AddChildLink(newLink);
			rowset.RegisterValueLink(newLink);
			return newLink;
		}

		internal BaseField CreateFieldDefinition(C1.Data.SchemaObjects.TableField field)
		{
			BaseField result = new StorageField(field, complexRowset.AddColumn(field.Name, field.Type));
			Columns.AddField(result);
			return result;
		}

		internal RelatedField CreateProxyField(C1.Data.SchemaObjects.TableField field, BaseField sourceField, RowsetRelation relation)
		{
			// An explicit relation is used only when it is a link node; otherwise the tree is
			// searched for the link that references the source field's rowset.
			LinkNode link = relation as LinkNode;
			if (link == null) {
				link = FindLinkFor(sourceField.Rowset);
			}
			RelatedField result = new RelatedField(field, link, sourceField.Ordinal);
			Columns.AddField(result);
			return result;
		}

		/// <summary>
		/// Storage lives in the owning ComplexRowset, not in this definition.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public override BaseRowset StorageRowset
		{
			get
			{
				return complexRowset;
			}
		}

		internal override void Attach(C1.Data.Internal.RowsetSession session, DataSet dataSet)
		{
			base.Attach(session, dataSet);

			// Compares each link before the last in the NextLink chain with the last one; for a
			// chain A, B, A the first link matches and the flag is set. The loop stops short of
			// the last link so it is never compared with itself, and it does nothing when there
			// are no links.
			LinkRelation lastLink = LastLink();
			for (LinkRelation link = firstLink; link != null && link.NextLink() != null; link = link.NextLink()) {
				if (link.ReferencedRowset == lastLink.ReferencedRowset) {
					hasRepeatedRowset = true;
				}           
			}
		}

		internal override RowProxy WrapRow(StorageRow storageRow)
		{
			// Rows are not wrapped here; ComplexRowset.WrapRow adds them through AddRow instead.
			return null;
		}

		internal override void OnRowAdded(int index)
		{
			// Needs at least one link: the add is propagated through the link tree from the root
			// before the new row is marked as being added.
			firstLink.PropagateRowAdded(index, null);
			RowProxy row = (RowProxy) RowList[index];
			row.IsAddingNew = true;
		}

		internal override void CommitRow(int index)
		{
			firstLink.PropagateRowCommitted(index, null);
		}

		internal override void DeleteInTransaction(BaseRowset source, int index, bool cascade, bool notify)
		{
			// Deletes go through the last link of the chain, not the root.
			LastLink().DeleteLinkedRow(source, index, cascade, notify);
		}

		internal override void RemoveSlot(int index)
		{
			complexRowset.RemoveSlot(index);
		}
		
		internal override void SetRowIndex(int index, int newIndex)
		{
			// The owning view is renumbered too, so both rowsets keep the same position for each
			// row.
			base.SetRowIndex(index, newIndex);
			complexRowset.SetRowIndex(index, newIndex);
		}

		internal override int MapIndex(BaseRowset target, int index)
		{
			if (target == this)	return index;
			// Other rowsets are mapped through the link in the tree that references them; -1 when
			// none does.
			LinkNode link = FindLinkFor(target);
			if (link == null) return -1;

			return link.GetReferencedRowNo(index);
		}

		internal override void PrepareRows()
		{
			// A non-null FieldArray means the key fields are already built. It stays null, and the
			// next call tries again, when a linked rowset has no fields yet or nothing matches.
			if (FieldArray != null) return;

			ArrayList fields = new ArrayList();
			// Key fields are collected link by link along the NextLink chain, the root's matches
			// first; links to rowsets with 2 and 1 key fields give up to 3 fields. FindRow depends
			// on this order.
			for (LinkRelation link = firstLink; link != null; link = link.NextLink()) {
				link.ReferencedRowset.PrepareRows();
				BaseField[] sourceFields = link.ReferencedRowset.Fields;
				if (sourceFields == null) {
					return;
				}
				RelatedField[] matchedFields = ColumnList.FindLinks(sourceFields, link);
				if (matchedFields != null) {
					for (int i = 0; i < matchedFields.Length; i ++) {
						if (matchedFields[i] != null) {
							fields.Add(matchedFields[i]);
						}					
					}
				}
			}
			if (fields.Count == 0) return;			
			FieldArray = new BaseField[fields.Count];
			for (int i = 0; i < fields.Count; i ++) {
				FieldArray[i] = (BaseField) fields[i];
			}
		}

		internal override int FindRow(Object[] keyValues)
		{
			BaseField[] fields = Fields;
			if (fields == null || fields.Length == 0) {
				return -1;
			}
			// The leading key values belong to the root link's rowset. With 2 root key fields and
			// 4 fields in all, keyValues[0] and keyValues[1] locate the root row, and a candidate
			// is accepted only if fields 2 and 3 hold keyValues[2] and keyValues[3].
			SimpleRowset keyRowset = (SimpleRowset) firstLink.ReferencedRowset;
			BaseField[] keyFields= keyRowset.Fields;
			if (keyFields == null || keyFields.Length == 0) {
				return -1; 
			}
			Object[] firstKeyValues = new Object[keyFields.Length];
			for (int i = 0; i < keyFields.Length; i ++) {
				firstKeyValues[i] = keyValues[i];
			}

			
			int keyRow = keyRowset.FindRow(firstKeyValues);
			if (keyRow == -1) return -1;

			ArrayList candidates = new ArrayList();
			// Gathers the rows that the root link ties to keyRow; the first candidate matching all
			// remaining key values wins.
			firstLink.CollectMatchingRows(candidates, keyRow);

			if (candidates.Count == 0) return -1;
			for (int i = 0; i < candidates.Count; i ++) {
				int candidate = (int) candidates[i];
				bool matches = true;
				for (int j = keyFields.Length; matches && j < fields.Length; j ++) {
					if (!(fields[j].GetCurrentValue(candidate)).Equals(keyValues[j])) {
						matches = false;						
					}
				}
				if (matches) {
					return candidate;
				}
			}					
			return -1;
		}

		internal override void Visit(ActionItem action)
		{
			RowAction rowAction = action as RowAction;
			FieldAction fieldAction = action as FieldAction;
			
			RowProxy row = rowAction == null ? null : rowAction.ActionRow;
			int fieldIndex = fieldAction == null ? -1 : fieldAction.FieldIndex;
			BaseField field = fieldIndex == -1 ? null : ColumnList[fieldIndex];

			// Phases nest: Before here, Before on linked rowsets, Perform here, After on linked
			// rowsets, then After here.
			action.Spawn(this, row, fieldIndex, ActionPhase.Before, true, false);		
			VisitLinks(action, row, ActionPhase.Before);
			action.Spawn(this, row, fieldIndex, ActionPhase.Perform, true, false);		
			VisitLinks(action, row, ActionPhase.After);
			action.Spawn(this, row, fieldIndex, ActionPhase.After, true, false);		
		}

		/// <summary>
		/// Field actions are spawned on each acted field's linked rowset, using the referenced
		/// field's ordinal and the row mapped from this row. Actions without fields go to every
		/// child link node the action matches, with no field. A null row or a mapped index of -1
		/// spawns with a null row.
		/// </summary>
		private void VisitLinks(ActionItem action, RowProxy row, ActionPhase phase)
		{
			if (action.FieldCount != 0) {
				for (int i = 0; i < action.FieldCount; i ++) {
					RelatedField field = action.GetField(i) as RelatedField;
					if (field != null) {
						int fieldIndex = field.ReferencedField.Ordinal;
						int rowIndex = row == null ? -1 : field.GetReferencedRowNo(row.RowIndex2);
						RowProxy linkedRow = rowIndex == -1 ? null : (RowProxy) field.ReferencingRowset.Rows[rowIndex];
						action.Spawn(field.ReferencingRowset, linkedRow, fieldIndex, phase, true, false);
					}
				}
			}
			else {
				foreach (RowsetRelation relation in ChildLinks) {
					LinkNode node = relation as LinkNode;
					if (node != null) {																		 
						if (action.MatchesRelation(relation)) {
							int rowIndex = row == null ? -1 : relation.GetReferencedRowNo(row.RowIndex2);
							RowProxy linkedRow = rowIndex == -1 ? null : (RowProxy) relation.ReferencedRowset.Rows[rowIndex];
							action.Spawn(relation.ReferencedRowset, linkedRow, -1, phase, true, false);
						}
					}
				}
			}
		}

		internal void AddRow(StorageRow storageRow)
		{
			// Each row gets its own clone of the entity's user data row, pointed back at the
			// ComplexRow that wraps the storage row.
			C1DataRow dataRow = TableEntity.UserDataRow.CloneRow();
			ComplexRow row = new ComplexRow(this, storageRow, dataRow);
			dataRow.InnerRow = row;
			Rows.Add(row);
		}

		internal void RemoveRow(int index)
		{
			Rows.RemoveItemAt(index);
		}

		/// <summary>
		/// Follows the NextLink chain from the root and returns null when no link exists.
		/// </summary>
		internal LinkRelation LastLink()
		{
			LinkRelation last = null;
			for (LinkRelation link = firstLink; link != null; link = link.NextLink()) {
				last = link;
			}
			return last;
		}

		internal LinkNode FindLinkFor(BaseRowset rowset)
		{
			return FindLinkRecursive(firstLink, rowset);
		}

		/// <summary>
		/// Depth-first: a node is checked before its children, in child order, so the first match
		/// in that order wins. Null means no link in this subtree references the rowset.
		/// </summary>
		internal LinkNode FindLinkRecursive(LinkNode node, BaseRowset rowset)
		{
			if (node.ReferencedRowset == rowset) return node;

			for (int i = 0; i < node.ChildLinkCount; i ++) {
				LinkNode child = node.GetChildLink(i); 
				LinkNode found = FindLinkRecursive(child, rowset);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		internal ComplexRowset ComplexDefinition
		{
			get
			{
				return complexRowset;
			}
		}

		internal LinkRelation FirstLinkNode
		{
			get
			{
				return firstLink;
			}
		}

		/// <summary>The link whose rows a data cache may restore without lookup (the first link); see LinkRelation.IsMaster.</summary>
		internal LinkRelation GetMasterRelation()
		{
			return firstLink;
		}

		internal override bool AllowAddNew
		{
			get
			{
				if (!base.AllowAddNew) return false;
				// Adding needs both the base permission and the last link's permission.
				return LastLink().AllowsAddNew;
			}
		}

		internal override bool AllowDelete
		{
			get
			{
				if (!base.AllowDelete) return false;
				// A repeated rowset in the chain blocks deletion whatever the last link allows.
				if (hasRepeatedRowset) {
					return false;
				}
				return LastLink().AllowsDelete;
			}
		}


	}
}
