using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents a collection of JoinCondition objects defined in a simple-type relation.
	/// </summary>
	public class JoinConditionCollection : System.Collections.CollectionBase
	{
		Relation relation;
		bool m_cloned;

		/// <summary>
        /// Initializes a new instance of the JoinConditionCollection class.
        /// </summary>
		/// <param name="owner">The relation object the new JoinCondition belongs.</param>
		public JoinConditionCollection(Relation owner)
		{
			relation = owner;
		}

		/// <summary>
		/// The clone flag is only recorded here and exposed through IsCloned.
		/// </summary>
		internal JoinConditionCollection(Relation owner, bool isClone)
		{
			relation = owner;
			m_cloned = isClone;
		}



		/// <summary>
		/// Adds the specified Join object to the JoinConditionCollection.
		/// </summary>
        /// <param name="cond">The JoinCondition to add to the collection.</param>
		public void Add(JoinCondition cond)
		{
			this.List.Add(cond);
		}


		/// <summary>
		/// Inserts a join into the JoinConditionCollection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the Join should be inserted.</param>
		/// <param name="join">The JoinCondition to insert.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Insert(int index, JoinCondition join)
		{
			this.List.Insert(index, join);
		}

		/// <summary>
		/// Insert and Add both end here, so every addition marks the owning relation's schema
		/// dirty. This needs the relation to be set.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			JoinCondition join = (JoinCondition)value;
			SchemaManager.NotifySchemaDirty(relation.Schema);
		}

		/// <summary>
		/// Removals are reported per condition, not as a general dirty flag.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			JoinCondition join = (JoinCondition)value;
			SchemaManager.NotifyJoinRemoved((JoinCondition)value);
		}

		/// <summary>
		/// Determines the index of the specified JoinCondition object in the collection.
		/// </summary>
		/// <param name="join">The JoinCondition to be located.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int IndexOf(JoinCondition join)
		{
			return this.List.IndexOf(join);
		}


		/// <summary>
		/// Removes the specified Join object from the collection.
		/// </summary>
		/// <param name="join">The JoinCondition to remove from the collection.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public  void Remove(JoinCondition join)
		{
			this.List.Remove(join);
		}


		/// <summary>
		/// Gets the relation instance to which the collection belongs.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Relation Relation
		{
			get { return relation; }
		}

		/// <summary>
		/// Gets a Join object at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index.</param>
		public JoinCondition this[int index]
		{
			get { return ((JoinCondition)List[index]); }
		}

		internal bool IsCloned
		{
			get
			{
				return m_cloned;
			}
		}
	}
}
