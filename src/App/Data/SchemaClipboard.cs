/*
 * Holds copies of schema objects and pastes them into a destination chosen by its runtime type.
 * Each Copy* call first empties every store through InitializeClipboard, so only the kind of
 * content from the latest copy is held. Tables, diagrams, fields and view elements are deep-copied
 * when copied; relations and connections are stored as given and copied at paste time.
 * CreateObjectCopy makes every copy by serializing to memory and deserializing, and Paste renames
 * each copy with Schema.GetUniqueName and attaches it to its new owner. With checkMode set, Paste
 * only reports whether the held content fits the destination.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using C1.Data.SchemaObjects;
using C1.Util.Xml.Serialization;

namespace App.Data
{
	public class SchemaClipboard
	{
		public SchemaClipboard()
		{
			// The stores are created here, so Paste and StoredDataType can read their Count
			// without null checks.
			InitializeClipboard();
		}

		/// <summary>
		/// Table copies from CopyEntities, each attached to the schema of the table it came from.
		/// </summary>
		private ArrayList arrEnitities;
		private ArrayList arrDiagrams;
		private ArrayList arrFields;
		/// <summary>
		/// The relations themselves, not copies; Paste copies them into the target schema.
		/// </summary>
		private ArrayList arrRelationships;
		/// <summary>
		/// Parallel to arrDiagramFields by index: the name of the table field each source view
		/// field was linked to, or an empty string if it had none.
		/// </summary>
		private StringCollection arrDiagramFieldsLinkedFieldNames;
		private ArrayList arrDiagramFields;
		/// <summary>
		/// The connections themselves, not copies.
		/// </summary>
		private ArrayList arrConnections;
		/// <summary>
		/// Holder diagram for the table views and view relations from CopyDiagramElements; the same
		/// instance is kept and only emptied.
		/// </summary>
		private DataSetDef dataSetDef = null;
		/// <summary>
		/// Table structures from CopyDataTables, kept as DataTables with columns but no rows.
		/// </summary>
		private DataSet dataSet = null;

		/// <summary>
		/// Initialize the collection for the object copy.
		/// </summary>
		private void InitializeClipboard()
		{
			// Creates each store on first use and clears it afterwards, which is what makes a new
			// copy replace the previous content of any kind.
			if (arrEnitities == null)
				arrEnitities = new ArrayList();
			else
				arrEnitities.Clear();
			if (arrDiagrams == null)
				arrDiagrams = new ArrayList();
			else
				arrDiagrams.Clear();
			if (arrFields == null)
				arrFields = new ArrayList();
			else
				arrFields.Clear();
			if (arrRelationships == null)
				arrRelationships = new ArrayList();
			else
				arrRelationships.Clear();
			if (arrDiagramFields == null)
				arrDiagramFields = new ArrayList();
			else
				arrDiagramFields.Clear();
			if (arrDiagramFieldsLinkedFieldNames == null)
				arrDiagramFieldsLinkedFieldNames = new StringCollection();
			else
				arrDiagramFieldsLinkedFieldNames.Clear();
			if (arrConnections == null)
				arrConnections = new ArrayList();
			else
				arrConnections.Clear();
			if (dataSetDef == null)
				dataSetDef = new DataSetDef();
			else
			{
				// Only the held views and relations are dropped; the DataSetDef object itself is
				// reused.
				dataSetDef.TableViews.Clear();
				dataSetDef.ViewRelations.Clear();
			}
			if (dataSet == null)
				dataSet = new DataSet();
			else
				dataSet.Tables.Clear();
		}
		/// <summary>
		/// Makes a detached deep copy by writing obj to a MemoryStream with Serializer and reading
		/// it back as obj's runtime type; callers then rename and attach the result.
		/// </summary>
		public object CreateObjectCopy(object obj, object afterDeserParam)
		{
			MemoryStream ms = new MemoryStream();
			XmlTextWriter xtwNamespaces;
			Serializer ds = new Serializer();
			ds.Serialize(ms, obj, null, out xtwNamespaces);

			Type t = obj.GetType();
			// The stream must be rewound, or deserialization would start at the end of what was
			// just written.
			ms.Position = 0;
			object o = ds.Deserialize(ms, t);
			xtwNamespaces.Close();
			return o;
		}
		public bool Paste(Schema schema, object destObject)
		{
			// Pastes at position 10,10 and really changes the schema.
			return Paste(schema, destObject, 10, 10, false);
		}

		public bool Paste(Schema schema, object destObject, int x, int y)
		{
			return Paste(schema, destObject, x, y, false);
		}
		public bool Paste(Schema schema, object destObject, bool checkMode)
		{
			// Check-mode form: asks whether a paste into destObject is possible; the 0,0 position
			// is not used for anything while checking.
			return Paste(schema, destObject, 0, 0, checkMode);
		}
		/// <summary>
		/// Outside check mode, sends the designer the same null notice that ends a paste; the
		/// result is always true and the callers ignore it.
		/// </summary>
		private bool CallCustomBeginPasteMethod1(Schema schema, bool t)
		{
			if (!t && schema.DesignerInfo != null)
				schema.DesignerInfo.OnBeginPaste(null);
			return true;
		}
		/// <summary>
		/// Every destination test below runs in turn rather than as an else chain, so a destination
		/// may match several tests; a Schema, for example, is tested for held entities and for held
		/// data tables. In check mode, the first test that matches with content returns true.
		/// Outside check mode, the method ends with false whether or not anything was pasted. An
		/// early false marks a refused composite case.
		/// </summary>
		public bool Paste(Schema schema, object destObject, int x, int y, bool checkMode)
		{
			// The designer gets the destination before any change; each branch and the end of the
			// method then send it null.
			if (!checkMode && schema.DesignerInfo != null)
				schema.DesignerInfo.OnBeginPaste(destObject);			
			// Tables pasted into the schema's table collection keep the position stored in their
			// copies.
			if (destObject == schema.Tables && arrEnitities.Count > 0)
			{
				if (checkMode)
					return true;
				for (int i = 0; i < arrEnitities.Count; i++)
				{
					string ent_name = ((Table)arrEnitities[i]).Name;
					// The copy is made from the clipboard's own copy, so the same content can be
					// pasted again and again.
					object objObj = CreateObjectCopy(arrEnitities[i], schema);
					((Table)objObj).Name = Schema.GetUniqueName(schema.Tables, ent_name + "_", ent_name);
					if (objObj is CompositeTable)
					{
						CompositeTable ct = (CompositeTable)objObj;
						// A composite's definition name is kept in step with the renamed table.
						ct.CompositeTableDef.CompositeTableName = ct.Name;
					}
					// The copy has its schema before it is added, so the designer is told of it.
					((Table)objObj).SetSchema(schema);
					schema.Tables.Add((Table)objObj);
					((Table)objObj).AttachToSchema(schema);
				}
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			// The same as the table-collection paste, except that every table is placed at x,y.
			if (destObject == schema && arrEnitities.Count > 0)
			{
				if (checkMode)
					return true;
				for (int i = 0; i < arrEnitities.Count; i++)
				{
					string ent_name = ((Table)arrEnitities[i]).Name;
					object objObj = CreateObjectCopy(arrEnitities[i], schema);
					((Table)objObj).Name = Schema.GetUniqueName(schema.Tables, ent_name + "_", ent_name);
					((Table)objObj).DesignInfo.Left = x;
					((Table)objObj).DesignInfo.Top = y;
					((Table)objObj).SetSchema(schema);
					schema.Tables.Add((Table)objObj);
					((Table)objObj).AttachToSchema(schema);
				}
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			// Dropping tables onto a diagram adds views of schema tables looked up by name, not
			// new tables.
			if (destObject is Diagram && arrEnitities.Count > 0)
			{
				bool isCurentEntityComposite = false;
				int i;
				for (i = 0; i < arrEnitities.Count; i++)
				{
					if(arrEnitities[i] is CompositeTable)
					{
						isCurentEntityComposite = true;
						break;
					}
				}

				// if diagram is a composite diagram and entity is a composite - can not add the composite inside a composite.
				if(destObject is CompositeTableDef )
				{
					if(isCurentEntityComposite)
						return false;
				}

				int num = 0;
				Diagram cds = (Diagram)destObject;
				// check if any entity is found in dataschema:
				for (int i2 = 0; i2 < arrEnitities.Count; i2++)
				{
					Table tbl = (Table)arrEnitities[i2];
					string entity_name = tbl.Name;
					Table t2 = schema.Tables[entity_name];
					// For a composite diagram the schema must hold a table of that name. On an
					// ordinary diagram every held entity gets a view, even when the lookup gives
					// null, and then the view's Table is null.
					if (t2 != null || !(destObject is CompositeTableDef))
					{
						num++;
						// In check mode, the first entity that qualifies is enough to answer true.
						if (checkMode) return true;
						if (!checkMode)
						{
							TableView tableView;
							if (destObject is CompositeTableDef)
								tableView = new CompositeDefView(cds, null);
							else
								tableView = new TableView(cds, null);
							tableView.Table = t2;
							// Every view from this paste is placed at the same x,y.
							tableView.DesignInfo.Left = x;
							tableView.DesignInfo.Top = y;
							tableView.Name = Schema.GetUniqueName(cds.TableViews, entity_name + "_", entity_name);
						}
					}
				}
				// In check mode, no qualifying entity means the paste is refused.
				if (checkMode)
					return false;
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			//if is a table view and copied a table...
			if (destObject is TableView && arrEnitities.Count == 1)
			{
				TableView tv = (TableView)destObject;
				if ((tv.Diagram is CompositeTableDef) && (arrEnitities[0] is CompositeTable)) return false;
				if (checkMode)
					return true;
				// The view's table before the paste is saved in oldTable.
				Table oldTable = tv.Table;
				// The schema's table with the clipboard entity's name is assigned. Its fields are
				// then reloaded into the view.
				tv.Table = schema.Tables[((Table)arrEnitities[0]).Name];
				tv.RetrieveFields();
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			// Pastes table views and view relations held by CopyDiagramElements.
			if (destObject is Diagram && dataSetDef.TableViews.Count > 0)
			{
				Diagram ds2 = (Diagram)destObject;
				// A composite table view is refused inside a composite diagram; the designer is
				// notified and false is returned, in check mode too.
				if (destObject is CompositeTableDef)
				{
					bool isComposite = false;
					for (int i = 0; i < dataSetDef.TableViews.Count; i++)
					{
						if (dataSetDef.TableViews[i].Table is CompositeTable)
						{
							isComposite = true;
							break;
						}
					}
					if(isComposite)
					{
						CallCustomBeginPasteMethod1(schema, checkMode);
						return false;
					}
				}
				if (checkMode)
					return true;
				// A single view is copied, renamed within the diagram, moved to x,y and rebound;
				// with several views each copy keeps the position stored in it.
				if (dataSetDef.TableViews.Count == 1)
				{
					object tvObj = dataSetDef.TableViews[0];
					object tvobj2 = CreateObjectCopy(tvObj,ds2);
					TableView tv2 = (TableView)tvobj2;
					tv2.Name = Schema.GetUniqueName(ds2.TableViews, dataSetDef.TableViews[0].Name + "_", dataSetDef.TableViews[0].Name);
					tv2.DesignInfo.Left = x;
					tv2.DesignInfo.Top = y;
					tv2.RebindDiagram(ds2);
					ds2.TableViews.Add(tv2);
				}
				else
				{
					TableViewCollection todcc = dataSetDef.TableViews;
					ViewRelationCollection vrs = dataSetDef.ViewRelations;
					// arr1 and arr2 are parallel: index k holds a held view and its new copy, so
					// relations can be moved onto the copies.
					ArrayList arr1 = new ArrayList();
					ArrayList arr2 = new ArrayList();
					for (int i = 0; i < todcc.Count; i++)
					{
						object tvobj2 = CreateObjectCopy(todcc[i],ds2);
						TableView tv2 = (TableView)tvobj2;
						arr1.Add(todcc[i]);
						arr2.Add(tv2);														
						tv2.Name = Schema.GetUniqueName(ds2.TableViews, todcc[i].Name + "_", todcc[i].Name);
						ds2.TableViews.Add(tv2);
						tv2.RebindDiagram(ds2);
					}
					for (int i = 0; i < vrs.Count; i++)
					{
						object  vrv2 = CreateObjectCopy(vrs[i],ds2);
						ViewRelation vr2 = (ViewRelation)vrv2;
						vr2.Name = Schema.GetUniqueName(ds2.ViewRelations, vrs[i].Name + "_", vrs[i].Name);
						ds2.ViewRelations.Add(vr2);
						vr2.RebindDiagram(ds2);
						TableView p = null;
						TableView c = null;
						// For a held relation with Parent A and Child B, arr1 is [A,B] and arr2 is
						// [A',B']. Then j1 = 0 gives c = A' and j2 = 1 gives p = B', so below
						// Parent becomes A' and Child becomes B'.
						object o1 = vrs[i].Parent;
						int j1 = arr1.IndexOf(o1);
						if (j1 > -1)
							c = (TableView)arr2[j1];
						object o2 = vrs[i].Child;
						int j2 = arr1.IndexOf(o2);
						if (j2 > -1)
							p = (TableView)arr2[j2];
						// The ends are rewired only when both of them were among the held views.
						if (j1 > -1 && j2 > -1)
						{
							vr2.Child = p;
							vr2.Parent = c;
							// The schema relation is dropped when a copied view's table no longer
							// matches that end of the relation.
							if (vr2.Parent != null && vr2.Relation != null)
							{
								if (vr2.Parent.Table != null && vr2.Relation.Parent != null)
									if (vr2.Parent.Table != vr2.Relation.Parent) vr2.Relation = null;
							}
							if (vr2.Child != null && vr2.Relation != null)
							{
								if (vr2.Child.Table != null && vr2.Relation.Child != null)
									if (vr2.Child.Table != vr2.Relation.Child) vr2.Relation = null;
							}
						}
					}
				}
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			// Fields dropped on a table or its field collection are copied, renamed within that
			// table's fields, attached to the table and added.
			if (destObject is TableFieldCollection || destObject is Table)
			{
				if (arrFields.Count > 0)
				{
					if (checkMode)
						return true;
					Table fldcTable = null;
					if (destObject is TableFieldCollection)
						fldcTable = ((TableFieldCollection)destObject).Table;
					else
						fldcTable = (Table)destObject;
					for (int i = 0; i < arrFields.Count; i++)
					{
						object ttffObj = CreateObjectCopy(arrFields[i], fldcTable);
						TableField tfFld = (TableField)ttffObj;
						tfFld.Name = Schema.GetUniqueName(fldcTable.Fields, tfFld.Name + "_", tfFld.Name);
						tfFld.AttachToTable(fldcTable);
						fldcTable.Fields.Add(tfFld);
					}
					CallCustomBeginPasteMethod1(schema, checkMode);
				}
			}
			// View fields are pasted into a view. The link to a table field is set again by the
			// name stored when they were copied.
			if (destObject is TableViewFieldCollection || destObject is TableView)
			{
				if (arrDiagramFields.Count > 0)
				{
					TableView tvFieldTable = null;
					if (destObject is TableView)
						tvFieldTable = (TableView)destObject;
					else
						tvFieldTable = ((TableViewFieldCollection)destObject).TableView;
					if (tvFieldTable.Diagram is CompositeTableDef) return false;
					if (checkMode)
						return true;
					for (int i = 0; i < arrDiagramFields.Count; i++)
					{
						object tvfObj = CreateObjectCopy(arrDiagramFields[i], tvFieldTable);
						TableViewField tvField = (TableViewField)tvfObj;
						string templatename = ((TableViewField)arrDiagramFields[i]).Name;
						tvField.Name = Schema.GetUniqueName(tvFieldTable.Fields, templatename + "_", templatename);
						tvField.RestoreTableField(tvFieldTable);
						if (tvFieldTable.Table != null)
						{
							// An empty stored name, from a source field that had no table field,
							// is looked up like any other name.
							int p1 = tvFieldTable.Table.Fields.IndexOf(arrDiagramFieldsLinkedFieldNames[i]);
							if (p1 > -1)
								tvField.TableField = tvFieldTable.Table.Fields[p1];
						}
						tvFieldTable.Fields.Add(tvField);
					}
					CallCustomBeginPasteMethod1(schema, checkMode);
				}
			}
			// Table fields dropped on a view each become a new view field with the same name and
			// type. It is linked to the view table's field of that name when there is one.
			if (destObject is TableViewFieldCollection || destObject is TableView)
			{
				if (arrFields.Count > 0)
				{
					TableView tvFieldTable = null;
					if (destObject is TableView)
						tvFieldTable = (TableView)destObject;
					else
						tvFieldTable = ((TableViewFieldCollection)destObject).TableView;
					if (tvFieldTable.Diagram is CompositeTableDef) return false;
					if (checkMode)
						return true;
					
					for (int i = 0; i < arrFields.Count; i++)
					{
						string templatename = ((TableField)arrFields[i]).Name;
						TableViewField tvField = new TableViewField( tvFieldTable);
						tvField.Name = Schema.GetUniqueName(tvFieldTable.Fields, templatename + "_", templatename);
						tvField.Type = ((TableField)arrFields[i]).Type;
						if (tvFieldTable.Table != null)
						{
							int p1 = tvFieldTable.Table.Fields.IndexOf(templatename);
							if (p1 > -1)
								tvField.TableField = tvFieldTable.Table.Fields[p1];
						}
					}
					CallCustomBeginPasteMethod1(schema, checkMode);
				}
			}
			// The relations are copied into the schema, renamed, and relinked through
			// RestoreSchemaLinks before they are added.
			if (destObject is RelationCollection)
			{
				if (arrRelationships.Count > 0)
				{
					if (checkMode)
						return true;
					for (int i = 0; i < arrRelationships.Count; i++)
					{
						string r_name = ((Relation)arrRelationships[i]).Name;
						object objObj = CreateObjectCopy(arrRelationships[i], schema);
						Relation rl = (Relation)objObj;
						rl.Name = Schema.GetUniqueName(schema.Relations, r_name + "_", r_name);
						rl.RestoreSchemaLinks(schema);
						schema.Relations.Add(rl);
					}
					CallCustomBeginPasteMethod1(schema, checkMode);
				}
			}
			// The connections are copied, renamed within the schema's connections, attached and
			// then added.
			if (destObject is ConnectionCollection)
			{
				if (arrConnections.Count > 0)
				{
					if (checkMode)
						return true;
					for (int i = 0; i < arrConnections.Count; i++)
					{
						string c_name = ((Connection)arrConnections[i]).Name;
						object objObj = CreateObjectCopy(arrConnections[i], schema);
						Connection cn = (Connection)objObj;
						cn.Name = Schema.GetUniqueName(schema.Connections, c_name + "_", c_name);
						cn.AttachToSchema(schema);
						schema.Connections.Add(cn);
					}
					CallCustomBeginPasteMethod1(schema, checkMode);
				}
			}
			// Each held DataTable becomes a new DbTable with one DbTableField per column.
			if (destObject is TableCollection || destObject is Schema)
			{
				if (dataSet.Tables.Count > 0)
				{
					if (checkMode)
						return true;
					for (int i = 0; i < dataSet.Tables.Count; i++)
					{
						DbTable dbTable = new DbTable(null, null);
						if (destObject is Schema)
						{
							// Tables are staggered by 10 per index: on a Schema the third table (i
							// = 2) goes to x+20, y+20; on a collection it goes to 30,30.
							dbTable.DesignInfo.Left = x + (i * 10);
							dbTable.DesignInfo.Top = y + (i * 10);
						}
						else
						{
							dbTable.DesignInfo.Left = 10 + (i * 10);
							dbTable.DesignInfo.Top = 10 + (i * 10);
						}
						dbTable.Name = Schema.GetUniqueName(schema.Tables,dataSet.Tables[i].TableName + "_",dataSet.Tables[i].TableName);
						dbTable.DbTableName = dataSet.Tables[i].TableName;						
						for (int j = 0 ; j < dataSet.Tables[i].Columns.Count ; j++)
						{
							DbTableField dbfield = new DbTableField(dbTable);
							System.Data.DataColumn dc = dataSet.Tables[i].Columns[j];
							dbfield.Type = dc.DataType;
							// Every column must carry an int NativeDbType property, as
							// CopyDataTables copies it from the source; if it is missing, the
							// unboxing cast throws.
							dbfield.NativeDbType = (int)dc.ExtendedProperties["NativeDbType"];
							dbfield.Name = Schema.GetUniqueName(dbTable.Fields,dc.ColumnName + "_",dc.ColumnName);
							dbfield.DbFieldName = dc.ColumnName;
							// Unique is set by CopyDataTables only for the source's primary-key
							// columns, so here it marks the key.
							dbfield.PrimaryKey = dc.Unique;
						}
						dbTable.SetSchema(schema);
						schema.Tables.Add(dbTable);
					}
					CallCustomBeginPasteMethod1(schema, checkMode);
				}
			}
			// A single data table dropped on a DbTable adds fields only when the DbTable's
			// DbTableName matches the DataTable's name. Those fields get a type and names, but no
			// native type or key.
			if (destObject is DbTable && dataSet.Tables.Count == 1)
			{
				DbTable dbTable = (DbTable)destObject;
				if(dbTable.DbTableName == dataSet.Tables[0].TableName )
				{
					if (checkMode)
						return true;
					for (int j = 0 ; j < dataSet.Tables[0].Columns.Count ; j++)
					{
						DbTableField dbfield = new DbTableField(dbTable);
						dbfield.Type = dataSet.Tables[0].Columns[j].DataType;  
						dbfield.Name = Schema.GetUniqueName(dbTable.Fields,dataSet.Tables[0].Columns[j].ColumnName + "_",dataSet.Tables[0].Columns[j].ColumnName);
						dbfield.DbFieldName = dataSet.Tables[0].Columns[j].ColumnName;
					}
				}
				// The designer is notified even when the names did not match and nothing was
				// added.
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			// Copied diagrams are cast to DataSetDef, so a held diagram of any other type makes
			// this paste throw.
			if (destObject is DataSetDefCollection && arrDiagrams.Count > 0)
			{
				if (checkMode)
					return true;
				for (int i = 0; i < arrDiagrams.Count; i++)
				{
					string ds_name = ((Diagram)arrDiagrams[i]).Name;
					object objObj = CreateObjectCopy(arrDiagrams[i], schema);
					DataSetDef ds = (DataSetDef)objObj;
					ds.Name = Schema.GetUniqueName(schema.DataSetDefs, ds_name + "_", ds_name);
					ds.SetSchema(schema);
					schema.DataSetDefs.Add(ds);
				}
				CallCustomBeginPasteMethod1(schema, checkMode);
			}
			if (!checkMode && schema.DesignerInfo != null)
				schema.DesignerInfo.OnBeginPaste(null);
			return false;
		}
		/// <summary>
		/// The copies stay attached to their source table's schema until Paste moves them.
		/// </summary>
		public void CopyEntities(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				object enClone = CreateObjectCopy(list[i], null);
				Table en = (Table)enClone;
				en.AttachToSchema(((Table)list[i]).Schema);
				arrEnitities.Add(en);
			}
		}
		public void CopyDiagrams(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				object diagramClone = CreateObjectCopy(list[i], null);
				Diagram diagram = (Diagram)diagramClone;
				diagram.SetSchema(((Diagram)list[i]).Schema);
				arrDiagrams.Add(diagram);
			}
		}
		/// <summary>
		/// The linked table-field name is taken from the original before the copy's link is
		/// cleared, and Paste uses it to relink by name.
		/// </summary>
		public void CopyDiagramEntityFields(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				object fieldClone = CreateObjectCopy(list[i], null);				
				arrDiagramFieldsLinkedFieldNames.Add(((TableViewField)list[i]).TableField == null ? "" : ((TableViewField)list[i]).TableField.Name);
				TableViewField fld = (TableViewField)fieldClone;
				fld.RestoreTableField(null);
				arrDiagramFields.Add(fld);
			}
		}
		/// <summary>
		/// Copies views into dataSetDef and keeps only the relations whose ends are both among the
		/// copied views.
		/// </summary>
		public void CopyDiagramElements(ArrayList list1 , ArrayList list2)
		{
			InitializeClipboard();
			for (int i = 0; i < list1.Count; i++)
			{
				object diagramClone = CreateObjectCopy(list1[i], dataSetDef);
				TableView diagram = (TableView)diagramClone;
				// Bound in the original's diagram, the copy finds its table and its fields' table
				// fields by name (setting Table would take all the table's fields instead of the
				// view's); adding it to the clipboard's diagram then moves it there.
				diagram.RebindDiagram(((TableView)list1[i]).Diagram);
				dataSetDef.TableViews.Add(diagram);
			}
			for (int i = 0; i < list2.Count; i++)
			{
				bool canPaste = true;
				ViewRelation rl = (ViewRelation)list2[i];
				// The loop repeats the same name checks and does not use j. When list1 is empty
				// the body never runs, and canPaste stays true.
				for (int j = 0; j < list1.Count; j++)
				{
					if (rl.Parent == null) canPaste = false;
					else if( dataSetDef.TableViews.IndexOf(rl.Parent.Name) < 0) canPaste = false;
					if (rl.Child == null) canPaste = false;
					else if( dataSetDef.TableViews.IndexOf(rl.Child.Name) < 0) canPaste = false;
				}
				if(canPaste)
				{
					object viewRelationClone = CreateObjectCopy(list2[i], dataSetDef);
					ViewRelation viewRelation = (ViewRelation)viewRelationClone;
					viewRelation.RebindDiagram(dataSetDef);
					// The copy is given the original's schema relation again after cloning.
					viewRelation.Relation = rl.Relation;
					dataSetDef.ViewRelations.Add(viewRelation);
				}
			}
		}
		/// <summary>
		/// The relations are stored as given, and Paste makes the copies.
		/// </summary>
		public void CopyRelationships(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				arrRelationships.Add(list[i]);
			}
		}
		public void CopyConnections(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				arrConnections.Add(list[i]);
			}
		}
		/// <summary>
		/// Each copy is detached from any table before it is stored.
		/// </summary>
		public void CopyEntityFields(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				object fieldClone = CreateObjectCopy(list[i], null);				
				TableField fld = (TableField)fieldClone;
				fld.AttachToTable(null);
				arrFields.Add(fld);
			}
		}
		/// <summary>
		/// Copies structure only: table and column names, data types, the NativeDbType property,
		/// and primary-key columns marked Unique.
		/// </summary>
		public void CopyDataTables(ArrayList list)
		{
			InitializeClipboard();
			for (int i = 0; i < list.Count; i++)
			{
				System.Data.DataTable dt = dataSet.Tables.Add();
				System.Data.DataTable dtsource = (System.Data.DataTable)list[i];
				dt.TableName = dtsource.TableName;
				for (int j = 0 ; j < dtsource.Columns.Count ; j++)
				{
					System.Data.DataColumn dc = new System.Data.DataColumn();
					dc.ColumnName = dtsource.Columns[j].ColumnName;
					dc.DataType = dtsource.Columns[j].DataType;
					dc.ExtendedProperties["NativeDbType"] = dtsource.Columns[j].ExtendedProperties["NativeDbType"];
					dt.Columns.Add(dc);
				}
				// Primary-key columns are marked Unique because Paste reads Unique as the key
				// flag.
				for (int j = 0; j < dtsource.PrimaryKey.GetLength(0); j ++)
				{
					string colname = dtsource.PrimaryKey[j].ColumnName;
					if (dt.Columns[colname] != null)
						dt.Columns[colname].Unique = true;
				}
			}
		}
		/// <summary>
		/// Gets the copied content type.
		/// </summary>
		public Type StoredDataType
		{
			// The stores are checked in a fixed order. Most branches return the type of the first
			// held item; the field branch returns the type of the ArrayList itself.
			get
			{
				if (arrEnitities.Count > 0)
				{
					/// Get the type.
					return arrEnitities[0].GetType();
				}
				if (arrFields.Count > 0)
				{
					/// Get the type.
					return arrFields.GetType();
				}
				if (arrRelationships.Count > 0)
				{
					/// Get the type.
					return arrRelationships[0].GetType();
				}
				if (arrConnections.Count > 0)
				{
					/// Get the type.
					return arrConnections[0].GetType();
				}
				if (arrDiagramFields.Count > 0)
				{
					/// Get the type.
					return arrDiagramFields[0].GetType();
				}
				if (dataSetDef != null)
				{
					/// Get the type.
					return dataSetDef.GetType();
				}
				if (dataSet != null)
				{
					return dataSet.GetType();
				}
				return null;
			}
		}

	}
}
