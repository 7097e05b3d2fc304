using System;
using C1.Util.Xml.Serialization;
using System.Collections;
using System.ComponentModel;


namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// This class represents a collection of table objects.
	/// </summary>
	public class TableCollection : System.Collections.CollectionBase, IMemberTypeEncoder
	{
		Schema _schema;

		/// <summary>
		/// The short and fully qualified names both map to the same type, so either spelling in
		/// stored XML resolves on load.
		/// </summary>
		private static MemberTypeEncoderHelper _MemberTypeEncoder = new MemberTypeEncoderHelper(
			new object[,]
				{
					{typeof(DbTable), "dbtable"},
					{typeof(DbTable), "C1.Data.DbTable"},
					{typeof(CompositeTable), "composite"},
					{typeof(CompositeTable), "C1.Data.CompositeTable"}
				}
			);
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string TypeToString(object o)
		{
			return _MemberTypeEncoder.TypeToString(o);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Type StringToType(string str)
		{
			return _MemberTypeEncoder.StringToType(str);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="schema"></param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableCollection(Schema schema)
		{
			this._schema = schema;
		}
		/// <summary>
		/// Indexed property.
		/// </summary>
		public Table this[int index]
		{
			get
			{
				return (Table)this.List[index];
			}
		}

		/// <summary>
		/// Fail-safe routine to get index of table.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>Index, or -1 if not found.</returns>
		public int IndexOf(string name)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// Name lookup is case-insensitive and returns the first match.
				if (String.Compare(this[i].Name,name,true) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Fail-safe routine to get index of table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <returns>Index, or -1 if not found.</returns>
		public int IndexOf(Table table)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// This compares by reference, not by name.
				if (this[i] == table)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Index by name into the table list.
		/// </summary>
		/// <param name="name">The name of the table, case-insensitive</param>
		/// <returns></returns>
		public Table this[string name]
		{
			get 
			{ 
				int index = this.IndexOf(name);
				if (index == -1)
				{
					return null;
				}
				return this[index];
			}
		}

		/// <summary>
		/// Adds a table to the collection.
		/// </summary>
		/// <param name="obj">The table.</param>
		public void Add(Table obj) 
		{ 
			this.List.Add(obj); 
		}

		/// <summary>
		/// Forwards each inserted table, including tables added while loading, to the registered
		/// manager.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			Table obj = (Table)value;
			// Notification
			SchemaManager.NotifyTableInserted(obj);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			Table obj = (Table)value;
			// Notification
			SchemaManager.NotifyTableRemoved(obj);
		}

		/// <summary>
		/// Assigning through List raises set events, not insert or remove events, so only a dirty
		/// notification is sent.
		/// </summary>
		internal void SwapTables(int index1, int index2)
		{
			object obj = this.List[index1];
			this.List[index1] = this.List[index2];
			this.List[index2] = obj;
			// Notification
			SchemaManager.NotifySchemaDirty(this._schema);
		}
	}
}
