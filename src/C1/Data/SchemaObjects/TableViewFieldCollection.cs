namespace C1.Data.SchemaObjects
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Holds the diagram view fields of one TableView; every insert or removal is reported to
	/// SchemaManager so the diagram can refresh.
	/// </summary>
	public class TableViewFieldCollection : System.Collections.CollectionBase
	{
		/// <summary>Constructor of TableViewFieldCollection class.</summary>
		/// <remarks>Don't create an instance of the TableViewFieldCollection class at
		/// your source code.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableViewFieldCollection(TableView tableView)
		{
			this._tableView = tableView;
		}

		private TableView _tableView;

		/// <summary>Retrieves a <c>TableViewField</c> object at the specified index.</summary>
		public TableViewField this[int index]
		{
			get
			{
				return (TableViewField)this.List[index];
			}
		}

		public int IndexOf(string name)
		{
			for (int i = 0; i < this.Count; ++ i)
			{
				// Names match with ordinal, case-sensitive equality, unlike the case-insensitive
				// lookup in TableFieldCollection.
				if (this[i].Name == name)
					return i;
			}
			return -1;
		}

		public int IndexOf(TableViewField tableViewField)
		{
			for (int i = 0; i < this.Count; ++i)
			{
				// Casting to object forces reference identity, so an equal but distinct field is
				// not found.
				if ((object)this[i] == (object)tableViewField)
					return i;
			}
			return -1;
		}

		public TableViewField this[string name]
		{
			get
			{
				int index = this.IndexOf(name);
				// An unknown name yields null rather than throwing; callers must check for null.
				if (index == -1)
					return null;
				return this[index];
			}
		}

		/// <summary>Adds a <c>TableViewField</c> to the collection.</summary>
		public void Add(TableViewField obj)
		{
			this.List.Add(obj);
		}

		/// <summary>Insert a TableViewField to the specified index.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Insert(int index, TableViewField obj)
		{
			this.List.Insert(index, obj);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TableView TableView
		{
			get
			{
				return this._tableView;
			}
		}

		/// <summary>Called when insert process is completed.</summary>
		/// <remarks>
		/// Notifies the SchemaManager that a diagram column was inserted.
		/// </remarks>
		protected override void OnInsertComplete(int index, object value)
		{
			TableViewField obj = (TableViewField) value;
			SchemaManager.NotifyDiagramColumnInserted(obj);
		}

		/// <summary>Called when the removal process is completed.</summary>
		/// <remarks>
		/// Notifies the SchemaManager that a diagram column was removed.
		/// </remarks>
		protected override void OnRemoveComplete(int index, object value)
		{
			TableViewField obj = (TableViewField) value;
			SchemaManager.NotifyDiagramColumnRemoved(obj);
		}

		/// <summary>Swaps the index1 and index2.</summary>
		///
		/// <param name="index1">The index of a table view field which is to swap.</param>
		/// <param name="index2">The counterpart of index1.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Swap(int index1, int index2)
		{
			// Swapping through the indexer raises OnSet rather than insert or remove hooks, so no
			// column notifications fire; only the dirty flag below marks the change.
			object temp = this.List[index1];
			this.List[index1] = this.List[index2];
			this.List[index2] = temp;

			// A collection built with a null TableView can still swap but leaves no schema to mark
			// dirty.
			if (_tableView != null)
			{
				SchemaManager.NotifySchemaDirty(_tableView.DiagramSchema);
			}
		}
	}
}
