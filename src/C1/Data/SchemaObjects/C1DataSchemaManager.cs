/*
 * Keeps a schema consistent after an edit to one of its objects, then passes the same event on to
 * the schema's DesignerInfo when there is one. The objects are tables, fields, diagrams, table
 * views, relations and connections. A composite table owns a CompositeTableDef diagram whose table
 * views expose TableViewFields, and each CompositeTableField points at one of those view fields.
 * Removals therefore cascade from tables to view fields to composite fields and to the joins of
 * simple relations. Primary key fields that no relation join hides in a composite diagram ("free"
 * keys) get their own composite field, and CheckFreePrimaries redoes this after a relation or join
 * changes. Static helpers report whether an object is still referenced, test whether a key is free
 * or hidden, and find DbTables and their fields by name, ignoring case.
 */
using System;
using System.Collections;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// The C1DataSchemaManager is used for managing referential integrity
	/// of schema objects.
	/// </summary>
	public class C1DataSchemaManager : ISchemaManager
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the C1.Data.SchemaObjects.C1DataSchemaManager class.
		/// </summary>
		public C1DataSchemaManager()
			: base()
		{}
		#endregion
		#region ISchemaManager implementation
		/// <summary>
		/// A null schema or a missing DesignerInfo makes this a no-op.
		/// </summary>
		public void Dirty(Schema schema)
		{
			if (schema != null)
				if (schema.DesignerInfo != null)
					schema.DesignerInfo.SetDirty();
		}
		/// <summary>
		/// Does no cascade of its own; it only forwards, and does nothing when the table has no
		/// schema.
		/// </summary>
		public void Entities_InsertComplete(Table e)
		{
			Schema schema = e.Schema;
			if (schema == null)
				return;
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Entities_InsertComplete(e);
		}
		/// <summary>
		/// Clears every reference to the removed table in three passes: composite table defs,
		/// dataset defs, then relations. The designer is told last, so it sees the cleaned-up
		/// state.
		/// </summary>
		public void Entities_RemoveComplete(Table e)
		{
			Schema schema = e.Schema;
			if (schema == null)
				return;
			// Only SimpleTable removals cascade; removing any other kind of table goes straight to
			// the designer notification.
			if (e is SimpleTable)
			{
				for(int i=0; i<schema.Tables.Count; i++)
				{
					if (schema.Tables[i] is CompositeTable)
					{						
						CompositeTable ct = schema.Tables[i] as CompositeTable;
						if (ct.CompositeTableDef != null)
						{
							for (int j=0; j < ct.CompositeTableDef.TableViews.Count; j++)
							{
								// The view over the removed table stays in the composite def but
								// is emptied and detached (fields cleared, Table set to null).
								if (ct.CompositeTableDef.TableViews[j].Table == e)
								{
									ct.CompositeTableDef.TableViews[j].Fields.Clear();
									ct.CompositeTableDef.TableViews[j].Table = null;
								}
							}
						}
					}
				}
				// Views over the removed table in every dataset definition are detached the same
				// way.
				for(int i=0; i<schema.DataSetDefs.Count; i++)
				{
					Diagram d = schema.DataSetDefs[i];
					for(int j=0; j<d.TableViews.Count; j++)
					{
						if (d.TableViews[j].Table == e)
						{
							TableView tv = d.TableViews[j];
							tv.Fields.Clear();
							tv.Table = null;
						}
					}
				}
				for(int i=0; i<schema.Relations.Count; i++)
				{
					Relation r = schema.Relations[i];
					if (r is SimpleRelation)
					{
						SimpleRelation sr = (SimpleRelation)r;
						// After each RemoveAt the for loop restarts from 0, because removal shifts
						// later joins down. The while loop ends after a full pass removes nothing.
						// For joins [A,B,C] where A and B touch e: pass 1 removes A, pass 2
						// removes B (now at index 0), and pass 3 finds nothing.
						bool wasRemove = true;
						while(wasRemove)
						{
							wasRemove = false;
							for(int j=0; j<sr.Joins.Count; j++)
								if (((sr.Joins[j].ParentField != null) && (sr.Joins[j].ParentField.Table == e)) || 
									((sr.Joins[j].ChildField != null) && (sr.Joins[j].ChildField.Table == e)))
								{
									sr.Joins.RemoveAt(j);
									wasRemove = true;
									break;
								}
						}
					}
					else
					{
						// Every relation that is not a SimpleRelation is cast to
						// CompositeRelation, so only these two kinds are expected in
						// schema.Relations.
						CompositeRelation cr = (CompositeRelation)r;
						if (cr.ParentTableView != null && cr.ParentTableView.Table == e)
							cr.ParentTableView = null;
						if (cr.ChildTableView != null && cr.ChildTableView.Table == e)
							cr.ChildTableView = null;
					}
					// The relation itself stays in the schema; only a parent or child end that
					// pointed at e becomes null.
					if (r.Parent == e)
						r.Parent = null;
					if (r.Child == e)
						r.Child = null;
				}
			}
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Entities_RemoveComplete(e);
		}
		public void Entity_NameChangeComplete(Table e)
		{
			Schema schema = e.Schema;
			if (schema == null)
				return;
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Entity_NameChangeComplete(e);
		}
		/// <summary>
		/// Adding a plain field to a table adds a same-named TableViewField to each composite def
		/// view over that table. Adding a composite field skips this step.
		/// </summary>
		public void EntityFields_InsertComplete(TableField f)
		{
			if ((f.Table == null) || (f.Table.Schema == null))
				return;
			Schema schema = f.Table.Schema;
			if (!(f is CompositeTableField))
				for(int i=0; i<schema.Tables.Count; i++)
				{
					if (schema.Tables[i] is CompositeTable)
					{						
						CompositeTable ct = (CompositeTable)schema.Tables[i];
						for (int j=0; j < ct.CompositeTableDef.TableViews.Count; j++)
						{
							TableView tv = ct.CompositeTableDef.TableViews[j];
							if (tv.Table == f.Table)
							{
								// No Add call follows; the new field reaches the view only through
								// the tv passed to its constructor.
								TableViewField nf = new TableViewField(tv);
								nf.Name = f.Name;
								nf.TableField = f;
							}
						}
					}
				}
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.EntityFields_InsertComplete(f);
		}
		/// <summary>
		/// The removal cascades as follows. For a DbTableField only, the composite fields and
		/// composite def view fields sourced from f go. For any field kind, dataset view fields
		/// mapping f go. Finally, join ends in simple relations that name f are nulled.
		/// </summary>
		public void EntityFields_RemoveComplete(TableField f)
		{
			if ((f.Table == null) || (f.Table.Schema == null))
				return;
			Schema schema = f.Table.Schema;
			if (f is DbTableField)
				for(int i=0; i<schema.Tables.Count; i++)
				{
					if (schema.Tables[i] is CompositeTable)
					{						
						CompositeTable ct = (CompositeTable)schema.Tables[i];
						// k advances only when nothing was removed, so the element that shifts
						// into slot k is checked as well.
						int k=0;
						while (k < ct.Fields.Count)
						{
							CompositeTableField ctf = (CompositeTableField)ct.Fields[k];
							if (ctf.TableViewField != null && ctf.TableViewField.TableField == f)
							{
								ct.Fields.RemoveAt(k);
							}
							else
								k++;
						}
						for (int j=0; j < ct.CompositeTableDef.TableViews.Count; j++)
						{
							TableView tv = ct.CompositeTableDef.TableViews[j];
							// The break means only the first matching view field per view is
							// removed, while the dataset pass below removes every match.
							for (k=0; k < tv.Fields.Count; k++)
								if (tv.Fields[k].TableField == f)
								{
									tv.Fields.RemoveAt(k);
									break;
								}
						}
					}
				}
			// The dataset pass runs for every field kind, not only DbTableField.
			for (int i=0; i < schema.DataSetDefs.Count; i++)
			{
				for (int j=0; j < schema.DataSetDefs[i].TableViews.Count; j++)
				{
					TableView tv = schema.DataSetDefs[i].TableViews[j];
					int k=0;
					while (k < tv.Fields.Count)
						if (tv.Fields[k].TableField == f)
						{
							tv.Fields.RemoveAt(k);
						}
						else
							k++;
				}
			}
			for (int i=0; i < schema.Relations.Count; i++)
			{
				Relation r = schema.Relations[i];
				// Each join keeps its place with a null field, unlike table removal, which drops
				// whole joins.
				if (!(r is CompositeRelation))
				{
					SimpleRelation sr = (SimpleRelation)r;
					for (int j=0; j < sr.Joins.Count; j++)
					{
						JoinCondition jc = sr.Joins[j];
						if (jc.ChildField == f)
							jc.ChildField = null;
						if (jc.ParentField == f)
							jc.ParentField = null;
					}
				}
			}

			if (schema.DesignerInfo != null)
				schema.DesignerInfo.EntityFields_RemoveComplete(f);
		}
		/// <summary>
		/// Does the same as field removal, but for all fields of table t at once, matched through
		/// TableField.Table. Views over t are emptied but kept.
		/// </summary>
		public void EntityFields_ClearComplete(Table t)
		{
			Schema schema = t.Schema;
			for(int i=0; i<schema.Tables.Count; i++)
			{
				if (schema.Tables[i] is CompositeTable)
				{						
					CompositeTable ct = (CompositeTable)schema.Tables[i];
					int k=0;
					while (k < ct.Fields.Count)
					{
						CompositeTableField ctf = (CompositeTableField)ct.Fields[k];
						if (ctf.TableViewField != null && ctf.TableViewField.TableField != null && ctf.TableViewField.TableField.Table == t)
						{
							ct.Fields.RemoveAt(k);
						}
						else
							k++;
					}
					for (int j=0; j < ct.CompositeTableDef.TableViews.Count; j++)
					{
						TableView tv = ct.CompositeTableDef.TableViews[j];
						if (tv.Table == t)
							tv.Fields.Clear();
					}
				}
			}
			for (int i=0; i < schema.DataSetDefs.Count; i++)
			{
				for (int j=0; j < schema.DataSetDefs[i].TableViews.Count; j++)
				{
					TableView tv = schema.DataSetDefs[i].TableViews[j];
					if (tv.Table == t)
						tv.Fields.Clear();
				}
			}
			for (int i=0; i < schema.Relations.Count; i++)
			{
				Relation r = schema.Relations[i];
				if (!(r is CompositeRelation))
				{
					SimpleRelation sr = (SimpleRelation)r;
					for (int j=0; j < sr.Joins.Count; j++)
					{
						JoinCondition jc = sr.Joins[j];
						if (jc.ChildField != null && jc.ChildField.Table == t)
							jc.ChildField = null;
						if (jc.ParentField != null && jc.ParentField.Table == t)
							jc.ParentField = null;
					}
				}
			}
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.EntityFields_ClearComplete(t);
		}
		/// <summary>
		/// Finds the owning schema. A view field yields one only when its diagram is a DataSetDef,
		/// so view fields in composite defs return early. Any other field is cast to TableField.
		/// </summary>
		public void Field_NameChangeComplete(Field f)
		{
			Schema schema = null;
			if (f is TableViewField)
			{
				TableViewField tvf = (TableViewField) f;
				if (tvf.TableView != null && tvf.TableView.Diagram != null)
				{
					// A view field in a CompositeTableDef leaves schema null here, so its rename
					// is neither propagated nor forwarded.
					schema = (tvf.TableView.Diagram is DataSetDef) ? tvf.TableView.Diagram.Schema : null;
				}
			}
			else
			{
				if (((TableField) f).Table != null)
				{
					schema = ((TableField) f).Table.Schema;
				}
			}
			if (schema == null)
				return;
			// Renames spread only from non-composite fields into composite def view fields.
			// Dataset view fields and composite fields are renamed by ReassignRefFieldNames
			// instead.
			if (!(f is CompositeTableField))
				for(int i=0; i<schema.Tables.Count; i++)
				{
					if (schema.Tables[i] is CompositeTable)
					{						
						CompositeTable ct = (CompositeTable)schema.Tables[i];
						for (int j=0; j < ct.CompositeTableDef.TableViews.Count; j++)
						{
							TableView tv = ct.CompositeTableDef.TableViews[j];
							for(int k=0; k<tv.Fields.Count; k++)
							{
								TableViewField field = tv.Fields[k];
								if (field.TableField == f)
								{
									field.Name = f.Name;
								}
							}
						}
					}
				}
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Field_NameChangeComplete(f);
		}
		/// <summary>
		/// Runs after a field's PrimaryKey flag changes. Phase one runs only when the field became
		/// a key: each composite def view over f's table gets a composite field for f's view field
		/// if that view field is a free key and has none yet. Phase two exposes, in each dataset
		/// view over a composite table, a composite field mapped from f if it is free and not yet
		/// shown. Clearing the flag removes nothing.
		/// </summary>
		public void TableField_PrimaryKeyChangeComplete(TableField f)
		{
			Table t = f.Table;
			if (t == null)
				return;
			Schema schema = t.Schema;
			if (schema == null)
				return;
			for(int i=0; i<schema.Tables.Count; i++)
			{
				if (schema.Tables[i] is CompositeTable)
				{						
					CompositeTable ct = (CompositeTable)schema.Tables[i];
					CompositeTableDef compTable = ct.CompositeTableDef;
					if (f.PrimaryKey)
					{
						for (int j=0; j < compTable.TableViews.Count; j++)
						{
							if (compTable.TableViews[j].Table == f.Table)
							{
								TableViewField field = null;
								TableView tv = compTable.TableViews[j];
								int k;
								for (k=0; k < tv.Fields.Count; k++)
								{
									if (tv.Fields[k].TableField == f)
									{
										field = tv.Fields[k];
										break;
									}
								}
								// add becomes true when a composite field already maps this view
								// field, which means no new one is created.
								bool add = false;
								for (k=0; k < ct.Fields.Count; k++)
								{
									CompositeTableField ctf = (CompositeTableField)ct.Fields[k];
									if (ctf.TableViewField == field)
									{
										add = true;
										break;
									}
								}
								if (!add && field != null)
									if (IsFreePrimaryKeyField(field))
									{
										// The name comes from GetUniqueName checked against
										// ct.Fields, with the view field's name and that name plus
										// "_" as inputs.
										CompositeTableField ctf = new CompositeTableField(ct, Schema.GetUniqueName(ct.Fields, field.Name+"_", field.Name));
										ctf.TableViewField = field;
									}
							}
						}
					}
				}
			}
			for (int i=0; i < schema.DataSetDefs.Count; i++)
			{
				DataSetDef dsd = schema.DataSetDefs[i];
				for (int j=0; j < dsd.TableViews.Count; j++)
				{
					TableView tv = dsd.TableViews[j];
					Table t2 = tv.Table;
					if (t2 is CompositeTable)
					{
						bool flag = false;
						CompositeTableField ctf = null;
						CompositeTable ct = (CompositeTable)t2;
						for (int k=0; k < ct.Fields.Count; k++)
						{
							CompositeTableField field = (CompositeTableField)ct.Fields[k];
							if (field.TableViewField != null)
								if (field.TableViewField.TableField == f)
								{
									flag = true;
									ctf = field;
									break;
								}
						}
						// flag being true guarantees ctf is non-null. The cast selects the
						// TableField overload, which checks the composite field's own key flag and
						// whether its source view field is hidden.
						if (flag && IsFreePrimaryKeyField((TableField)ctf))
						{
							bool add = false;
							for (int k=0; k < tv.Fields.Count; k++)
							{
								TableViewField field = tv.Fields[k];
								if (field.TableField == ctf)
								{
									add = true;
									break;
								}
							}
							if (!add)
							{
								TableViewField field = new TableViewField(tv);
								field.TableField = ctf;
								// The view field's name is made unique against tv.Fields from the
								// composite field's name.
								field.Name = Schema.GetUniqueName(tv.Fields, ctf.Name+"_", ctf.Name);
							}
						}
					}
				}
			}			
			if ((f.Table != null) && (f.Table.Schema != null) && (f.Table.Schema.DesignerInfo != null))
				f.Table.Schema.DesignerInfo.TableField_PrimaryKeyChangeComplete(f);
		}
		/// <summary>
		/// When a composite field's source changes and the field is a primary key, each dataset
		/// view over its table gets a view field for it, unless one already maps it. Non-key fields
		/// are only forwarded.
		/// </summary>
		public void ComplexEntityField_DiagramEntityFieldChangeComplete(TableField f)
		{
			if (f.Table == null)
				return;
			Schema schema = f.Table.Schema;
			if (schema == null)
				return;
			if (f.PrimaryKey)
			{
				for (int j=0; j < schema.DataSetDefs.Count; j++)
				{
					for (int k=0; k < schema.DataSetDefs[j].TableViews.Count; k++)
					{
						TableView tv = schema.DataSetDefs[j].TableViews[k];
						if (tv.Table == f.Table)
						{
							bool add = false;
							for (int i=0; i < tv.Fields.Count; i++)
							{
								if (tv.Fields[i].TableField == f)
								{
									add = true;
									break;
								}
							}
							if (!add)
							{					
								TableViewField field = new TableViewField(tv);
								field.Name = Schema.GetUniqueName(tv.Fields, f.Name+"_", f.Name);
								field.TableField = f;
							}
						}
					}
				}
			}
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.ComplexEntityField_DiagramEntityFieldChangeComplete(f);
		}
		/// <summary>
		/// Diagrams that are CompositeTableDefs are never forwarded; only other diagrams reach the
		/// designer.
		/// </summary>
		public void Diagrams_InsertComplete(Diagram d)
		{
			if (d is CompositeTableDef)
				return;
			Schema schema = d.Schema;
			if (schema == null) return;
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Diagrams_InsertComplete(d);
		}
		public void Diagrams_RemoveComplete(Diagram d)
		{
			if (d is CompositeTableDef)
				return;
			Schema schema = d.Schema;
			if (schema == null) return;
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Diagrams_RemoveComplete(d);
		}
		public void Diagram_NameChangeComplete(Diagram d)
		{
			Schema schema = d.Schema;
			if (schema == null) return;
			if (schema.DesignerInfo != null)
				schema.DesignerInfo.Diagram_NameChangeComplete(d);
		}
		/// <summary>
		/// In a composite def, a newly inserted view that has a table gets a composite field for
		/// each of its free primary key fields. The schema comes from the DataSetDef itself, or
		/// else from the composite table of the diagram cast to CompositeTableDef; several handlers
		/// below repeat this lookup.
		/// </summary>
		public void DiagramEntities_InsertComplete(TableView de)
		{
			if (de.Diagram == null)
				return;
			// A view without a table gets no composite fields.
			if ((de.Table != null) && (de.Diagram is CompositeTableDef))
			{
				CompositeTable ct = ((CompositeTableDef)de.Diagram).CompositeTable;
				for (int i=0; i < de.Fields.Count; i++)
					if (IsFreePrimaryKeyField(de.Fields[i]))
					{
						CompositeTableField ctf = new CompositeTableField(ct, Schema.GetUniqueName(ct.Fields, de.Fields[i].Name+"_", de.Fields[i].Name));
						ctf.TableViewField = de.Fields[i];
					}
			}
			Schema schema = null;
			if (de.Diagram is DataSetDef)
				schema = de.Diagram.Schema;
			else
			{
				Diagram dataSet = de.Diagram;
				CompositeTable ct = ((CompositeTableDef)dataSet).CompositeTable;
				if (ct != null)
					schema = ct.Schema;
			}
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.DiagramEntities_InsertComplete(de);
		}
		/// <summary>
		/// Drops every view relation in the diagram that has the view as parent or child. Then, in
		/// a composite def, it drops the composite fields sourced from the view's fields.
		/// </summary>
		public void DiagramEntities_RemoveComplete(TableView de)
		{
			if (de.Diagram == null)
				return;
			// i advances only when nothing was removed at i, so shifted entries are checked too.
			int i=0;
			while(i<de.Diagram.ViewRelations.Count)
			{
				ViewRelation r = de.Diagram.ViewRelations[i];
				if (r.Parent != null && r.Parent.Equals(de))
				{
					de.Diagram.ViewRelations.RemoveAt(i);
				}
				else
					if (r.Child != null && r.Child.Equals(de))
				{
					de.Diagram.ViewRelations.RemoveAt(i);
				}
				else
					i++;
			}
			Schema schema = null;
			if (de.Diagram is DataSetDef)
				schema = de.Diagram.Schema;
			else
			{
				Diagram dataSet = de.Diagram;
				CompositeTable ct = ((CompositeTableDef)dataSet).CompositeTable;
				if (ct != null)
					schema = ct.Schema;
				// Removal restarts from index 0 after each hit until a pass removes nothing.
				bool wasRemove = true;
				while (wasRemove)
				{
					wasRemove = false;
					for (i = 0; i < ct.Fields.Count; i++)
					{
						CompositeTableField ctf = (CompositeTableField)ct.Fields[i];
						if (ctf.TableViewField != null && ctf.TableViewField.TableView == de)
						{
							ct.Fields.RemoveAt(i);
							wasRemove = true;
							break;
						}
					}
				}
			}
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.DiagramEntities_RemoveComplete(de);
		}
		public void DiagramRelationships_InsertComplete(ViewRelation dr)
		{
			if (dr.Diagram == null)
				return;
			Schema schema = null;
			if (dr.Diagram is DataSetDef)
				schema = dr.Diagram.Schema;
			else
			{
				Diagram dataSet = dr.Diagram;
				CompositeTable ct = ((CompositeTableDef)dataSet).CompositeTable;
				if (ct != null)
					schema = ct.Schema;
			}
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.DiagramRelationships_InsertComplete(dr);
		}
		/// <summary>
		/// Removing a view relation in a composite def can make a joined field visible again. Both
		/// end views are therefore rechecked for free keys before the designer is told.
		/// </summary>
		public void DiagramRelationships_RemoveComplete(ViewRelation dr)
		{
			if (dr.Diagram == null)
				return;
			Schema schema = null;
			if (dr.Diagram is DataSetDef)
				schema = dr.Diagram.Schema;
			else
			{
				CheckFreePrimaries(dr.Parent);
				CheckFreePrimaries(dr.Child);
				Diagram dataSet = dr.Diagram;
				CompositeTable ct = ((CompositeTableDef)dataSet).CompositeTable;
				if (ct != null)
					schema = ct.Schema;
			}
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.DiagramRelationships_RemoveComplete(dr);		
		}
		/// <summary>
		/// Does the same recheck when the relation behind a view relation changes. Nothing happens
		/// when the relation or the diagram is null.
		/// </summary>
		public void ViewRelation_RelationChangeComplete(ViewRelation rel)
		{
			if ((rel.Relation == null) || (rel.Diagram == null))
				return;
			Schema schema = null;
			if (rel.Diagram is DataSetDef)
				schema = rel.Diagram.Schema;
			else
			{
				CheckFreePrimaries(rel.Parent);
				CheckFreePrimaries(rel.Child);
				Diagram dataSet = rel.Diagram;
			CompositeTable ct = ((CompositeTableDef)dataSet).CompositeTable;
				if (ct != null)
					schema = ct.Schema;
			}
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.ViewRelation_RelationChangeComplete(rel);
		}
		/// <summary>
		/// Only rechecks free keys; these two handlers never notify the designer.
		/// </summary>
		public void ViewRelation_ParentChangeComplete(ViewRelation vr)
		{
			if (vr.Diagram is CompositeTableDef)
			{
				CheckFreePrimaries(vr.Parent);
				CheckFreePrimaries(vr.Child);
			}
		}
		public void ViewRelation_ChildChangeComplete(ViewRelation vr)
		{
			if (vr.Diagram is CompositeTableDef)
			{
				CheckFreePrimaries(vr.Parent);
				CheckFreePrimaries(vr.Child);
			}
		}
		/// <summary>
		/// 	Performes free primary key checking
		/// </summary>
		/// <param name="tv"></param>
		protected virtual void CheckFreePrimaries(TableView tv)
		{
			// Handles views in a CompositeTableDef only; views in other diagrams, or a def without
			// a composite table, return with no effect. Pass one removes composite fields backed
			// by view fields that a join now hides. Pass two adds one for each free key that has
			// none.
			if (tv == null)
				return;
			Schema schema=null;
			if (tv.Diagram is CompositeTableDef)
			{
				CompositeTable ctable = ((CompositeTableDef)tv.Diagram).CompositeTable;
				if (ctable == null)
					return;
				schema = ctable.Schema;
				for (int i=0; i<tv.Fields.Count; i++)
				{
					// Delete old hidden related field
					if (IsHiddenRelatedField(tv.Fields[i]))
					{
						int j=0;
						while(j<ctable.Fields.Count)
						{
							CompositeTableField ctf = (CompositeTableField)ctable.Fields[j];
							if (ctf.TableViewField == tv.Fields[i])
							{
								ctable.Fields.RemoveAt(j);
							}
							else
								j++;
						}	
					}
				}
				for (int i=0; i<tv.Fields.Count; i++)
				{
					// Add new free PK
					bool check = IsFreePrimaryKeyField(tv.Fields[i]);
					if (check)
					{
						// needInsert becomes true when a composite field already maps this view
						// field, so nothing is inserted in that case.
						bool needInsert = false;
						for (int j=0; j<ctable.Fields.Count; j++)
						{
							CompositeTableField ctf = (CompositeTableField)ctable.Fields[j];
							if (ctf.TableViewField == tv.Fields[i])
							{
								needInsert = true;
								break;
							}
						}
						if (!needInsert)
						{
							CompositeTableField ctf = new CompositeTableField(ctable, Schema.GetUniqueName(ctable.Fields, tv.Fields[i].Name+"_", tv.Fields[i].Name));
							ctf.TableViewField = tv.Fields[i];
						}
					}
				}
				if ((schema != null) && (schema.DesignerInfo != null))
					schema.DesignerInfo.ComplexEntityField_CheckFreePrimaries(tv);	
			}
		}
		public void DiagramEntity_NameChangeComplete(TableView de)
		{	
			if (de.Diagram == null)
				return;
			Schema schema = null;
			if (de.Diagram is DataSetDef)
				schema = de.Diagram.Schema;
			else
			{
				Diagram dataSet = de.Diagram;
				CompositeTable ct = ((CompositeTableDef)dataSet).CompositeTable;
				if (ct != null)
					schema = ct.Schema;
			}
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.DiagramEntity_NameChangeComplete(de);
		}
		/// <summary>
		/// Runs after a view is pointed at a different table. View relations touching the view that
		/// carry a Relation are removed; ones whose Relation is null stay. Fields are then reloaded
		/// with RetrieveFields. In a composite def, the view's composite fields are rebuilt from
		/// scratch. Relations go first so their joins no longer mark the new fields as hidden.
		/// </summary>
		public void DiagramEntity_EntityDefChangeComplete(TableView de, Table oldValue)
		{
			if (de.Diagram == null)
				return;
			Schema schema = null;
			bool wasRemove = true;
			while (wasRemove)
			{
				wasRemove = false;
				for (int i=0; i<de.Diagram.ViewRelations.Count; i++)
				{
					if ((de.Diagram.ViewRelations[i].Parent == de) || (de.Diagram.ViewRelations[i].Child == de))
					{
						if (de.Diagram.ViewRelations[i].Relation != null)
						{
							// Removal restarts the scan from index 0 until a full pass removes
							// nothing.
							de.Diagram.ViewRelations.RemoveAt(i);
							wasRemove = true;
							break;
						}
					}
				}
			}
			de.RetrieveFields();
			if (de.Diagram is CompositeTableDef)
			{
				CompositeTable ct = ((CompositeTableDef)de.Diagram).CompositeTable;
				int i=0;
				while(i<ct.Fields.Count)
				{
					CompositeTableField ctf = (CompositeTableField)ct.Fields[i];
					if (ctf.TableViewField != null && ctf.TableViewField.TableView == de)
					{
						ct.Fields.RemoveAt(i);
					}
					else
						i++;
				}
				// One composite field is added for each free key among the freshly retrieved
				// fields.
				for (i=0; i<de.Fields.Count; i++)
					if (IsFreePrimaryKeyField(de.Fields[i]))
					{
						CompositeTableField ctf = new CompositeTableField(ct, Schema.GetUniqueName(ct.Fields, de.Fields[i].Name+"_", de.Fields[i].Name));
						ctf.TableViewField = de.Fields[i];
					}
				if (ct != null)
					schema = ct.Schema;
			}
			else
				schema = de.Diagram.Schema;
			if ((schema != null) && (schema.DesignerInfo != null))
				schema.DesignerInfo.DiagramEntity_EntityDefChangeComplete(de);
		}
		/// <summary>
		/// Removes every composite field backed by the removed view field; designer lookup goes
		/// through tv.DiagramSchema.
		/// </summary>
		public void DiagramEntityFields_RemoveComplete(TableViewField f)
		{
			TableView tv = f.TableView;
			if (tv == null)
				return;
			if (tv.Diagram is CompositeTableDef)
			{
				CompositeTableDef ctable = (CompositeTableDef)tv.Diagram;
				CompositeTable ct = ctable.CompositeTable;
				bool wasRemove = true;
				while (wasRemove)
				{
					wasRemove = false;
					for (int i=0; i<ct.Fields.Count; i++)
					{
						CompositeTableField ctf = (CompositeTableField)ct.Fields[i];
						if (ctf.TableViewField == f)
						{
							ct.Fields.RemoveAt(i);
							wasRemove = true;
							break;
						}
					}
				}
			}
			if (tv.DiagramSchema != null && tv.DiagramSchema.DesignerInfo != null)
				tv.DiagramSchema.DesignerInfo.DiagramEntityFields_RemoveComplete(f);	
		}
		public void DiagramEntityFields_InsertComplete(TableViewField f)
		{
			TableView tv = f.TableView;
			if (tv == null)
				return;
			if (tv.DiagramSchema != null && tv.DiagramSchema.DesignerInfo != null)
				tv.DiagramSchema.DesignerInfo.DiagramEntityFields_InsertComplete(f);			
		}
		/// <summary>
		/// Removes every view relation that uses r, in composite defs and dataset defs. For a
		/// simple relation it also unlinks composite relations built on it; those stay in the
		/// schema with SimpleRelation set to null.
		/// </summary>
		public void Relationships_RemoveComplete(Relation r)
		{
			for (int i=0; i < r.Schema.Tables.Count; i++)
				if (r.Schema.Tables[i] is CompositeTable)
				{						
					CompositeTable ct = r.Schema.Tables[i] as CompositeTable;
					int j=0;
					// j advances only past entries that are kept.
					while(j<ct.CompositeTableDef.ViewRelations.Count)
					{
						if (ct.CompositeTableDef.ViewRelations[j].Relation == r)
						{
							ct.CompositeTableDef.ViewRelations.RemoveAt(j);
						}
						else
							j++;
					}
				}
			for (int i=0; i < r.Schema.DataSetDefs.Count; i++)
			{		
				int j=0;
				DataSetDef dsd = r.Schema.DataSetDefs[i];
				while(j<dsd.ViewRelations.Count)
				{
					if (dsd.ViewRelations[j].Relation == r)
					{
						dsd.ViewRelations.RemoveAt(j);
					}
					else
						j++;
				}
			}
			if (r is SimpleRelation)
			{
				for (int i=0; i < r.Schema.Relations.Count; i++)
					if (r.Schema.Relations[i] is CompositeRelation)
					{
						CompositeRelation cr = r.Schema.Relations[i] as CompositeRelation;
						if (cr.SimpleRelation == r)
						{
							cr.SimpleRelation = null;
						}
					}
			}
			if ((r.Schema != null) && (r.Schema.DesignerInfo != null))
				r.Schema.DesignerInfo.Relationships_RemoveComplete(r);
		}
		public void Relationships_InsertComplete(Relation r)
		{
			if ((r.Schema != null) && (r.Schema.DesignerInfo != null))
				r.Schema.DesignerInfo.Relationships_InsertComplete(r);
		}
		public void Relationship_NameChangeComplete(Relation r)
		{
			if ((r == null) || (r.Schema == null)) return;
			if (r.Schema.DesignerInfo != null)
				r.Schema.DesignerInfo.Relationship_NameChangeComplete(r);
		}
		public void Relationship_ParentChangeComplete(Relation r)
		{
			if ((r == null) || (r.Schema == null)) return;
			if (r.Schema.DesignerInfo != null)
				r.Schema.DesignerInfo.Relationship_ParentChangeComplete(r);
		}
		public void Relationship_ChildChangeComplete(Relation r)
		{
			if ((r == null) || (r.Schema == null)) return;
			if (r.Schema.DesignerInfo != null)
				r.Schema.DesignerInfo.Relationship_ChildChangeComplete(r);
		}
		/// <summary>
		/// Forwards only when the join, its owner schema and the designer info are all present.
		/// </summary>
		public void Relationship_JoinsRemoveComplete(JoinCondition join)
		{	
			if ((join == null) || (join.OwnerSchema == null) || (join.OwnerSchema.DesignerInfo == null)) return;
			join.OwnerSchema.DesignerInfo.Relationship_JoinsRemoveComplete(join);
		}
		/// <summary>
		/// A changed join field can change which view fields count as hidden, so dependent
		/// composite views are rechecked.
		/// </summary>
		public void Relationship_JoinParentFieldChangeComplete(JoinCondition join)
		{
			CheckOrPerformRechecking(join);
		}
		public void Relationship_JoinChildFieldChangeComplete(JoinCondition join)
		{
			CheckOrPerformRechecking(join);
		}
		/// <summary>
		/// 	Performes free primaries recheching after JoinCondition changing
		/// </summary>
		/// <param name="join"></param>
		private void CheckOrPerformRechecking(JoinCondition join)
		{			
			// Joins whose owner is cloned skip the recheck. al is rebuilt for each composite table
			// and lists views already rechecked, so a view at the end of several matching view
			// relations is checked once. With view relations A→B and A→C over the same relation,
			// A, B and C are each checked once.
			if (join.Owner.IsCloned)
				return;
			for (int i=0; i < join.OwnerSchema.Tables.Count; i++)
				if (join.OwnerSchema.Tables[i] is CompositeTable)
				{						
					ArrayList al=new ArrayList();
					CompositeTable ct = join.OwnerSchema.Tables[i] as CompositeTable;
					for (int j=0; j < ct.CompositeTableDef.ViewRelations.Count; j++)
					{
						ViewRelation vr = ct.CompositeTableDef.ViewRelations[j];
						if (ct.CompositeTableDef.ViewRelations[j].Relation == join.Owner.Relation)
						{
							if (al.IndexOf(vr.Parent) == -1)
							{
								al.Add(vr.Parent);
								CheckFreePrimaries(ct.CompositeTableDef.ViewRelations[j].Parent);
							}
							if (al.IndexOf(vr.Child) == -1)
							{
								al.Add(vr.Child);
								CheckFreePrimaries(ct.CompositeTableDef.ViewRelations[j].Child);
							}

						}
					}
				}
		}
		public void Connections_RemoveComplete(Connection c)
		{
			if ((c == null) || (c.Schema == null)) return;
			if (c.Schema.DesignerInfo != null)
				c.Schema.DesignerInfo.Connections_RemoveComplete(c);
		}
		public void Connections_InsertComplete(Connection c)
		{
			if ((c == null) || (c.Schema == null)) return;
			if (c.Schema.DesignerInfo != null)
				c.Schema.DesignerInfo.Connections_InsertComplete(c);
		}
		public void Connection_NameChangeComplete(Connection c)
		{
			if ((c == null) || (c.Schema == null)) return;
			if (c.Schema.DesignerInfo != null)
				c.Schema.DesignerInfo.Connection_NameChangeComplete(c);
		}
		/// <summary>
		/// Any object that is not a TableView is cast to Table. A TableView outside both diagram
		/// kinds finds no schema and is not forwarded.
		/// </summary>
		public void DesignTimeInfoChangeComplete(object schemaObject)
		{
			Schema schema = null;
			if (schemaObject is TableView)
			{
				TableView tv = (TableView) schemaObject;
				if (tv.Diagram is DataSetDef)
					schema = tv.Diagram.Schema;
				else if (tv.Diagram is CompositeTableDef)
				{
					CompositeTable ct = ((CompositeTableDef)tv.Diagram).CompositeTable;
					schema = ct.Schema;
				}
				if ((schema != null) && (schema.DesignerInfo != null))
				{
					schema.DesignerInfo.DesignTimeInfoChangeComplete(tv);
					return;
				}
			}
			else
			{
				Table t = (Table) schemaObject;
				schema = t.Schema;
				if ((schema != null) && (schema.DesignerInfo != null))
					schema.DesignerInfo.DesignTimeInfoChangeComplete(t);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns true when another schema object refers to o. Objects other than Table,
		/// TableField, Relation and Connection yield false.
		/// </summary>
		internal static bool IsSchemaObjectUsed(object o)
		{
			if (o is Table)
				return ReferencedInStructure((Table)o);
			if (o is TableField)
				return ReferencedInStructure((TableField)o);
			if (o is Relation)
				return ReferencedInStructure((Relation)o);
			if (o is Connection)
				return ReferencedInStructure((Connection)o);
			return false;
		}
		/// <summary>
		/// DbTables are searched for in composite def views; every table kind is searched in
		/// dataset views and relation ends. The first hit returns true.
		/// </summary>
		private static bool ReferencedInStructure(Table t)
		{
			Schema schema = t.Schema;
			if (schema == null)
				return false;
			if (t is DbTable)
				for(int i=0; i<schema.Tables.Count; i++)
				{
					if (schema.Tables[i] is CompositeTable)
					{						
						CompositeTable ct = (CompositeTable)schema.Tables[i];
						for (int j=0; j < ct.CompositeTableDef.TableViews.Count; j++)
						{
							if (ct.CompositeTableDef.TableViews[j].Table == t)
								return true;
						}
					}
				}
			for (int i=0; i < schema.DataSetDefs.Count; i++)
			{
				for (int j=0; j < schema.DataSetDefs[i].TableViews.Count; j++)
				{
					TableView tv = schema.DataSetDefs[i].TableViews[j];
					if (tv.Table == t)
						return true;
				}
			}
			for (int i=0; i < schema.Relations.Count; i++)
				if (((schema.Relations[i].Parent == t)) || (schema.Relations[i].Child == t))
					return true;
			return false;
		}
		private static bool ReferencedInStructure(TableField t)
		{
			return IsFieldReferenced(t, false);
		}
		/// <summary>
		/// With onlyRelations true, only the joins of simple relations are checked. Otherwise
		/// composite field mappings (for non-composite fields) and dataset view fields are checked
		/// first.
		/// </summary>
		internal static bool IsFieldReferenced(TableField t, bool onlyRelations)
		{
			Table table = t.Table;
			if (table == null)
				return false;
			Schema schema = table.Schema;
			if (schema == null)
				return false;
			if (!onlyRelations)
			{
				if (!(t is CompositeTableField))
					for(int i=0; i<schema.Tables.Count; i++)
					{
						if (schema.Tables[i] is CompositeTable)
						{						
							CompositeTable ct = (CompositeTable)schema.Tables[i];
							for (int j=0; j < ct.Fields.Count; j++)
							{
								CompositeTableField ctf = (CompositeTableField)ct.Fields[j];
								if (ctf.TableViewField != null)
									if (ctf.TableViewField.TableField == t)
										return true;
							}
						}
					}
				for (int i=0; i < schema.DataSetDefs.Count; i++)
				{
					for (int j=0; j < schema.DataSetDefs[i].TableViews.Count; j++)
					{
						TableView tv = schema.DataSetDefs[i].TableViews[j];
						for (int k=0; k < tv.Fields.Count; k++)
							if (tv.Fields[k].TableField == t)
								return true;
					}
				}
			}
			for (int i=0; i < schema.Relations.Count; i++)
				if (schema.Relations[i] is SimpleRelation)
				{
					SimpleRelation sr = (SimpleRelation)schema.Relations[i];
					for (int j=0; j < sr.Joins.Count; j++)
					{
						if ((sr.Joins[j].ParentField == t) || (sr.Joins[j].ChildField == t))
							return true;
					}
				}
			return false;
		}
		/// <summary>
		/// A relation counts as used when a view relation in any composite def or dataset def
		/// points at it, or a composite relation is built on it.
		/// </summary>
		private static bool ReferencedInStructure(Relation t)
		{
			Schema schema = t.Schema;
			if (schema == null)
				return false;
			for(int i=0; i<schema.Tables.Count; i++)
			{
				if (schema.Tables[i] is CompositeTable)
				{						
					CompositeTable ct = (CompositeTable)schema.Tables[i];
					for (int j=0; j < ct.CompositeTableDef.ViewRelations.Count; j++)
					{
						if ((ct.CompositeTableDef.ViewRelations[j].Relation != null) && (ct.CompositeTableDef.ViewRelations[j].Relation == t))
							return true;
					}
				}
			}
			for (int i=0; i < schema.DataSetDefs.Count; i++)
				for (int j=0; j < schema.DataSetDefs[i].ViewRelations.Count; j++)
					if ((schema.DataSetDefs[i].ViewRelations[j].Relation != null) && (schema.DataSetDefs[i].ViewRelations[j].Relation == t))
						return true;
			for (int i=0; i<schema.Relations.Count; i++)
			{
				if (schema.Relations[i] is CompositeRelation)
				{
					CompositeRelation cr = (CompositeRelation)schema.Relations[i];
					if (cr.SimpleRelation == t)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// A connection counts as used when a DbTable in its schema has it as Connection.
		/// </summary>
		private static bool ReferencedInStructure(Connection t)
		{
			Schema schema = t.Schema;
			if (schema == null)
				return false;
			for(int i=0; i<schema.Tables.Count; i++)
			{
				if (schema.Tables[i] is DbTable)
				{						
					DbTable dt = (DbTable)schema.Tables[i];
					if (dt.Connection == t)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// A view field is a free key when it is a primary key and no join hides it. For example, a
		/// key field named by a join on the side of its view's table, in a view that is a child end
		/// in a composite def, is not free.
		/// </summary>
		public static bool IsFreePrimaryKeyField(TableViewField f)
		{
			if (f.PrimaryKey)
				if (!IsHiddenRelatedField(f))
					return true;
			return false;
		}
		/// <summary>
		/// Among TableFields only composite fields can be free; the test runs on the composite
		/// field's own key flag and its source view field.
		/// </summary>
		public static bool IsFreePrimaryKeyField(TableField f)
		{
			if (!(f is CompositeTableField))
				return false;
			CompositeTableField ctf = (CompositeTableField)f;
			if (ctf.PrimaryKey)
				if (!IsHiddenRelatedField((TableField)ctf))
					return true;
			return false;
		}
		/// <summary>
		/// In a composite def, a view field is hidden when its view is the child end of a view
		/// relation over a SimpleRelation and a join names the field on the side matching the
		/// view's table. That is the join's child field when the view shows the relation's child
		/// table, and its parent field when it shows the parent table. Other view fields fall
		/// through to the TableField overload.
		/// </summary>
		public static bool IsHiddenRelatedField(TableViewField f)
		{
			if (f == null)
				return false;
			if (f.TableView != null && f.TableView.Diagram is CompositeTableDef)
			{
				TableView tv = f.TableView;
				Diagram d = tv.Diagram;
				for (int i=0; i<d.ViewRelations.Count; i++)
				{
					ViewRelation vr = d.ViewRelations[i];
					if (vr.Child == tv)
					{
						SimpleRelation r = null;
						if (vr.Relation is SimpleRelation)
						{
							r = (SimpleRelation)vr.Relation;
							for (int j=0; j<r.Joins.Count; j++)
							{					
								if ((r.Joins[j].ChildField == f.TableField) && (vr.Child != null) && (vr.Child.Table == r.Child))
								{
									return true;
								}	
								else
									if ((r.Joins[j].ParentField == f.TableField) && (vr.Child != null) && (vr.Child.Table == r.Parent))
								{
									return true;
								}					
							}
						}
					}
				}
				return false;
			}
			else
				return IsHiddenRelatedField(f.TableField);
		}
		/// <summary>
		/// Follows a composite field to its source view field and tests that; non-composite fields
		/// are never hidden.
		/// </summary>
		public static bool IsHiddenRelatedField(TableField f)
		{
			if (!(f is CompositeTableField))
				return false;
			CompositeTableField ctf = (CompositeTableField)f;
			TableViewField tvf = ctf.TableViewField;
			return IsHiddenRelatedField(tvf);
		}

		/// <summary>
		/// Overload that skips no tables.
		/// </summary>
		public static DbTable GetDbTable(Connection conn, string dbTableName)
		{
			return GetDbTable(conn, dbTableName, new ArrayList());
		}

		/// <summary>
		/// Scans every table of conn.Schema without checking its Connection, skips tables listed in
		/// skipThis, and returns the first DbTable whose DbTableName matches ignoring case, or
		/// null.
		/// </summary>
		public static DbTable GetDbTable(Connection conn, string dbTableName, ArrayList skipThis)
		{
			for (int i=0; i<conn.Schema.Tables.Count; i++)
			{
				Table t = conn.Schema.Tables[i];
				if (t is DbTable && skipThis.IndexOf(t) < 0)
				{
					DbTable dbt = (DbTable)t;
					if (String.Compare(dbt.DbTableName, dbTableName, true) == 0)
						return dbt;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns null for a table that is not a DbTable. Otherwise each field is cast to
		/// DbTableField and the first DbFieldName that matches ignoring case is returned.
		/// </summary>
		public static DbTableField GetDbTableField(Table table, string tableFieldName)
		{
			if (!(table is DbTable))
				return null;
			for (int i=0; i<table.Fields.Count; i++)
			{
				DbTableField dbtf = (DbTableField)table.Fields[i];
				if (String.Compare(dbtf.DbFieldName, tableFieldName, true) == 0)
					return dbtf;
			}
			return null;
		}

		#region ReassignRefFieldNames
		/// <summary>
		/// Reassigns TableViewField.Name and CompositeField.Name properties when underlying Field.Name was changed.
		/// </summary>
		/// <param name="field">Changed field</param>
		public static void ReassignRefFieldNames(TableField field)
		{
			// After a field rename, every composite field mapped from it in any composite table
			// takes a unique name based on the new name. So does every view field mapping it in
			// dataset views over the same table. The renamed object is also passed to
			// GetUniqueName.
			Table t = field.Table;
			for (int i=0; i<t.Schema.Tables.Count; i++)
				if (t.Schema.Tables[i] is CompositeTable)
				{						
					CompositeTable ct = (CompositeTable)t.Schema.Tables[i];
					for (int j=0; j < ct.Fields.Count; j++)
					{
						CompositeTableField ctf = (CompositeTableField)ct.Fields[j];
						TableViewField tvf = ctf.TableViewField;
						if (tvf != null)
							if (tvf.TableField == field)
							{
								String origName = field.Name;
								ctf.Name = Schema.GetUniqueName(ct.Fields, origName+"_", origName, ctf);
							}
					}
				}
			// Only dataset views whose table is the field's own table are visited.
			for (int i=0; i < t.Schema.DataSetDefs.Count; i++)
			{
				DataSetDef dsd = t.Schema.DataSetDefs[i];
				for (int j=0; j < dsd.TableViews.Count; j++)
				{
					if (dsd.TableViews[j].Table == t)
					{
						TableView tv = dsd.TableViews[j];
						for (int k=0; k < tv.Fields.Count; k++)
							if (tv.Fields[k].TableField == field)
							{
								String origName = field.Name;
								tv.Fields[k].Name = Schema.GetUniqueName(tv.Fields, origName+"_", origName, tv.Fields[k]);
							}
					}
				}
			}
		}
		#endregion
		#endregion

	}
}
