using System;
using C1.Util.Xml.Serialization;
using System.Collections;
using System.ComponentModel;


namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// This class represents a collection of data set def objects.
	/// </summary>
	public class DataSetDefCollection : System.Collections.CollectionBase, IMemberTypeEncoder
	{
		Schema _schema;

		/// <summary>
		/// The short and fully qualified names both map to the same type, so either spelling in
		/// stored XML resolves on load.
		/// </summary>
		private static MemberTypeEncoderHelper _MemberTypeEncoder = new MemberTypeEncoderHelper(
			new object[,]
				{
					{typeof(DataSetDef),  "DataSetDef"} ,
					{typeof(DataSetDef), "C1.Data.DataSetDef"},
					{typeof(CompositeTableDef), "CompositeTableDef"},
					{typeof(CompositeTableDef), "C1.Data.CompositeTableDef"}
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
		public DataSetDefCollection(Schema schema)
		{
			this._schema = schema;
		}

		/// <summary>
		/// Indexed property.
		/// </summary>
		public DataSetDef this[int index]
		{
			get
			{
				return (DataSetDef)this.List[index];
			}
		}

		/// <summary>
		/// Get the index of the matching data set.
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
		/// Get the index of the matching data set.
		/// </summary>
		/// <param name="dataSetDef">The data set definition.</param>
		/// <returns>Index, or -1 if not found.</returns>
		public int IndexOf(DataSetDef dataSetDef)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// This compares by reference, not by name.
				if (this[i] == dataSetDef)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Index by name into the data set list.
		/// </summary>
		/// <param name="name">The name of the DataSet, case-insensitive</param>
		/// <returns>DataSet, or null if non match on name.</returns>
		public DataSetDef this[string name]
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
		/// Adds a datasetdef to the collection.
		/// </summary>
		/// <param name="obj">The datasetdef.</param>
		public void Add(DataSetDef obj) 
		{ 
			this.List.Add(obj); 
		}

		/// <summary>
		/// Fires after every insert, including those made by deserialization, so the design-time
		/// editor sees each added data set definition.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			DataSetDef obj = (DataSetDef)value;
			// Notification
			SchemaManager.NotifyDiagramInserted(obj);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			DataSetDef obj = (DataSetDef)value;
			// Notification
			SchemaManager.NotifyDiagramRemoved(obj);
		}

		/// <summary>
		/// Assigning through List raises set events, not insert or remove events, so the editor is
		/// told only that the schema changed.
		/// </summary>
		internal void SwapDataSetDefs(int index1, int index2)
		{
			object obj = this.List[index1];
			this.List[index1] = this.List[index2];
			this.List[index2] = obj;
			// Notification
			SchemaManager.NotifySchemaDirty(this._schema);
		}
	}
}
