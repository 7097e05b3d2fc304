using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// A table view (in the schema graph, a table) drawn as a box in the diagram designer: its name
	/// over the list of its fields. In a composite table's definition each field has a check box:
	/// checked when the composite table takes it.
	/// </summary>
	public class DiagramEntityCtrl : UserControl
	{
		private DiagramDesignerCtrl _designer;
		private object _entity;
		private bool _selected;
		private Label caption;
		private ListBox fieldsList;
		// The fields listed, in the order of the list.
		private ArrayList fields = new ArrayList();
		// True while the list is filled, or a check is applied, so the two do not run into each other.
		private bool filling;
		private bool resizing;

		internal DiagramEntityCtrl(DiagramDesignerCtrl designer, object entity)
		{
			_designer = designer;
			_entity = entity;
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			// The margin holds the frame that shows the selection, and is where the box is resized.
			DockPadding.All = 7;
			BackColor = SystemColors.Control;
			caption = new Label();
			caption.Dock = DockStyle.Top;
			caption.Height = 18;
			caption.TextAlign = ContentAlignment.MiddleLeft;
			caption.BackColor = SystemColors.ActiveCaption;
			caption.ForeColor = SystemColors.ActiveCaptionText;
			TableView view = entity as TableView;
			if (view != null && view.Diagram is CompositeTableDef)
			{
				CheckedListBox list = new CheckedListBox();
				list.CheckOnClick = true;
				list.ItemCheck += new ItemCheckEventHandler(OnItemCheck);
				fieldsList = list;
			}
			else
				fieldsList = new ListBox();
			fieldsList.Dock = DockStyle.Fill;
			fieldsList.IntegralHeight = false;
			fieldsList.BorderStyle = BorderStyle.None;
			Controls.Add(fieldsList);
			Controls.Add(caption);
			AllowDrop = true;
			foreach (Control c in new Control[] {this, caption, fieldsList})
			{
				c.MouseMove += new MouseEventHandler(OnPartMouseMove);
				c.MouseUp += new MouseEventHandler(OnPartMouseUp);
				c.DragEnter += new DragEventHandler(_designer.OnDragOver);
				c.DragOver += new DragEventHandler(_designer.OnDragOver);
				c.DragDrop += new DragEventHandler(_designer.OnDragDrop);
				c.AllowDrop = true;
			}
			caption.MouseDown += new MouseEventHandler(OnCaptionMouseDown);
			fieldsList.MouseDown += new MouseEventHandler(OnListMouseDown);
			MouseDown += new MouseEventHandler(OnMarginMouseDown);
			caption.DoubleClick += new EventHandler(OnPartDoubleClick);
			fieldsList.DoubleClick += new EventHandler(OnPartDoubleClick);
		}

		/// <summary>The diagram designer that shows this box.</summary>
		internal DiagramDesignerCtrl Designer
		{
			get { return _designer; }
		}

		/// <summary>The table view, or table, the box shows.</summary>
		internal object Entity
		{
			get { return _entity; }
		}

		internal bool Selected
		{
			get { return _selected; }
			set
			{
				if (_selected == value) return;
				_selected = value;
				Invalidate();
			}
		}


		/// <summary>The pointer of the designer's tool; in the select tool the margin shows that it resizes.</summary>
		internal void SetCursor(Cursor cursor)
		{
			Cursor = cursor == Cursors.Default ? Cursors.SizeNWSE : cursor;
			caption.Cursor = cursor;
			fieldsList.Cursor = cursor;
		}

		/// <summary>Shows the name and the fields again.</summary>
		internal void RefreshFieldsList()
		{
			if (filling) return;
			filling = true;
			caption.Text = Consts.GetObjectName(_entity);
			fieldsList.BeginUpdate();
			fieldsList.Items.Clear();
			fields.Clear();
			TableView view = _entity as TableView;
			IEnumerable list = view != null ? (IEnumerable) view.Fields : ((Table) _entity).Fields;
			if (view != null && view.Table == null && !(fieldsList is CheckedListBox))
				fieldsList.Items.Add(Consts.strTableDefPropNotSpecified);
			foreach (Field field in list)
			{
				fields.Add(field);
				int i = fieldsList.Items.Add(field.Name);
				if (fieldsList is CheckedListBox)
					((CheckedListBox) fieldsList).SetItemChecked(i, InCompositeTable((TableViewField) field));
			}
			fieldsList.EndUpdate();
			filling = false;
		}

		/// <summary>True when a field of the composite table is this view field.</summary>
		private static bool InCompositeTable(TableViewField field)
		{
			CompositeTable table = ((CompositeTableDef) field.TableView.Diagram).CompositeTable;
			if (table != null)
			{
				foreach (CompositeTableField f in table.Fields)
					if (f.TableViewField == field)
						return true;
			}
			return false;
		}

		private void OnItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (filling) return;
			filling = true;
			try
			{
				if (!_designer.SetCompositeField((TableViewField) fields[e.Index], e.NewValue == CheckState.Checked))
					e.NewValue = e.CurrentValue;
			}
			finally
			{
				filling = false;
			}
		}

		/// <summary>The parts of the box share its menu.</summary>
		protected override void OnContextMenuChanged(EventArgs e)
		{
			base.OnContextMenuChanged(e);
			caption.ContextMenu = ContextMenu;
			fieldsList.ContextMenu = ContextMenu;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_selected)
				GraphicsServices.DrawDesignRect(e.Graphics, 0, 0, Width, Height);
			else
				GraphicsServices.Draw3DBorder(e.Graphics, 0, 0, Width, Height, 2);
		}

		private void OnCaptionMouseDown(object sender, MouseEventArgs e)
		{
			_designer.EntityMouseDown(this, e.Button, true);
		}

		private void OnListMouseDown(object sender, MouseEventArgs e)
		{
			_designer.EntityMouseDown(this, e.Button, false);
		}

		private void OnMarginMouseDown(object sender, MouseEventArgs e)
		{
			_designer.EntityMouseDown(this, e.Button, false);
			resizing = e.Button == MouseButtons.Left && Cursor == Cursors.SizeNWSE;
		}

		private void OnPartMouseMove(object sender, MouseEventArgs e)
		{
			if (resizing)
			{
				Point p = PointToClient(Control.MousePosition);
				Size = new Size(Math.Max(60, p.X + 3), Math.Max(50, p.Y + 3));
				Parent.Invalidate();
			}
			else
				_designer.EntityMouseMove((Control) sender);
		}

		private void OnPartMouseUp(object sender, MouseEventArgs e)
		{
			if (resizing)
			{
				resizing = false;
				_designer.StoreBounds(this);
			}
			else
				_designer.EntityMouseUp((Control) sender);
		}

		private void OnPartDoubleClick(object sender, EventArgs e)
		{
			_designer.EditEntity(this);
		}
	}
}
