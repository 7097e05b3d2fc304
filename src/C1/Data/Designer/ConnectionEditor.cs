/*
 * A property-grid drop-down editor for a table's connection. EditValue shows an
 * EntityItemEditorCtrl listing connection items from the DbTable's schema and gives it the editor
 * service. It returns whatever the control holds as selected once the drop-down closes. PaintValue
 * draws the connection icon next to non-null values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using C1.Data.SchemaObjects;
using C1.Data.Designer;
using C1.Data.Designer.Design;
using C1.Data.Designer.GUI;
using App.Data;

namespace C1.Data.Designer
{
	public class ConnectionEditor : UITypeEditor
	{
		/// <summary>
		/// Fetched again on each EditValue call from the provider passed in.
		/// </summary>
		private IWindowsFormsEditorService _editorSvc = null;

		public ConnectionEditor()
		{
		}

		// indicates whether the UITypeEditor supports painting a representation of a property's value
    public override bool GetPaintValueSupported(ITypeDescriptorContext context) 
    {
			if (context==null || context.Instance==null)
				return base.GetPaintValueSupported (context);

      // can't paint null values:
      if (context.PropertyDescriptor.GetValue(context.Instance) == null)
        return false;

      return true;
    }

		// Displays a modal UI-based editor for selecting a value
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{ 
			// Without a context, an instance or a provider, the incoming value is returned
			// unchanged, so the grid keeps its current value.
			if (context==null || context.Instance==null || provider==null)
				return value;
			
			_editorSvc = (IWindowsFormsEditorService)provider.GetService
				(typeof(IWindowsFormsEditorService));
			if (_editorSvc == null)
				return value;

			C1.Data.Designer.Design.EntityItemEditorCtrl ctrl = new C1.Data.Designer.Design.EntityItemEditorCtrl();

			// Only DbTable instances supply the schema this list is built from. Any other instance
			// raises an exception.
			if (context.Instance is DbTable)
				ctrl.SchemaInfo = ((DbTable)context.Instance).Schema;
			else
				throw new Exception("SchemaInfo not specified for the Connection Property Editor");

			ctrl.ItemType = Consts.imgSchemaConnection;
			ctrl.Service = _editorSvc;
				
			ctrl.SelectedObject = value;
			// DropDownControl blocks until the drop-down closes, so the SelectedObject read on the
			// next line reflects the user's interaction.
			_editorSvc.DropDownControl(ctrl);
			value = ctrl.SelectedObject;
			
			return value;
		}
		
		// gets the value editor style
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context!=null && context.Instance!=null)
				return UITypeEditorEditStyle.DropDown;

			return base.GetEditStyle (context);
		}


    // draws the UITypeEditor-defined portion of the property sample object
    public override void PaintValue(PaintValueEventArgs e) 
    {
      if(e.Value!=null)
        e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[Consts.imgSchemaConnection], e.Bounds);
    }
	}
}
