using System;
using C1.Util.Xml.Serialization;
using System.Collections;
using System.ComponentModel;


namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// This class represents a collection of relation objects.
	/// </summary>
	public class RelationCollection : System.Collections.CollectionBase, IMemberTypeEncoder
	{
		Schema _schema;

		/// <summary>
		/// The short and fully qualified names both map to the same type. The short name
		/// "composite" is also used by TableCollection for a different type, so each collection
		/// resolves names only against its own map.
		/// </summary>
		private static MemberTypeEncoderHelper _MemberTypeEncoder = new MemberTypeEncoderHelper(
			new object[,]
				{
					{typeof(SimpleRelation), "simple"},
					{typeof(SimpleRelation), "C1.Data.SimpleRelation"},
					{typeof(CompositeRelation), "composite"},
					{typeof(CompositeRelation), "C1.Data.CompositeRelation"}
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
		public RelationCollection(Schema schema)
		{
			this._schema = schema;
		}

		/// <summary>
		/// Indexes into the collection to get a particular Relation object.
		/// </summary>
		public Relation this[int index]
		{
			get
			{
				return (Relation)this.List[index];
			}
			// Replacing an item through this setter raises no insert or remove notification.
			set
			{
				this.List[index] = value;
			}
		}

		/// <summary>
		/// Fail-safe routine to get index of relation.
		/// </summary>
		/// <param name="name">Name to search for.</param>
		/// <returns>Index, -1 if not found</returns>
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
		/// Fail-safe routine to get index of relation.
		/// </summary>
		/// <param name="relation">The relation.</param>
		/// <returns>Index, -1 if not found</returns>
		public int IndexOf(Relation relation)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// This compares by reference, not by name.
				if (this[i] == relation)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Index by name into the relation list.
		/// </summary>
		/// <param name="name">The name of the relation, case-insensitive</param>
		public Relation this[string name]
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
		/// Adds a relation to the collection.
		/// </summary>
		/// <param name="obj">The relation.</param>
		public void Add(Relation obj) 
		{ 
			this.List.Add(obj); 
		}
		/// <summary>
		/// Forwards each inserted relation, including relations added while loading, to the
		/// registered manager.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			Relation obj = (Relation)value;
			// Notification
			SchemaManager.NotifyRelationInserted(obj);
		}
		protected override void OnRemoveComplete(int index, object value)
		{
			Relation obj = (Relation)value;
			// Notification
			SchemaManager.NotifyRelationRemoved(obj);
		}

		/// <summary>
		/// Assigning through List raises set events, not insert or remove events, so only a dirty
		/// notification is sent.
		/// </summary>
		internal void SwapRelations(int index1, int index2)
		{
			object obj = this.List[index1];
			this.List[index1] = this.List[index2];
			this.List[index2] = obj;
			// Notification
			SchemaManager.NotifySchemaDirty(this._schema);
		}
	}
}
