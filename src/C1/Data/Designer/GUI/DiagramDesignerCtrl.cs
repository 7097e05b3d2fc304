using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// The graphical editor of a data set definition, of a composite table's definition, or of the
	/// whole schema (the schema graph): table views (in the graph, tables) drawn as boxes listing
	/// their fields, view relations (relations) as arrows from the parent box to the child box, and
	/// the selection shown in the object inspector.
	/// </summary>
	public class DiagramDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
		private bool _complexEntityMode;
		private ComplexEntityDesignerCtrl _complexEntityDesigner;
		private bool _diagramMode;
		private object _startingEntity;

		/// <summary>The canvas. A UserControl named "panelDesigner": the Edit menu of the main window finds the designer as its parent's parent.</summary>
		private class DesignerPanel : UserControl
		{
			internal DesignerPanel()
			{
				SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
			}
		}

		/// <summary>An arrow: the relations (view relations) between two boxes, drawn from the box of the first one's parent.</summary>
		private class Line
		{
			internal DiagramEntityCtrl From, To;
			internal ArrayList Objects = new ArrayList();
		}

		private enum Tool { Pointer, AddView, Link }

		// The size of a box whose size was never stored.
		internal const int DefaultWidth = 150, DefaultHeight = 160;

		private ToolBar toolBar;
		private ToolBarButton btnPointer, btnAddView, btnLink;
		private ContextMenu addViewMenu, editMenu;
		private Panel panelHost;
		private DesignerPanel panelDesigner;
		private Splitter splitter;
		private ObjectInspectorCtrl inspector;
		private ToolTip toolTip;
		private ArrayList boxes = new ArrayList();
		private ArrayList lines = new ArrayList();
		private ArrayList selection = new ArrayList();
		private Tool tool = Tool.Pointer;
		// The table of the view the next click adds (null: a view without a table).
		private Table newViewTable;
		// Where the last click was, in the diagram's coordinates: pastes go there.
		private Point pastePoint = new Point(10, 10);
		private Point dragStart, linkEnd;
		private bool dragging, moved;
		// The arrow under the last click, and the two views a link is to join when several relations could.
		private Line clickedLine, hoverLine;
		private TableView linkParent, linkChild;

		public DiagramDesignerCtrl()
		{
			toolBar = new ToolBar();
			toolBar.Appearance = ToolBarAppearance.Flat;
			toolBar.Divider = false;
			toolBar.DropDownArrows = true;
			toolBar.ShowToolTips = true;
			if (MainForm.Instance != null)
				toolBar.ImageList = MainForm.Instance.imageListMain;
			btnPointer = AddButton(Consts.imgPointer, "Select", ToolBarButtonStyle.ToggleButton);
			btnAddView = AddButton(Consts.imgTableView, "Add table view", ToolBarButtonStyle.DropDownButton);
			btnLink = AddButton(Consts.imgNewRelation, "Link", ToolBarButtonStyle.ToggleButton);
			btnPointer.Pushed = true;
			addViewMenu = new ContextMenu();
			addViewMenu.Popup += new EventHandler(OnAddViewMenuPopup);
			btnAddView.DropDownMenu = addViewMenu;
			toolBar.ButtonClick += new ToolBarButtonClickEventHandler(OnToolBarButtonClick);

			editMenu = new ContextMenu();
			AddMenuItem("Cut", Shortcut.CtrlX, new EventHandler(OnCutClick));
			AddMenuItem("Copy", Shortcut.CtrlC, new EventHandler(OnCopyClick));
			AddMenuItem("Paste", Shortcut.CtrlV, new EventHandler(OnPasteClick));
			AddMenuItem("Delete", Shortcut.Del, new EventHandler(OnDeleteClick));
			editMenu.Popup += new EventHandler(OnEditMenuPopup);

			panelDesigner = new DesignerPanel();
			panelDesigner.Name = "panelDesigner";
			panelDesigner.Dock = DockStyle.Fill;
			panelDesigner.AutoScroll = true;
			panelDesigner.BackColor = SystemColors.Window;
			panelDesigner.AllowDrop = true;
			panelDesigner.ContextMenu = editMenu;
			panelDesigner.Paint += new PaintEventHandler(OnPanelPaint);
			panelDesigner.MouseDown += new MouseEventHandler(OnPanelMouseDown);
			panelDesigner.MouseMove += new MouseEventHandler(OnPanelMouseMove);
			panelDesigner.DragEnter += new DragEventHandler(OnDragOver);
			panelDesigner.DragOver += new DragEventHandler(OnDragOver);
			panelDesigner.DragDrop += new DragEventHandler(OnDragDrop);
			panelHost = new Panel();
			panelHost.Dock = DockStyle.Fill;
			panelHost.Controls.Add(panelDesigner);

			inspector = new ObjectInspectorCtrl();
			inspector.Dock = DockStyle.Right;
			inspector.Width = 220;
			inspector.grid.PropertyValueChanged += new PropertyValueChangedEventHandler(OnInspectorValueChanged);
			splitter = new Splitter();
			splitter.Dock = DockStyle.Right;
			toolTip = new ToolTip();

			Controls.Add(panelHost);
			Controls.Add(splitter);
			Controls.Add(inspector);
			Controls.Add(toolBar);
		}

		private ToolBarButton AddButton(int image, string text, ToolBarButtonStyle style)
		{
			ToolBarButton button = new ToolBarButton();
			button.ImageIndex = image;
			button.ToolTipText = text;
			button.Style = style;
			toolBar.Buttons.Add(button);
			return button;
		}

		private void AddMenuItem(string text, Shortcut shortcut, EventHandler click)
		{
			MenuItem item = editMenu.MenuItems.Add(text, click);
			item.Shortcut = shortcut;
			item.ShowShortcut = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				toolTip.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>True when the diagram edits the definition of a composite table.</summary>
		public bool ComplexEntityMode
		{
			get { return _complexEntityMode; }
			set { _complexEntityMode = value; }
		}

		/// <summary>The composite table designer that hosts this diagram, if any.</summary>
		public ComplexEntityDesignerCtrl ComplexEntityDesigner
		{
			get { return _complexEntityDesigner; }
			set { _complexEntityDesigner = value; }
		}

		/// <summary>True when the diagram edits a data set definition rather than the whole schema.</summary>
		public bool DiagramMode
		{
			get { return _diagramMode; }
			set { _diagramMode = value; }
		}

		/// <summary>The table view (table) a link being drawn starts from.</summary>
		public object StartingEntity
		{
			get { return _startingEntity; }
			set { _startingEntity = value; }
		}

		/// <summary>The diagram shown: a data set definition, a composite table definition, or the schema (its graph).</summary>
		public override object SchemaObject
		{
			get { return base.SchemaObject; }
			set
			{
				if (value != base.SchemaObject)
				{
					selection.Clear();
					foreach (DiagramEntityCtrl box in boxes)
						box.Dispose();
					boxes.Clear();
				}
				base.SchemaObject = value;
				Rebuild();
			}
		}

		public override void RefreshObjectInfo(bool captionOnly)
		{
			base.RefreshObjectInfo(captionOnly);
			if (!captionOnly)
				Rebuild();
		}

		/// <summary>Cut is possible.</summary>
		internal bool CanCut
		{
			get { return CanCopy && CanDelete; }
		}

		/// <summary>Copy is possible.</summary>
		internal bool CanCopy
		{
			get
			{
				foreach (object o in selection)
					if (o is TableView || o is Table || o is Relation)
						return true;
				return false;
			}
		}

		/// <summary>Paste is possible.</summary>
		internal bool CanPaste
		{
			get
			{
				Schema schema = MainForm.CurrentSchema;
				if (SchemaObject is Schema)
					return MainForm.Designer.CopyPasteBuffer.Paste(schema, schema, true) || MainForm.Designer.m_ClipManager.Paste(schema, schema.Relations, true);
				return SchemaObject is Diagram && MainForm.Designer.CopyPasteBuffer.Paste(schema, SchemaObject, true);
			}
		}

		/// <summary>Delete is possible.</summary>
		internal bool CanDelete
		{
			get { return selection.Count > 0; }
		}

		/// <summary>Cuts the selection.</summary>
		internal void Cut()
		{
			if (!CanCut) return;
			Copy();
			DeleteSelection(false);
		}

		/// <summary>
		/// Copies the selection: table views with the view relations between them, or, in the
		/// schema graph, tables (else relations).
		/// </summary>
		internal void Copy()
		{
			ArrayList entities = new ArrayList();
			ArrayList links = new ArrayList();
			foreach (object o in selection)
			{
				if (o is Table || o is TableView)
					entities.Add(o);
				else
					links.Add(o);
			}
			if (SchemaObject is Schema)
			{
				if (entities.Count > 0)
					MainForm.Designer.CopyPasteBuffer.CopyEntities(entities);
				else if (links.Count > 0)
					MainForm.Designer.m_ClipManager.CopyRelationships(links);
				return;
			}
			if (entities.Count == 0) return;
			links.Clear();
			foreach (ViewRelation vr in ((Diagram) SchemaObject).ViewRelations)
			{
				if (entities.Contains(vr.Parent) && entities.Contains(vr.Child))
					links.Add(vr);
			}
			MainForm.Designer.CopyPasteBuffer.CopyDiagramElements(entities, links);
		}

		/// <summary>
		/// Pastes into the diagram at the last point clicked: copied table views, or views of
		/// copied tables; in the schema graph, copied tables (else relations).
		/// </summary>
		internal void Paste()
		{
			Schema schema = MainForm.CurrentSchema;
			IList entities = Entities;
			if (entities == null) return;
			int count = entities.Count;
			if (SchemaObject is Schema && !MainForm.Designer.CopyPasteBuffer.Paste(schema, schema, true))
			{
				MainForm.Designer.m_ClipManager.Paste(schema, schema.Relations);
				Rebuild();
				return;
			}
			MainForm.Designer.CopyPasteBuffer.Paste(schema, SchemaObject, pastePoint.X, pastePoint.Y);
			SelectAdded(count);
		}

		/// <summary>Deletes the selection.</summary>
		internal void Delete()
		{
			DeleteSelection(true);
		}

		/// <summary>
		/// Removes the selected objects; a table or relation other objects use is removed only when
		/// the user agrees, others after the confirmation the options ask for (when confirm).
		/// </summary>
		private void DeleteSelection(bool confirm)
		{
			if (!CanDelete) return;
			ArrayList objects = new ArrayList(selection);
			object first = objects[0];
			if (objects.Count == 1 && C1DataSchemaManager.IsSchemaObjectUsed(first))
			{
				string question = string.Format(first is Table ? Consts.strTableInUse : Consts.strRelationInUse, Consts.GetObjectName(first));
				if (MessageBox.Show(question, Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
					return;
			}
			else if (confirm && !MainForm.ConfirmDeleteMessage(objects.Count > 1 ? string.Format(Consts.strConfirmDeleteRangeOperation, objects.Count)
				: string.Format(Consts.strConfirmDeleteOperation, Consts.GetObjectTypeName(first), Consts.GetObjectName(first))))
				return;
			selection.Clear();
			// The arrows go first: removing a box's object removes the arrows that join it.
			foreach (object o in objects)
				if (o is Relation || o is ViewRelation)
					Remove(o);
			foreach (object o in objects)
				if (o is Table || o is TableView)
					Remove(o);
			Rebuild();
		}

		private static void Remove(object o)
		{
			IList list = o is Table ? (IList) MainForm.CurrentSchema.Tables : o is Relation ? (IList) MainForm.CurrentSchema.Relations
				: o is TableView ? (IList) ((TableView) o).Diagram.TableViews : ((ViewRelation) o).Diagram.ViewRelations;
			int i = list.IndexOf(o);
			if (i >= 0)
				list.RemoveAt(i);
		}

		/// <summary>A field of the composite table was given another table view field: the boxes show which fields the table takes.</summary>
		internal void RefreshDiagramField(CompositeTableField f)
		{
			foreach (DiagramEntityCtrl box in boxes)
				box.RefreshFieldsList();
		}

		/// <summary>The control that draws the given table view; null when there is none.</summary>
		internal DiagramEntityCtrl FindByEntity(TableView entity)
		{
			return FindBox(entity);
		}

		private DiagramEntityCtrl FindBox(object entity)
		{
			foreach (DiagramEntityCtrl box in boxes)
				if (box.Entity == entity)
					return box;
			return null;
		}

		/// <summary>The objects drawn as boxes: the tables of the schema, or the table views of the diagram.</summary>
		private IList Entities
		{
			get
			{
				if (SchemaObject is Schema)
					return ((Schema) SchemaObject).Tables;
				return SchemaObject is Diagram ? ((Diagram) SchemaObject).TableViews : null;
			}
		}

		private static DesignTimeInfo DesignInfo(object entity)
		{
			return entity is Table ? ((Table) entity).DesignInfo : ((TableView) entity).DesignInfo;
		}

		/// <summary>From the canvas's coordinates to the diagram's (they differ by the scrolling).</summary>
		private Point ToDiagram(Point p)
		{
			return new Point(p.X - panelDesigner.AutoScrollPosition.X, p.Y - panelDesigner.AutoScrollPosition.Y);
		}

		private Point MousePoint()
		{
			return panelDesigner.PointToClient(Control.MousePosition);
		}

		/// <summary>
		/// Shows the diagram again: a box for each table view (table) where its design-time
		/// information puts it (never placed ones in a grid), the arrows, the selection.
		/// </summary>
		private void Rebuild()
		{
			IList entities = Entities;
			panelDesigner.SuspendLayout();
			for (int i = boxes.Count - 1; i >= 0; i--)
			{
				DiagramEntityCtrl box = (DiagramEntityCtrl) boxes[i];
				if (entities == null || !entities.Contains(box.Entity))
				{
					boxes.RemoveAt(i);
					box.Dispose();
				}
			}
			if (entities != null)
			{
				Point scroll = panelDesigner.AutoScrollPosition;
				for (int i = 0; i < entities.Count; i++)
				{
					object entity = entities[i];
					DiagramEntityCtrl box = FindBox(entity);
					if (box == null)
					{
						box = new DiagramEntityCtrl(this, entity);
						box.ContextMenu = editMenu;
						box.SetCursor(ToolCursor);
						boxes.Add(box);
						panelDesigner.Controls.Add(box);
						box.BringToFront();
					}
					DesignTimeInfo info = DesignInfo(entity);
					Rectangle r = new Rectangle(info.Left, info.Top, info.Width > 0 ? info.Width : DefaultWidth, info.Height > 0 ? info.Height : DefaultHeight);
					if (info.Left == 0 && info.Top == 0 && info.Width == 0)
						r.Location = new Point(20 + (i % 4) * (DefaultWidth + 80), 20 + (i / 4) * (DefaultHeight + 60));
					r.Offset(scroll);
					if (!dragging)
						box.Bounds = r;
					box.RefreshFieldsList();
				}
			}
			panelDesigner.ResumeLayout();
			BuildLines();
			for (int i = selection.Count - 1; i >= 0; i--)
			{
				if (!IsShown(selection[i]))
					selection.RemoveAt(i);
			}
			btnAddView.Visible = SchemaObject is Diagram;
			btnLink.ToolTipText = SchemaObject is Schema ? "Add a relation" : "Link table views";
			ShowSelection();
		}

		/// <summary>True when o is drawn: the object of a box, or of an arrow.</summary>
		private bool IsShown(object o)
		{
			if (FindBox(o) != null)
				return true;
			foreach (Line line in lines)
				if (line.Objects.Contains(o))
					return true;
			return false;
		}

		private void BuildLines()
		{
			lines.Clear();
			IList links = SchemaObject is Schema ? (IList) ((Schema) SchemaObject).Relations : SchemaObject is Diagram ? ((Diagram) SchemaObject).ViewRelations : null;
			if (links == null) return;
			foreach (object link in links)
			{
				Relation relation = link as Relation;
				ViewRelation viewRelation = link as ViewRelation;
				DiagramEntityCtrl from = relation != null ? FindBox(relation.Parent) : FindBox(viewRelation.Parent);
				DiagramEntityCtrl to = relation != null ? FindBox(relation.Child) : FindBox(viewRelation.Child);
				if (from == null || to == null) continue;
				Line line = null;
				foreach (Line l in lines)
					if (l.From == from && l.To == to || l.From == to && l.To == from)
						line = l;
				if (line == null)
				{
					line = new Line();
					line.From = from;
					line.To = to;
					lines.Add(line);
				}
				line.Objects.Add(link);
			}
		}

		/// <summary>True when some object of the line goes from its To box to its From box.</summary>
		private static bool TwoWays(Line line)
		{
			foreach (object o in line.Objects)
			{
				object parent = o is Relation ? (object) ((Relation) o).Parent : ((ViewRelation) o).Parent;
				if (line.From != line.To && parent == line.To.Entity)
					return true;
			}
			return false;
		}

		private static Point Center(Rectangle r)
		{
			return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
		}

		/// <summary>Where the line from the middle of r toward p leaves r.</summary>
		private static Point Edge(Rectangle r, Point p)
		{
			Point c = Center(r);
			double dx = p.X - c.X, dy = p.Y - c.Y;
			if (dx == 0 && dy == 0) return c;
			double t = Math.Min(dx == 0 ? double.MaxValue : r.Width / 2.0 / Math.Abs(dx), dy == 0 ? double.MaxValue : r.Height / 2.0 / Math.Abs(dy));
			return new Point(c.X + (int) (dx * t), c.Y + (int) (dy * t));
		}

		/// <summary>The points of the arrow: from edge to edge, or a loop over the top right corner of a box joined to itself.</summary>
		private static Point[] Geometry(Line line)
		{
			Rectangle a = line.From.Bounds, b = line.To.Bounds;
			if (line.From == line.To)
				return new Point[] {new Point(a.Right - 20, a.Top), new Point(a.Right - 20, a.Top - 20), new Point(a.Right + 20, a.Top - 20), new Point(a.Right + 20, a.Top + 20), new Point(a.Right, a.Top + 20)};
			return new Point[] {Edge(a, Center(b)), Edge(b, Center(a))};
		}

		private string LineText(Line line)
		{
			if (line.Objects.Count == 1)
				return Consts.GetObjectName(line.Objects[0]);
			return string.Format(SchemaObject is Schema ? Consts.strTotalRelations : Consts.strTotalViewRelations, line.Objects.Count);
		}

		private bool IsSelected(Line line)
		{
			foreach (object o in line.Objects)
				if (selection.Contains(o))
					return true;
			return false;
		}

		private void OnPanelPaint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			foreach (Line line in lines)
			{
				bool selected = IsSelected(line);
				using (Pen pen = new Pen(selected ? SystemColors.Highlight : SystemColors.WindowText, selected ? 2 : 1))
				{
					Point[] p = Geometry(line);
					for (int i = 0; i + 2 < p.Length; i++)
						g.DrawLine(pen, p[i], p[i + 1]);
					Point a = p[p.Length - 2], b = p[p.Length - 1];
					g.DrawLine(pen, a, b);
					GraphicsServices.DrawArrowTo(g, pen, a.X, a.Y, b.X, b.Y, 10, 4, ArrowPosition.End);
					if (TwoWays(line))
						GraphicsServices.DrawArrowFrom(g, pen, a.X, a.Y, b.X, b.Y, 10, 4, ArrowPosition.End);
					// The name by the left end of the line (of its first part for a loop), so that it runs along the line.
					Point l = p[0].X <= p[1].X ? p[0] : p[1], r = p[0].X <= p[1].X ? p[1] : p[0];
					GraphicsServices.DrawTextOnLine(g, pen, l.X, l.Y, r.X, r.Y, LineText(line), (int) Math.Sqrt((r.X - l.X) * (r.X - l.X) + (r.Y - l.Y) * (r.Y - l.Y)) - 4);
					if (selected)
						GraphicsServices.DrawMarkersOnLine(g, a.X, a.Y, b.X, b.Y, Brushes.White, Pens.Black, 6);
				}
			}
			DiagramEntityCtrl start = FindBox(StartingEntity);
			if (tool == Tool.Link && dragging && start != null)
			{
				using (Pen pen = new Pen(SystemColors.GrayText))
				{
					pen.DashStyle = DashStyle.Dash;
					g.DrawLine(pen, Center(start.Bounds), linkEnd);
				}
			}
		}

		/// <summary>The arrow within a few pixels of p; null when there is none.</summary>
		private Line LineAt(Point p)
		{
			foreach (Line line in lines)
			{
				Point[] points = Geometry(line);
				for (int i = 0; i + 1 < points.Length; i++)
				{
					Rectangle r = Rectangle.FromLTRB(Math.Min(points[i].X, points[i + 1].X), Math.Min(points[i].Y, points[i + 1].Y), Math.Max(points[i].X, points[i + 1].X), Math.Max(points[i].Y, points[i + 1].Y));
					r.Inflate(4, 4);
					if (r.Contains(p) && GraphicsServices.GetDistance(points[i], points[i + 1], p) <= 4)
						return line;
				}
			}
			return null;
		}

		/// <summary>The tooltip of an arrow: its ends and cardinality, or how many relations it stands for.</summary>
		private string LineToolTip(Line line)
		{
			if (line.Objects.Count > 1)
				return string.Format(SchemaObject is Schema ? Consts.strTotalRelations : Consts.strTotalViewRelations, line.Objects.Count) + "\n" + Consts.strChooseRelationFromMenu;
			Relation relation = line.Objects[0] as Relation;
			if (relation != null)
				return string.Format(Consts.strParentTable, Consts.GetObjectName(relation.Parent)) + "\n" + string.Format(Consts.strChildTable, Consts.GetObjectName(relation.Child))
					+ "\n" + string.Format(Consts.strCardinality, relation.Cardinality);
			ViewRelation viewRelation = (ViewRelation) line.Objects[0];
			return string.Format(Consts.strParentTableView, Consts.GetObjectName(viewRelation.Parent)) + "\n" + string.Format(Consts.strChildTableView, Consts.GetObjectName(viewRelation.Child))
				+ "\n" + string.Format(Consts.strCardinality, viewRelation.Cardinality);
		}

		/// <summary>
		/// Selects o (nothing when null); with add, o joins the selection, or leaves it when it is
		/// selected already.
		/// </summary>
		internal void Select(object o, bool add)
		{
			if (!add)
				selection.Clear();
			if (o != null)
			{
				if (add && selection.Contains(o))
					selection.Remove(o);
				else if (!selection.Contains(o))
					selection.Add(o);
			}
			ShowSelection();
		}

		/// <summary>Selects the boxes added to the diagram since it had count of them.</summary>
		private void SelectAdded(int count)
		{
			Rebuild();
			IList entities = Entities;
			if (entities.Count <= count) return;
			selection.Clear();
			for (int i = count; i < entities.Count; i++)
			{
				selection.Add(entities[i]);
				TableView view = entities[i] as TableView;
				if (view != null && view.Parents.Count + view.Children.Count == 0)
					ApplyRelationships(view);
			}
			Rebuild();
		}

		private void ShowSelection()
		{
			foreach (DiagramEntityCtrl box in boxes)
				box.Selected = selection.Contains(box.Entity);
			inspector.SelectedObjects = selection.ToArray();
			panelDesigner.Invalidate();
		}

		private Cursor ToolCursor
		{
			get
			{
				if (MainForm.Instance == null) return Cursors.Default;
				return tool == Tool.AddView ? MainForm.Instance.ViewCursor : tool == Tool.Link ? MainForm.Instance.RelationshipCursor : Cursors.Default;
			}
		}

		private void SetTool(Tool value)
		{
			tool = value;
			btnPointer.Pushed = tool == Tool.Pointer;
			btnAddView.Pushed = tool == Tool.AddView;
			btnLink.Pushed = tool == Tool.Link;
			panelDesigner.Cursor = ToolCursor;
			foreach (DiagramEntityCtrl box in boxes)
				box.SetCursor(ToolCursor);
		}

		private void OnToolBarButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == btnAddView)
				newViewTable = null;
			SetTool(e.Button == btnAddView ? Tool.AddView : e.Button == btnLink && btnLink.Pushed ? Tool.Link : Tool.Pointer);
		}

		/// <summary>Lists the tables a view can show (in a composite table's definition, the simple ones).</summary>
		private void OnAddViewMenuPopup(object sender, EventArgs e)
		{
			addViewMenu.MenuItems.Clear();
			foreach (Table table in MainForm.CurrentSchema.Tables)
			{
				if (SchemaObject is CompositeTableDef && table is CompositeTable) continue;
				MenuItem item = addViewMenu.MenuItems.Add(table.Name, new EventHandler(OnAddViewMenuClick));
				item.Tag = table;
			}
		}

		private void OnAddViewMenuClick(object sender, EventArgs e)
		{
			newViewTable = (Table) ((MenuItem) sender).Tag;
			SetTool(Tool.AddView);
		}

		/// <summary>
		/// Adds a view of table (none when null) to the diagram at the given point, joined to the
		/// other views by the relations of their tables when the options say so.
		/// </summary>
		internal TableView AddTableView(Table table, Point at)
		{
			Diagram diagram = (Diagram) SchemaObject;
			TableView view = diagram is CompositeTableDef ? new CompositeDefView(diagram, null) : new TableView(diagram, null);
			string name = table != null ? table.Name : Consts.strView;
			view.Name = Schema.GetUniqueName(diagram.TableViews, name + "_", name);
			view.DesignInfo.Left = at.X;
			view.DesignInfo.Top = at.Y;
			view.DesignInfo.Width = DefaultWidth;
			view.DesignInfo.Height = DefaultHeight;
			// Setting the table takes its fields.
			if (table != null)
				view.Table = table;
			ApplyRelationships(view);
			Rebuild();
			Select(view, false);
			return view;
		}

		private void ApplyRelationships(TableView view)
		{
			if (MainForm.Instance == null || !MainForm.Instance.Options.ApplyRelationships || view.Table == null) return;
			Diagram diagram = view.Diagram;
			for (int i = 0; i < diagram.TableViews.Count; i++)
			{
				TableView other = diagram.TableViews[i];
				if (other == view) continue;
				foreach (Relation relation in RelationsBetween(other.Table, view.Table))
				{
					if (relation.Parent == other.Table)
						AddViewRelation(other, view, relation);
					else
						AddViewRelation(view, other, relation);
				}
			}
		}

		/// <summary>The relations of the schema between the two tables, either way.</summary>
		private static ArrayList RelationsBetween(Table a, Table b)
		{
			ArrayList list = new ArrayList();
			if (a != null && b != null)
			{
				foreach (Relation relation in MainForm.CurrentSchema.Relations)
				{
					if (relation.Parent == a && relation.Child == b || relation.Parent == b && relation.Child == a)
						list.Add(relation);
				}
			}
			return list;
		}

		/// <summary>True when a link from one box to the other can be made (false: the Relationship_Ignore cursor).</summary>
		private bool CanLink(DiagramEntityCtrl from, DiagramEntityCtrl to)
		{
			if (from == null || to == null || from == to)
				return false;
			if (SchemaObject is Schema)
				return from.Entity is SimpleTable && to.Entity is SimpleTable;
			return RelationsBetween(((TableView) from.Entity).Table, ((TableView) to.Entity).Table).Count > 0;
		}

		/// <summary>
		/// Links two boxes: in the schema graph a new relation from the first table to the second
		/// (its designer opens for the joins); in a diagram a view relation on the relation between
		/// their tables (a menu asks which when there are several).
		/// </summary>
		internal void Link(object from, object to)
		{
			Schema schema = MainForm.CurrentSchema;
			if (SchemaObject is Schema)
			{
				SimpleRelation relation = new SimpleRelation(schema);
				relation.Name = Schema.GetUniqueName(schema.Relations, Consts.strRelation + "_", Consts.strRelation);
				relation.Parent = (Table) from;
				relation.Child = (Table) to;
				Rebuild();
				Select(relation, false);
				MainForm.Designer.ShowPropertyPage(relation);
				return;
			}
			linkParent = (TableView) from;
			linkChild = (TableView) to;
			ArrayList relations = RelationsBetween(linkParent.Table, linkChild.Table);
			if (relations.Count == 1)
			{
				Select(AddViewRelation(linkParent, linkChild, (Relation) relations[0]), false);
				return;
			}
			ContextMenu menu = new ContextMenu();
			foreach (Relation relation in relations)
				menu.MenuItems.Add(relation.Name, new EventHandler(OnLinkMenuClick)).Tag = relation;
			menu.Show(panelDesigner, MousePoint());
		}

		private void OnLinkMenuClick(object sender, EventArgs e)
		{
			Select(AddViewRelation(linkParent, linkChild, (Relation) ((MenuItem) sender).Tag), false);
		}

		/// <summary>The view relation from parent to child on relation; a new one unless the diagram has it.</summary>
		private ViewRelation AddViewRelation(TableView parent, TableView child, Relation relation)
		{
			Diagram diagram = parent.Diagram;
			foreach (ViewRelation vr in diagram.ViewRelations)
			{
				if (vr.Parent == parent && vr.Child == child && vr.Relation == relation)
					return vr;
			}
			ViewRelation viewRelation = diagram is CompositeTableDef ? new CompositeDefRelation(diagram, relation) : new ViewRelation(diagram, relation);
			viewRelation.Name = Schema.GetUniqueName(diagram.ViewRelations, relation.Name + "_", relation.Name);
			viewRelation.Parent = parent;
			viewRelation.Child = child;
			Rebuild();
			return viewRelation;
		}

		/// <summary>Puts a field of a view of a composite table's definition into the table, or takes it out; false when refused.</summary>
		internal bool SetCompositeField(TableViewField field, bool include)
		{
			CompositeTable table = ((CompositeTableDef) field.TableView.Diagram).CompositeTable;
			if (include)
			{
				CompositeTableField f = new CompositeTableField(table, Schema.GetUniqueName(table.Fields, field.Name + "_", field.Name));
				f.TableViewField = field;
				return true;
			}
			// A key field no relation of the definition joins must stay in the table.
			if (C1DataSchemaManager.IsFreePrimaryKeyField(field))
				return false;
			for (int i = table.Fields.Count - 1; i >= 0; i--)
			{
				if (((CompositeTableField) table.Fields[i]).TableViewField == field)
					table.Fields.RemoveAt(i);
			}
			return true;
		}

		/// <summary>A double click on a box: the fields of the view in their editor, or, in the schema graph, the table's designer.</summary>
		internal void EditEntity(DiagramEntityCtrl box)
		{
			if (box.Entity is Table)
			{
				MainForm.Designer.EditTable(box.Entity);
				return;
			}
			TableView view = (TableView) box.Entity;
			new DiagramFieldCollectionEditor(typeof(TableViewField)).ManualEdit(view, view.Fields);
		}

		/// <summary>
		/// A button pressed on a box: the box is selected and, on its caption (move), starts being
		/// dragged; in the link tool a link starts there, in the add tool a view is added.
		/// </summary>
		internal void EntityMouseDown(DiagramEntityCtrl box, MouseButtons button, bool move)
		{
			Point p = MousePoint();
			pastePoint = ToDiagram(p);
			if (button == MouseButtons.Left && tool == Tool.Link)
			{
				StartingEntity = box.Entity;
				linkEnd = p;
				dragging = true;
				return;
			}
			if (button == MouseButtons.Left && tool == Tool.AddView)
			{
				AddTableView(newViewTable, pastePoint);
				SetTool(Tool.Pointer);
				return;
			}
			bool add = (Control.ModifierKeys & Keys.Control) != 0 && button == MouseButtons.Left;
			if (add || !selection.Contains(box.Entity))
				Select(box.Entity, add);
			box.BringToFront();
			dragging = move && button == MouseButtons.Left;
			moved = false;
			dragStart = p;
		}

		internal void EntityMouseMove(Control sender)
		{
			if (!dragging) return;
			// The button was released elsewhere (over a dialog the press opened).
			if (Control.MouseButtons == MouseButtons.None)
			{
				EntityMouseUp(sender);
				return;
			}
			Point p = MousePoint();
			if (tool == Tool.Link)
			{
				linkEnd = p;
				sender.Cursor = CanLink(FindBox(StartingEntity), panelDesigner.GetChildAtPoint(p) as DiagramEntityCtrl) ? MainForm.Instance.RelationshipCursor : MainForm.Instance.RelationshipIgnoreCursor;
				panelDesigner.Invalidate();
				return;
			}
			int dx = p.X - dragStart.X, dy = p.Y - dragStart.Y;
			foreach (DiagramEntityCtrl box in boxes)
			{
				// A box stays inside the diagram (its left and top at 0 or more).
				if (box.Selected)
				{
					dx = Math.Max(dx, panelDesigner.AutoScrollPosition.X - box.Left);
					dy = Math.Max(dy, panelDesigner.AutoScrollPosition.Y - box.Top);
				}
			}
			if (dx == 0 && dy == 0) return;
			foreach (DiagramEntityCtrl box in boxes)
			{
				if (box.Selected)
					box.Location = new Point(box.Left + dx, box.Top + dy);
			}
			dragStart = new Point(dragStart.X + dx, dragStart.Y + dy);
			moved = true;
			panelDesigner.Invalidate();
		}

		/// <summary>The button released: a link is made, or the boxes moved keep their new places.</summary>
		internal void EntityMouseUp(Control sender)
		{
			if (!dragging) return;
			dragging = false;
			if (tool == Tool.Link)
			{
				sender.Cursor = ToolCursor;
				DiagramEntityCtrl from = FindBox(StartingEntity);
				DiagramEntityCtrl to = panelDesigner.GetChildAtPoint(MousePoint()) as DiagramEntityCtrl;
				StartingEntity = null;
				panelDesigner.Invalidate();
				if (CanLink(from, to))
				{
					SetTool(Tool.Pointer);
					Link(from.Entity, to.Entity);
				}
				return;
			}
			if (!moved) return;
			foreach (DiagramEntityCtrl box in boxes)
			{
				if (box.Selected)
					StoreBounds(box);
			}
		}

		/// <summary>Keeps the place and size of the box in its object's design-time information.</summary>
		internal void StoreBounds(DiagramEntityCtrl box)
		{
			DesignTimeInfo info = DesignInfo(box.Entity);
			Point p = ToDiagram(box.Location);
			info.Left = p.X;
			info.Top = p.Y;
			info.Width = box.Width;
			info.Height = box.Height;
			panelDesigner.Invalidate();
		}

		private void OnPanelMouseDown(object sender, MouseEventArgs e)
		{
			panelDesigner.Select();
			Point p = new Point(e.X, e.Y);
			pastePoint = ToDiagram(p);
			if (e.Button == MouseButtons.Left && tool == Tool.AddView)
			{
				AddTableView(newViewTable, pastePoint);
				SetTool(Tool.Pointer);
				return;
			}
			clickedLine = LineAt(p);
			bool add = (Control.ModifierKeys & Keys.Control) != 0 && e.Button == MouseButtons.Left;
			if (clickedLine == null)
			{
				if (e.Button == MouseButtons.Left && !add)
					Select(null, false);
			}
			else if (add || !IsSelected(clickedLine))
				Select(clickedLine.Objects[0], add);
		}

		/// <summary>An arrow pointed at shows its tooltip.</summary>
		private void OnPanelMouseMove(object sender, MouseEventArgs e)
		{
			Line line = LineAt(new Point(e.X, e.Y));
			if (line == hoverLine) return;
			hoverLine = line;
			if (line == null)
				toolTip.Hide(panelDesigner);
			else
				toolTip.Show(LineToolTip(line), panelDesigner, e.X + 12, e.Y + 12);
		}

		/// <summary>The edit commands follow what is possible; under an arrow that stands for several relations, these are listed to choose from.</summary>
		private void OnEditMenuPopup(object sender, EventArgs e)
		{
			while (editMenu.MenuItems.Count > 4)
				editMenu.MenuItems.RemoveAt(4);
			editMenu.MenuItems[0].Enabled = CanCut;
			editMenu.MenuItems[1].Enabled = CanCopy;
			editMenu.MenuItems[2].Enabled = CanPaste;
			editMenu.MenuItems[3].Enabled = CanDelete;
			if (editMenu.SourceControl == panelDesigner && clickedLine != null && clickedLine.Objects.Count > 1)
			{
				editMenu.MenuItems.Add("-");
				foreach (object o in clickedLine.Objects)
				{
					MenuItem item = editMenu.MenuItems.Add(Consts.GetObjectName(o), new EventHandler(OnLineObjectClick));
					item.Tag = o;
					item.RadioCheck = true;
					item.Checked = selection.Contains(o);
				}
			}
		}

		private void OnLineObjectClick(object sender, EventArgs e)
		{
			Select(((MenuItem) sender).Tag, false);
		}

		// The menu items act only when possible: their shortcuts work whatever the menu showed last.
		private void OnCutClick(object sender, EventArgs e)
		{
			Cut();
		}

		private void OnCopyClick(object sender, EventArgs e)
		{
			if (CanCopy) Copy();
		}

		private void OnPasteClick(object sender, EventArgs e)
		{
			if (CanPaste) Paste();
		}

		private void OnDeleteClick(object sender, EventArgs e)
		{
			Delete();
		}

		/// <summary>Where a drag is over: a table view's box (its table or fields can be dropped there), else the diagram.</summary>
		private object DropTarget(DragEventArgs e, out Point at)
		{
			Point p = panelDesigner.PointToClient(new Point(e.X, e.Y));
			at = ToDiagram(p);
			DiagramEntityCtrl box = panelDesigner.GetChildAtPoint(p) as DiagramEntityCtrl;
			if (box != null && box.Entity is TableView)
				return box.Entity;
			return SchemaObject;
		}

		/// <summary>Drops are taken when the drag and drop buffer can be pasted there; the schema graph shows all the tables already, so it takes no tables.</summary>
		internal void OnDragOver(object sender, DragEventArgs e)
		{
			Point at;
			object target = DropTarget(e, out at);
			SchemaClipboard buffer = MainForm.Designer.DragDropBuffer;
			bool ok = target != null && !(target is Schema && buffer.StoredDataType.IsSubclassOf(typeof(Table))) && buffer.Paste(MainForm.CurrentSchema, target, at.X, at.Y, true);
			e.Effect = ok ? DragDropEffects.Copy : DragDropEffects.None;
		}

		internal void OnDragDrop(object sender, DragEventArgs e)
		{
			Point at;
			object target = DropTarget(e, out at);
			IList entities = Entities;
			if (target == null || entities == null) return;
			int count = entities.Count;
			MainForm.Designer.DragDropBuffer.Paste(MainForm.CurrentSchema, target, at.X, at.Y);
			SelectAdded(count);
		}

		/// <summary>A property changed in the inspector: a new name must be unique among its kind; the diagram shows the change.</summary>
		private void OnInspectorValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			object o = inspector.grid.SelectedObject;
			if (e.ChangedItem.PropertyDescriptor.Name == "Name" && o != null)
			{
				if (o is Table)
					MainForm.Designer.RegisterTableName((Table) o, MainForm.CurrentSchema.Tables, e.OldValue);
				else if (o is Relation)
					MainForm.Designer.RelationChangeName((Relation) o, MainForm.CurrentSchema.Relations, e.OldValue);
				else if (o is TableView)
					MainForm.Designer.PasteName(o, ((TableView) o).Diagram.TableViews, e.OldValue);
				else if (o is ViewRelation)
					MainForm.Designer.PasteName(o, ((ViewRelation) o).Diagram.ViewRelations, e.OldValue);
			}
			Rebuild();
		}
	}
}
