/*
 * Edits one schema relation in a property grid docked above a joins editor, with a splitter
 * between them. Setting SchemaObject stores the relation in m_root and reloads the view: composite
 * relations hide the joins editor, and simple ones bind it to their Joins. Grid edits go through
 * pgdProps_PropertyValueChanged. It renames through the designer, swaps the relation between its
 * simple and composite class when an end table changes kind, and works out which simple relation
 * and table views a composite relation rests on.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for RelationshipDesignerCtrl.
	/// </summary>
	public class RelationshipDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
		#region Fields (4) 

		private System.Windows.Forms.Splitter splitter1;
		internal BaseCollectionEditorCtrl JoinsEditor;
        /// <summary>
        /// Collection editor set up for JoinCondition items; its ModelessEdit binds JoinsEditor to
        /// a relation's Joins each time the joins must be shown again.
        /// </summary>
        ConditionCollectionEditor joinsEditorEditor;
		private System.Windows.Forms.PropertyGrid pgdProps;

		/// <summary>
		/// The relation being edited, set only by the SchemaObject setter and read by every handler
		/// below.
		/// </summary>
		Relation m_root;

        private System.ComponentModel.Container components = null;

		#endregion Fields 

		#region Constructors (1) 

		public RelationshipDesignerCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            this.joinsEditorEditor = new ConditionCollectionEditor(typeof(C1.Data.SchemaObjects.JoinCondition));
		}

		#endregion Constructors 

		#region Methods (5) 


		// Private Methods (3) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		 protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.JoinsEditor = new C1.Data.Designer.BaseCollectionEditorCtrl();
            this.pgdProps = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 232);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(416, 3);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // JoinsEditor
            // 
            this.JoinsEditor.Collection = null;
            this.JoinsEditor.CollectionEditor = null;
            this.JoinsEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.JoinsEditor.Location = new System.Drawing.Point(0, 235);
            this.JoinsEditor.ModelessEditing = true;
            this.JoinsEditor.Name = "joinsEditor";
            this.JoinsEditor.Size = new System.Drawing.Size(416, 69);
            this.JoinsEditor.SplitterPosition = 0.5;
            this.JoinsEditor.TabIndex = 0;
            // 
            // pgdProps
            // 
            this.pgdProps.CommandsVisibleIfAvailable = true;
            this.pgdProps.Dock = System.Windows.Forms.DockStyle.Top;
            this.pgdProps.LargeButtons = false;
            this.pgdProps.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.pgdProps.Name = "pgdProps";
            this.pgdProps.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.pgdProps.Size = new System.Drawing.Size(416, 232);
            this.pgdProps.TabIndex = 0;
            this.pgdProps.Text = "pgdProps";
            this.pgdProps.ViewBackColor = System.Drawing.SystemColors.Window;
            this.pgdProps.ViewForeColor = System.Drawing.SystemColors.WindowText;
            this.pgdProps.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgdProps_PropertyValueChanged);
            // 
            // RelationshipDesignerCtrl
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.JoinsEditor,
                                                                          this.splitter1,
                                                                          this.pgdProps});
            this.Name = "RelationshipDesignerCtrl";
            this.Size = new System.Drawing.Size(416, 304);
            this.ResumeLayout(false);

        }
		#endregion
		/// <summary>
		/// A Name change is handed to the designer with the old value and returns at once; any
		/// other property raises HandlingDataChange for the rest of the handling.
		/// </summary>
		private void pgdProps_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
		{
#region Handle relation renaming
			if (e.ChangedItem.PropertyDescriptor.Name == nameof(Relation.Name))
			{
				MainForm.Designer.RelationChangeName(m_root, MainForm.CurrentSchema.Relations, e.OldValue);
				return;
			}
			else
			{
#endregion		
#region Schema objects properties management

				MainForm.Designer.HandlingDataChange = true;
				// Old and new values are compared as object references; the tree is refreshed only
				// once InitDone is set.
				if (e.OldValue != e.ChangedItem.Value && InitDone)
					MainForm.Designer.RefreshSolutionTree(true);

				switch (e.ChangedItem.PropertyDescriptor.Name)
				{
					// A composite relation got a new simple relation: on each composite end, the
					// single view over that end's table becomes the table view. Example: views
					// over A, B, A with parent table A give Count 2, so ParentTableView keeps its
					// old value.
					case nameof(CompositeRelation.SimpleRelation):
					{
						CompositeRelation rel = (CompositeRelation)m_root;
						if (rel.Parent is CompositeTable)
						{
							CompositeTable style = (CompositeTable)rel.Parent;
							Table t = rel.SimpleRelation.Parent;

							int Count = 0;
							TableView tbl = null;
							for (int i = 0; i < style.CompositeTableDef.TableViews.Count; i++)
								if (style.CompositeTableDef.TableViews[i].Table == t)
								{
									Count++;
									tbl = style.CompositeTableDef.TableViews[i];
								}
							if (Count == 1)
								rel.ParentTableView = tbl;
						}

						if (rel.Child is CompositeTable)
						{
							CompositeTable style = (CompositeTable)rel.Child;
							Table t = rel.SimpleRelation.Child;

							int Count = 0;
							TableView tbl = null;
							for (int i = 0; i < style.CompositeTableDef.TableViews.Count; i++)
								if (style.CompositeTableDef.TableViews[i].Table == t)
								{
									Count++;
									tbl = style.CompositeTableDef.TableViews[i];
								}
							if (Count == 1)
								rel.ChildTableView = tbl;
						}
					}
						break;

					case nameof(SimpleRelation.Child):
					case nameof(SimpleRelation.Parent):
					{
						// t is the end opposite the one edited.
						C1.Data.SchemaObjects.Table t = null;
						if (e.ChangedItem.PropertyDescriptor.Name == nameof(SimpleRelation.Child))
							t = m_root.Parent;
						if (e.ChangedItem.PropertyDescriptor.Name == nameof(SimpleRelation.Parent))
							t = m_root.Child;

						// A simple relation whose end became a composite table is replaced at its
						// own index by a CompositeRelation with the same name, cardinality and
						// ends.
						if ((e.ChangedItem.Value is CompositeTable) && m_root is SimpleRelation)
							for (int i = 0; i < MainForm.CurrentSchema.Relations.Count; i++)
								if (MainForm.CurrentSchema.Relations[i] == m_root)
						{
							// Kept because the SchemaObject assignment repoints m_root while the
							// tree node is still tagged with the old instance.
							object obj = m_root;

							MainForm.CurrentSchema.Relations[i] = new CompositeRelation(MainForm.CurrentSchema);
							MainForm.CurrentSchema.Relations[i].Name = m_root.Name; 
							MainForm.CurrentSchema.Relations[i].Cardinality = m_root.Cardinality;
							MainForm.CurrentSchema.Relations[i].Child = m_root.Child;
							MainForm.CurrentSchema.Relations[i].Parent = m_root.Parent;

							// The replacement already sits at index i; dropping the last entry
							// removes the copy the constructor appends (see menuAdd_Click), so the
							// list length is unchanged.
							MainForm.CurrentSchema.Relations.RemoveAt(MainForm.CurrentSchema.Relations.Count - 1);


							SchemaObject = MainForm.CurrentSchema.Relations[i];
							RefreshObjectInfo();

							TreeNode node = ComCtrlServices.FindTreeNodeByTag(MainForm.Designer.m_SolutionTree, obj);
							if (node != null)
								node.Tag = SchemaObject;
							
							MainForm.Designer.RefreshSolutionTree();

							// This leaves only the for loop: execution goes on to the checks
							// below, where m_root is now the CompositeRelation and its simple
							// relation is resolved.
							break;
						}
					

						// The reverse swap happens only when the new end is a simple table and the
						// opposite end is simple or unset; it retags the node but does not refresh
						// the tree.
						if (e.ChangedItem.Value is SimpleTable)
						{
							if (t is SimpleTable || t == null)
							{
								if (m_root is CompositeRelation)
									for (int i = 0; i < MainForm.CurrentSchema.Relations.Count; i++)
										if (MainForm.CurrentSchema.Relations[i] == m_root)
										{
											object obj = m_root;

											MainForm.CurrentSchema.Relations[i] = new SimpleRelation(MainForm.CurrentSchema);
											MainForm.CurrentSchema.Relations[i].Name = m_root.Name; 
											MainForm.CurrentSchema.Relations[i].Cardinality = m_root.Cardinality;
											MainForm.CurrentSchema.Relations[i].Child = m_root.Child;
											MainForm.CurrentSchema.Relations[i].Parent = m_root.Parent;

											MainForm.CurrentSchema.Relations.RemoveAt(MainForm.CurrentSchema.Relations.Count - 1);
											SchemaObject = MainForm.CurrentSchema.Relations[i];										
											RefreshObjectInfo();

											TreeNode node = ComCtrlServices.FindTreeNodeByTag(MainForm.Designer.m_SolutionTree, obj);
											if (node != null)
												node.Tag = SchemaObject;
											break;
										}
							}
						}

						// Still composite: each end yields candidate tables, either every non-null
						// view table of a composite end or the simple end table itself.
						if (m_root is CompositeRelation)
						{
							CompositeRelation rel = (CompositeRelation)m_root;
							CompositeTable ct1 = null;
							CompositeTable ct2 = null;
							ArrayList list = new ArrayList();
							ArrayList ta1 = new ArrayList();
							ArrayList ta2 = new ArrayList();

							if (rel.Parent is CompositeTable)
							{
								ct1 = (CompositeTable)rel.Parent;
								for (int i = 0; i < ct1.CompositeTableDef.TableViews.Count; i++)
									if (ct1.CompositeTableDef.TableViews[i].Table != null)
										ta1.Add(ct1.CompositeTableDef.TableViews[i].Table);
							}
							else
								ta1.Add(rel.Parent);

							if (rel.Child is CompositeTable)
							{
								ct2 = (CompositeTable)rel.Child;
								for (int i = 0; i < ct2.CompositeTableDef.TableViews.Count; i++)
									if (ct2.CompositeTableDef.TableViews[i].Table != null)
										ta2.Add(ct2.CompositeTableDef.TableViews[i].Table);
							}
							else
								ta2.Add(rel.Child);

							// For each parent/child pair, the first SimpleRelation with exactly
							// those ends that is not yet collected is taken. Example: parent views
							// over A and B, a simple child C, and only A to C in the schema give
							// one candidate.
							for (int j = 0; j < ta1.Count; j++)
								for (int k = 0; k < ta2.Count; k++)
								{
									C1.Data.SchemaObjects.Table t1 = (C1.Data.SchemaObjects.Table)ta1[j];
									C1.Data.SchemaObjects.Table t2 = (C1.Data.SchemaObjects.Table)ta2[k];

									for (int i = 0; i < MainForm.CurrentSchema.Relations.Count; i++)
									{
										Relation r = MainForm.CurrentSchema.Relations[i];
										if (r is SimpleRelation)
										{
											SimpleRelation sr = (SimpleRelation)r;
											if (sr.Parent == t1 && sr.Child == t2)
											{
												if (list.IndexOf(sr) < 0)
												{
													list.Add(sr);
													break;
												}
											}
										}
									}
								}


							// None clears SimpleRelation; exactly one is used and its views
							// resolved as in the SimpleRelation case; two or more leave the
							// current choice.
							if (list.Count == 0)
								rel.SimpleRelation = null;
							else if (list.Count == 1)
							{
								rel.SimpleRelation = (SimpleRelation)list[0];

								if (ct1 != null)
								{
									int Count = 0;
									TableView tbl = null;
									for (int i = 0; i < ct1.CompositeTableDef.TableViews.Count; i++)
										if (ct1.CompositeTableDef.TableViews[i].Table == rel.SimpleRelation.Parent)
									{
										Count++;
										tbl = ct1.CompositeTableDef.TableViews[i];
									}
									if (Count == 1)
										rel.ParentTableView = tbl;
								}

								if (ct2 != null)
								{
									int Count = 0;
									TableView tbl = null;
									for (int i = 0; i < ct2.CompositeTableDef.TableViews.Count; i++)
										if (ct2.CompositeTableDef.TableViews[i].Table == rel.SimpleRelation.Child)
										{
											Count++;
											tbl = ct2.CompositeTableDef.TableViews[i];
										}
									if (Count == 1)
										rel.ChildTableView = tbl;
								}
							}
						}
					}
						break;
				}
#endregion
			}
			// Reached only on the non-rename path, where the flag was raised.
			MainForm.Designer.HandlingDataChange = false;
		}

		#endregion Methods 

		#region Properties (1) 

		public override object SchemaObject
		{
			// A non-Relation value throws only after the base setter has stored it; null goes to
			// the base and leaves m_root as it was.
			set 
			{
				base.SchemaObject = value;
				if (value is Relation) 
				{
					m_root = (Relation)value;
					RefreshObjectInfo();
				} 
				else if (value != null)
					throw new Exception("Relationship designer can be used to edit relationships only");
			}
			get
			{
				return base.SchemaObject;
			}
		}

		#endregion Properties 

		#region Internal Methods (2) 

		/// <summary>
		/// captionOnly only repaints the grid. Otherwise InitDone, which gates the handler's tree
		/// refresh, is held false while the grid and joins editor are rebound, then restored.
		/// </summary>
		public override void RefreshObjectInfo(bool captionOnly)
		{
			base.RefreshObjectInfo(captionOnly);
			if (captionOnly)
			{
				pgdProps.Refresh();
				return;
			}
			bool oldInit = InitDone;
			InitDone = false;

			pgdProps.SelectedObject = m_root;

			// Composite relations get no joins editor: it and the splitter are hidden and the grid
			// fills the control; every other relation is cast to SimpleRelation.
			if (m_root is CompositeRelation)
			{
				splitter1.Visible = false;
				JoinsEditor.Visible = false;
				pgdProps.Dock = DockStyle.Fill;
			}
			else
			{
				// fill the joins editor.
				joinsEditorEditor.ModelessEdit(
					JoinsEditor,
					m_root,
					"Joins", 
					((SimpleRelation)m_root).Joins);

				pgdProps.Dock = DockStyle.Top;
				splitter1.Visible = true;
				JoinsEditor.Visible = true;
			}


			InitDone = oldInit;
		}

		/// <summary>
		/// Both this and RefreshJoins rebind the joins editor to m_root's current Joins, so m_root
		/// must be a SimpleRelation.
		/// </summary>
		public void RemoveJoinComplete(JoinCondition join)
		{
			joinsEditorEditor.ModelessEdit(
				JoinsEditor,
				m_root,
				"Joins", 
				((SimpleRelation)m_root).Joins);
		}

		public void RefreshJoins(JoinCondition join)
		{
			joinsEditorEditor.ModelessEdit(
				JoinsEditor,
				m_root,
				"Joins", 
				((SimpleRelation)m_root).Joins);
		}

		#endregion Internal Methods 
	}
}
