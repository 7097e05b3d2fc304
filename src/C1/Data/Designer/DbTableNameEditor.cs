using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Design;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using App.Data;

namespace C1.Data.Designer
{
	/// <summary>
	/// Drop-down picker for a table drawn from the edited DbTable's schema.
	/// </summary>
	public class DbTableNameEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _editorSvc = null;

		public DbTableNameEditor()
		{
		}

		// indicates whether the UITypeEditor provides a form-based (modal) dialog, 
    // drop down dialog, or no UI outside of the properties window.
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      if (context != null && context.Instance != null) 
        return UITypeEditorEditStyle.DropDown;
      
      return base.GetEditStyle(context);
    }

		// indicates whether the UITypeEditor supports painting a representation of a property's value
    public override bool GetPaintValueSupported(ITypeDescriptorContext context) 
    {
      if (context != null && context.Instance != null ) {
        // can't paint null values:
        if (context.PropertyDescriptor.GetValue(context.Instance) == null)
          return false; 
      
        return true;
      }
      
      return base.GetPaintValueSupported(context);
    }
  
		// draws the UITypeEditor-defined portion of the property sample object
    public override void PaintValue(PaintValueEventArgs e) 
    {
			// The table icon is drawn unconditionally; null values never reach here when painting
			// is reported unsupported.
			e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[Consts.imgDatabaseTable], e.Bounds);      
    }
    

		// Displays a modal UI-based editor for selecting a value
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
      
			// Without a context, instance or provider the value comes back unchanged.
			if (context==null || context.Instance==null || provider==null)
			  return value;

			_editorSvc = (IWindowsFormsEditorService)provider.GetService
				(typeof(IWindowsFormsEditorService));
			if (_editorSvc == null )
				return value;
			
			C1.Data.Designer.Design.EntityItemEditorCtrl lbEntities = new C1.Data.Designer.Design.EntityItemEditorCtrl();

			// The schema comes from the DbTable instance; other instance types throw.
			if (context.Instance is DbTable)
				lbEntities.SchemaInfo = ((DbTable)context.Instance).Schema;
			else
				throw new Exception("SchemaInfo not specified for the Connection Property Editor");

			lbEntities.ItemType = Consts.imgDatabaseTable;
			lbEntities.Service = _editorSvc;
				
			lbEntities.SelectedObject = value;
			// Blocks until the drop-down closes; the selection is read afterwards.
			_editorSvc.DropDownControl(lbEntities);
			value = lbEntities.SelectedObject;
	
			return value;
		}
	}
}
