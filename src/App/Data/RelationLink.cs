using System;
using System.Collections;
using System.Data;
using C1.Data.SchemaObjects;
using C1.Data.Internal;

namespace App.Data
{
	/// <summary>
	/// A relation whose key updates the database cascades itself (SimpleRelation.UpdateCascadeServer
	/// with the Cascade update rule) as a data set session holds it: the rows on its foreign key
	/// side, each with the row it refers to. A writer leaves alone the foreign key of a row whose
	/// referred row got a new key, since the database writes it.
	/// </summary>
	internal class RelationLink
	{
		private DataRelation _dataRelation;
		private BaseRowset _ownerRowset;
		private DbTable _table;
		private ArrayList _fields = new ArrayList();

		private RelationLink(SimpleRelation relation, DataRelation dataRelation, BaseRowset ownerRowset)
		{
			_dataRelation = dataRelation;
			_ownerRowset = ownerRowset;
			_table = ownerRowset.Entity as DbTable;
			// A many-to-one relation keeps its foreign key in the parent table.
			bool keyInChild = relation.Cardinality != RelationCardinalityEnum.ManyToOne;
			foreach (JoinCondition join in relation.Joins)
			{
				_fields.Add(keyInChild ? join.ChildField : join.ParentField);
			}
		}

		/// <summary>The link of a schema relation in the session; null when the relation has none.</summary>
		internal static RelationLink FindForRelation(DiagramSession session, Relation relation)
		{
			SimpleRelation simpleRelation = relation as SimpleRelation;
			if (simpleRelation == null || !simpleRelation.UpdateCascadeServer || simpleRelation.UpdateCascadeRule != ReferentialIntegrityRuleEnum.Cascade)
			{
				return null;
			}
			bool inverse;
			DataRelation dataRelation = session.FindDataRelation(relation, out inverse);
			RowTable childTable = dataRelation == null ? null : dataRelation.ChildTable as RowTable;
			if (childTable == null || childTable.Rowset == null || !(childTable.Rowset.Entity is DbTable))
			{
				return null;
			}
			return new RelationLink(simpleRelation, dataRelation, childTable.Rowset);
		}

		/// <summary>The rows of the foreign key side that refer to a row, as <see cref="RelationRow"/> objects.</summary>
		internal IEnumerable RelationRows
		{
			get
			{
				ArrayList rows = new ArrayList();
				foreach (RowProxy row in _ownerRowset.Rows)
				{
					RelationRow relationRow = FindRelationRow(row);
					if (relationRow != null)
					{
						rows.Add(relationRow);
					}
				}
				return rows;
			}
		}

		/// <summary>The rowset whose storage holds the rows of the foreign key side.</summary>
		internal BaseRowset OwnerRowset
		{
			get { return _ownerRowset; }
		}

		/// <summary>The table whose writer checks its rows against this link.</summary>
		internal DbTable Table
		{
			get { return _table; }
		}

		/// <summary>The table fields of the foreign key; a writer asks for the link of a field here.</summary>
		internal IList Fields
		{
			get { return _fields; }
		}

		/// <summary>The relation row of a row whose referred row got a new key (the database cascades it); null otherwise.</summary>
		internal RelationRow FindRow(RowProxy row)
		{
			RelationRow relationRow = FindRelationRow(row);
			return relationRow == null || relationRow.IsUnmodified ? null : relationRow;
		}

		private RelationRow FindRelationRow(RowProxy row)
		{
			DataRow storageRow = row.StorageRow;
			// A deleted row is looked up through its original values.
			DataRowVersion version = storageRow.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
			DataRow parentRow = storageRow.GetParentRow(_dataRelation, version);
			return parentRow == null ? null : new RelationRow(row, parentRow, _dataRelation);
		}
	}

	/// <summary>One row of the foreign key side of a <see cref="RelationLink"/>, with the row it refers to.</summary>
	internal class RelationRow
	{
		private RowProxy _row;
		private DataRow _parentRow;
		private DataRelation _dataRelation;

		internal RelationRow(RowProxy row, DataRow parentRow, DataRelation dataRelation)
		{
			_row = row;
			_parentRow = parentRow;
			_dataRelation = dataRelation;
		}

		/// <summary>False when the referred row got a new key that the row took over; an added row always keeps its key.</summary>
		internal bool IsUnmodified
		{
			get
			{
				if (_row.StorageRow.RowState == DataRowState.Added || _parentRow.RowState != DataRowState.Modified)
				{
					return true;
				}
				foreach (DataColumn column in _dataRelation.ParentColumns)
				{
					if (!_parentRow[column, DataRowVersion.Original].Equals(_parentRow[column, DataRowVersion.Current]))
					{
						return false;
					}
				}
				return true;
			}
		}

		internal RowProxy Row
		{
			get { return _row; }
		}
	}
}
