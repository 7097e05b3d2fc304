using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

using App.Data;
using C1.Util.Localization;
using C1.Util.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// This class wraps a schema.
	/// This class represents a complete schema: a set of database and composite tables, the relations between them,
	/// and a set of named database connections for accessing the database containing the tables. 
	/// </summary>
	/// <remarks>
	/// Composite tables are data structures built up from the database tables or from other composite tables.
	/// For example, the table definition for the composite table may specify a one-to-one relation between
	/// entries in a database table called "Employee" and entries in a database table called "Manager".
	/// </remarks>
	public class Schema
	{
		/// <summary>
		/// The four collections all hold a back-reference to this schema, so they are created
		/// before anything can be added to them.
		/// </summary>
		private DataSetDefCollection _dataSetDefs;
		private TableCollection _tables;
		private RelationCollection _relations;
		private ConnectionCollection _connections;

		/// <summary>
		/// Constructor of Schema class that creates an empty schema.
		/// </summary>
		public Schema()
		{
			_dataSetDefs = new DataSetDefCollection(this);
			_tables = new TableCollection(this);
			_relations = new RelationCollection(this);
			_connections = new ConnectionCollection(this);
			// Installs a default manager only when none is registered, so a manager set earlier by
			// a host is kept. Every schema built here therefore forwards its changes somewhere.
			if (SchemaManager.Manager == null)
			{
				SchemaManager.Manager = new C1DataSchemaManager();
			}
		}

		#region save and load
		/// <summary>
		/// Stores the schema given to file.
		/// </summary>
		/// <param name="path">Full path to file.</param>
		[
            C1Description("Schema.Save", "Saves the schema to a file or stream."),
			C1Category("Schema")
		]
		public void Save(string path)
		{
			// Both null and the empty string are refused before any file is created or truncated.
			if (path == null || path == "")
			{
				throw new ArgumentException(MessageStrings.SchemaFilePathNotSpecified);	// can't save to empty path
			}

			// FileMode.Create truncates an existing file. FileShare.Read lets other readers open
			// it while it is being written.
			Stream stream = new FileStream(path,FileMode.Create,FileAccess.Write,FileShare.Read);
			Save(stream);
			stream.Close();
		}

		/// <summary>
		/// Stores the schema given to stream.
		/// </summary>
		/// <param name="stream">The output stream</param>
		[
            C1Description("Schema.Save", "Saves the schema to a file or stream."),
			C1Category("Schema")
		]
		public void Save(Stream stream)
		{
			// The writer is only flushed and never closed, because closing it would also close the
			// caller's stream before the serializer writes.
			StreamWriter sw = new StreamWriter(stream);
			// The header is plain text ahead of the XML, for example "VERSION86:". ReadFromStream
			// parses it back and skips past it.
			sw.Write("VERSION" + _Version + ":");
			// The flush must come before serialization so the header bytes sit in front of the XML
			// in the stream.
			sw.Flush();

			Serializer ser = new Serializer();
			ser.Serialize(stream, this, null);
		}

		/// <summary>
		/// Static method to create a new schema from the file given.
		/// </summary>
		/// <param name="path">Full path to file.</param>
		/// <returns>The schema that was read from file.</returns>
		[
            C1Description("Schema.Load", "Loads the schema from a file or stream."),
			C1Category("Schema")
		]
		public static Schema Load(string path)
		{
			return LoadFile(path, false);
		}

		/// <summary>
		/// Static method to create a new schema from the file given.
		/// </summary>
		/// <param name="path">Full path to file.</param>
		/// <param name="showWarning">Whether to tell the user that the file was saved with a previous version.</param>
		/// <returns>The schema that was read from file.</returns>
		internal static Schema LoadFile(string path, bool showWarning)
		{
			if (path == null || path == "")
			{
				throw new ArgumentException(MessageStrings.SchemaFilePathNotSpecified); // can't load from empty input
			}

			// The stream is opened read-only without a share mode, so other writers are blocked
			// while loading.
			FileStream stream = new FileStream(path,FileMode.Open,FileAccess.Read);
			Schema schema = ReadFromStream(stream, showWarning);
			stream.Close();
			return schema;
		}

		/// <summary>
		/// Static method to create a new schema from the stream given.
		/// </summary>
		/// <param name="stream">The input stream.</param>
		/// <returns>The schema that was read from stream.</returns>
		[
            C1Description("Schema.Load", "Loads the schema from a file or stream."),
			C1Category("Schema")
		]
		public static Schema Load(Stream stream)
		{
			return ReadFromStream(stream, false);
		}

		/// <summary>
		/// Static method to create a new schema from the stream given.
		/// </summary>
		/// <param name="stream">The input stream.</param>
		/// <param name="showWarning">Whether to tell the user that the stream was saved with a previous version.</param>
		/// <returns>The schema that was read from stream.</returns>
		internal static Schema ReadFromStream(Stream stream, bool showWarning)
		{
			// An empty stream yields a new empty schema rather than a parse error.
			if (stream.Length == 0)
			{
				return new Schema();
			}

			StreamReader sr = new StreamReader(stream);
			try
			{
				int version = 0;
				int headerEnd = 0;

				// The template is 14 characters long, so the buffer holds 15 and at most 14 are
				// read. That covers "VERSION", up to six digits and the colon.
				char[] READ_BUFFER = new char[(String.Format("VERSIONxxxxxx:")).Length + 1];

				sr.Read(READ_BUFFER, 0, READ_BUFFER.Length -1);

				string s = new String(READ_BUFFER);

				string VERSION_PREFIX = "VERSION";
				if(s.StartsWith(VERSION_PREFIX))
				{
					// For "VERSION86:" the colon is at index 9, the digits are the substring from
					// 7 of length 2, and the version is 86.
					headerEnd = s.IndexOf(':');
					if(headerEnd > 0)
					{
						// Int32.Parse throws if the characters between the prefix and the colon
						// are not a number.
						version = Int32.Parse(s.Substring(VERSION_PREFIX.Length, headerEnd - VERSION_PREFIX.Length));
					}
				}

				// The reader has buffered ahead, so the stream is repositioned explicitly. For
				// "VERSION86:" the XML starts at position 10. The character index is used as a
				// byte offset, which matches only while the header is single-byte text.
				if(headerEnd > 0)
				{
					stream.Position = headerEnd + 1;
				}
				else
				{ // no header, old format
					// Data with no header is read as version 0 and parsed from its first byte.
					stream.Position = 0;
				}

				// Files newer than this build are rejected. Older ones load, with an optional
				// message box as the only difference.
				if(version > _Version)
				{
					throw new SchemaException(MessageStrings.SchemaVersionNotSupported, null, null);
				}
				else if(version < _Version)
				{
					if (showWarning)
					{
						MessageBox.Show(MessageStrings.SchemaSavedWithPreviousVersion, MessageStrings.DataObjectsCaption);
					}
				}

				Serializer ser = new Serializer();

				Schema schema = (Schema) ser.Deserialize(stream, typeof(Schema));
				// A null deserialization result still gives the caller a usable empty schema.
				if(schema == null)
				{
					schema = new Schema();
				}
				// Deserialized objects are linked back to this schema before the instance is
				// returned.
				schema.ResolveReferences();

				return schema;
			}
			finally
			{
				sr.Close();
			}
		}
		/// <summary>
		/// Order matters here. Tables are attached before relations restore their links to them.
		/// The primary key check runs last, because it reads each relation's Parent, Child and join
		/// fields.
		/// </summary>
		internal void ResolveReferences()
		{
			foreach (Table table in this._tables)
			{
				table.AttachToSchema(this);
			}
			foreach (Relation relation in this._relations)
			{
				relation.RestoreSchemaLinks(this);
			}
			foreach (Connection connection in this._connections)
			{
				connection.AttachToSchema(this);
			}
			foreach (DataSetDef dataSetDef in this._dataSetDefs)
			{
				dataSetDef.SetSchema(this);
			}
			_CheckPrimaryKeys();
		}
		#endregion

		#region GetUniqueName
		/// <summary>
		/// Name generator.
		/// </summary>
		/// <param name="collection"></param>
		/// <param name="indexBase"></param>
		/// <param name="defaultRetVal"></param>
		/// <param name="skipThis"></param>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static string GetUniqueName(System.Collections.CollectionBase collection, string indexBase, string defaultRetVal, object skipThis)
		{
			// Tries defaultRetVal first, then indexBase plus 1, 2 and so on. After each collision
			// the scan restarts over the whole collection. Matching is case-insensitive. With
			// "Table" taken, the result is "Table1"; with "Table" and "table1" taken, it is
			// "Table2".
			bool needToLoop = true;
			int index = 0;
			System.Collections.IEnumerator enumer = null;

			while (needToLoop)
			{
				needToLoop = false;
				enumer = collection.GetEnumerator();
				enumer.Reset();
				for (int i = 0; i < collection.Count; i++)
				{
					enumer.MoveNext();
					string newName = "";
					if (index == 0)
					{
						newName = defaultRetVal;
					}
					else
					{
						newName = indexBase + index.ToString();
					}

					object entity = enumer.Current;
					// skipThis is ignored, so an item being renamed does not collide with its own
					// current name.
					if (entity != skipThis)
					{
						// Every item must expose a public Name property, read through reflection.
						// A null Name never collides.
						object newObj = entity.GetType().GetProperty("Name").GetValue(entity, new object[]{});
						if ((newObj != null) && (String.Compare(newObj.ToString(), newName, true) == 0))
						{
							needToLoop = true;
							index++;
							break;
						}
					}
				}
				if (!needToLoop)
				{
					if (index == 0)
					{
						return defaultRetVal;
					}
					else 
					{
						return indexBase + index.ToString();
					}
				}
			}
			// This line is reached only if the loop exits without returning.
			return defaultRetVal; 
		}
		
		/// <summary>
		/// Name generator.
		/// </summary>
		/// <param name="collection"></param>
		/// <param name="indexBase"></param>
		/// <param name="defaultRetVal"></param>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static string GetUniqueName(System.Collections.CollectionBase collection, string indexBase, string defaultRetVal)
		{
			return GetUniqueName(collection, indexBase, defaultRetVal, null);
		}
		#endregion

		#region check primary keys
		/// <summary>
		/// Checks whether the join is arranged by primary keys.
		/// </summary>
		private void _CheckPrimaryKeys()
		{
			foreach (Relation rel in _relations)
			{
				if (rel is SimpleRelation)
				{
					SimpleRelation rel2 = (SimpleRelation)rel;
					// Only simple relations with two or more joins are checked, since a single
					// join has no order to fix.
					if (rel2.Joins.Count >= 2)
					{
						bool isOneToMany = rel2.Cardinality == RelationCardinalityEnum.OneToMany;
						// The side holding the key is the parent for one-to-many relations and the
						// child otherwise.
						Table table = (isOneToMany) ? rel2.Parent : rel2.Child;
						if (table != null)
						{
							bool replace = true;
							bool allAsPrimaryKeys = true;
							// i counts the primary key fields and is compared with the index of
							// the join that matches each one.
							int i = 0;
							foreach (TableField field in table.Fields)
							{
								if (field.PrimaryKey)
								{
									bool found = false;

									for (int jj = 0; !found && jj < rel2.Joins.Count; jj++)
									{
										JoinCondition condition = rel2.Joins[jj];
										TableField field2 = (isOneToMany) ? condition.ParentField : condition.ChildField;
										if (field2 != null)
										{
											if (field.Name == field2.Name)
											{
												found = true;

												if (jj != i)
												{
													allAsPrimaryKeys = false;
												}
											}
										}
									}
									i++;
									// Reordering is abandoned as soon as a key field has no
									// matching join or there are more key fields than joins.
									if (found == false || i > rel2.Joins.Count)
									{
										replace = false;
										break;
									}
								}
							}
							// Reordering also requires exactly one join per key field.
							if (i != rel2.Joins.Count)
							{
								replace = false;
							}
							// Joins are rebuilt in key-field order, but only when they already
							// correspond one-to-one with the key fields and are out of order. For
							// example, key (A, B) with joins (B, A) becomes joins (A, B).
							if ((replace) && (allAsPrimaryKeys == false))
							{
								// The joins are copied first, because Clear empties the list that
								// is about to be reinserted in order.
								ArrayList newKeys = new ArrayList();
								for (int i3 = 0; i3 < rel2.Joins.Count; i3++)
								{
									newKeys.Add(rel2.Joins[i3]);
								}
								rel2.Joins.Clear();
								foreach (TableField field in table.Fields)
								{
									if (field.PrimaryKey)
									{
										for (int i3 = 0; i3 < newKeys.Count; i3++)
										{
											JoinCondition condition = (JoinCondition)newKeys[i3];
											TableField field2 = (isOneToMany) ? condition.ParentField : condition.ChildField;
											if (field2 != null)
											{
												if (field.Name == field2.Name)
												{
													rel2.Joins.Add(condition);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the data set definitions held in this schema.
		/// </summary>
		[
            C1Description("Schema.DataSetDefs", "Gets the data set definition collection."),
			C1Category("Schema")
		]
		public DataSetDefCollection DataSetDefs
		{
			get
			{
				return _dataSetDefs;
			}
		}

		/// <summary>
		/// Gets the collection of database and composite tables defined in this schema.
		/// </summary>
		[
		C1Category("Schema"),
        C1Description("Schema.Tables", "Gets the table collection.")
		]
		public TableCollection Tables
		{
			get
			{
				return _tables;
			}
		}

		/// <summary>
		/// Gets the collection of relations defined in this schema.
		/// </summary>
		[
		C1Category("Schema"),
        C1Description("Schema.Relations", "Gets the relation collection.")
		]
		public RelationCollection Relations
		{
			get
			{
				return _relations;
			}
		}

		/// <summary>
		/// Gets the collection of connections for the tables in this schema.
		/// </summary>
		[
		C1Category("Schema"),
        C1Description("Schema.Connections", "Gets the connection collection.")
		]
		public ConnectionCollection Connections
		{
			get
			{
				return _connections;
			}
		}

		private SchemaObjectChangeListener _entities;
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		internal SchemaObjectChangeListener DesignerInfo
		{
			get
			{
				return _entities;
			}
			set
			{
				_entities = value;
			}
		}

		private bool _isExpress;
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public bool IsExpress
		{
			get
			{
				return _isExpress;
			}
			set
			{
				_isExpress = value;
			}
		}

		private static readonly int _Version = 86;
		#endregion
	}
}
