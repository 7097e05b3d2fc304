/*
 * Binds a table view, or a bare table, to the DataReader that reads it, and builds one ReaderField
 * per table field so that field values can be pulled from that reader. Nodes built with a parent
 * and a ViewRelation also keep the relation's join conditions and, when the relation is a
 * SimpleRelation, that relation as well. The executor readers walk these nodes to match entities
 * and look up fields.
 */
using System.Data.SqlClient;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>
	/// A TableReaderNode is a pair of a TableView object and the
	/// reader created to read data for the table.
	/// </summary>
	internal class TableReaderNode
	{
		/// <summary>
		/// Reader that reads the node
		/// </summary>
		protected DataReader rowReader;
		/// <summary>
		/// Entity (table)  for which the node is created
		/// </summary>
		protected TableView diagEntity;
		/// <summary>
		/// Table read by the node
		/// </summary>
		protected Table table;
		/// <summary>
		/// Reference to the parent reader node
		/// </summary>
		protected TableReaderNode parentNode;
		/// <summary>
		/// Fields of the node
		/// </summary>
		protected ReaderFieldCollection fields;
		/// <summary>
		/// Join conditions of the relation to the parent node
		/// </summary>
		private JoinConditionCollection _joinPredicates;
		/// <summary>
		/// Relation to the parent node
		/// </summary>
		private ViewRelation _viewRelation;
		/// <summary>
		/// Relation to the parent node, if it is a simple relation
		/// </summary>
		private SimpleRelation _sqlRelation;

		/// <summary>
		/// Passing a null relation leaves the join conditions and SimpleRelation null, as for a
		/// root node.
		/// </summary>
		internal TableReaderNode (DataReader rowReader, TableView diagEntity, 
			TableReaderNode parent, ViewRelation rel)
		{
			this.rowReader = rowReader;	
			this.diagEntity = diagEntity;
			table = this.diagEntity.Table;
			parentNode = parent;
			_viewRelation = rel;
			if (_viewRelation != null)
			{
				// Null when the relation is not a SimpleRelation. The join conditions are still
				// taken from the view relation.
				_sqlRelation = _viewRelation.Relation as SimpleRelation;		
				_joinPredicates = _viewRelation.GetJoinConditions ();
			}

			InitializeFields ();
		}

		/// <summary>
		/// For a bare table: diagEntity, parentNode and the relation fields are all null, so Name
		/// falls back to the table name.
		/// </summary>
		internal TableReaderNode (DataReader rowReader, Table entity)
		{
			this.rowReader = rowReader;	
			diagEntity = null;
			table = entity;
			InitializeFields ();
		}

		/// <summary>
		/// Initializes the list of fields of the node
		/// </summary>
		private void InitializeFields ()
		{
			fields = new ReaderFieldCollection ();

			// FieldNo equals the table field index, so node.Fields[i] corresponds to
			// table.Fields[i].
			for (int i = 0; i < table.Fields.Count; i++)
			{
				TableField dataField = table.Fields [i];
				ReaderField entityField = new ReaderField (this, i, dataField);
				fields.AddField (entityField);
			}
		}

		/// <summary>
		/// Returns a reference to the reader that reads this node
		/// </summary>
		internal DataReader RowReader
		{
			get
			{
				return rowReader;
			}
		}

		/// <summary>
		/// Returns the entity for which the node is created
		/// </summary>
		internal TableView DiagEntity
		{
			get
			{
				return diagEntity;
			}
		}

		/// <summary>
		/// Returns the table read by the node
		/// </summary>
		internal Table Table
		{
			get
			{
				return table;
			}
		}

		/// <summary>
		/// Returns a reference to the "parent" TableReaderNode
		/// </summary> 
		internal TableReaderNode ParentNode
		{
			get
			{
				return parentNode;
			}
		}

		/// <summary>
		/// returns the fields of the node
		/// </summary>
		internal ReaderFieldCollection Fields
		{
			get
			{
				return fields;
			}
		}

		/// <summary>
		/// Returns the join conditions of the relation to the parent node
		/// </summary>
		internal JoinConditionCollection JoinConditions
		{
			get
			{
				return _joinPredicates;
			}
		}


		/// <summary>
		/// returns the relation property
		/// </summary>
		internal SimpleRelation SimpleRelation
		{
			get
			{
				return _sqlRelation;
			}
		}

		/// <summary>
		/// returns the relation property
		/// </summary>
		internal ViewRelation ViewRelation
		{
			get
			{
				return _viewRelation;
			}
		}

		/// <summary>
		/// Returns the name of the table that identifies the node
		/// </summary>
		internal string Name
		{
			get
			{
				// Nodes built from a table view are named by the view, which may differ from the
				// table name.
				if (diagEntity == null)
				{
					return table.Name;
				}
				return diagEntity.Name;
			}
		}
	}
}
