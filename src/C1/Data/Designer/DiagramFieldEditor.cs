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
  /// Drop-down picker for a field of the table owning a CompositeTableField.
  /// </summary>
  public class DiagramFieldEditor: UITypeEditor
  {
    private IWindowsFormsEditorService _editorSvc = null;

    public DiagramFieldEditor()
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
      int imgIndex = Consts.imgTableField;
      e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[imgIndex], e.Bounds);      
    }

    // Displays a modal UI-based editor for selecting a value
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
    { 
      if (context==null || context.Instance==null || provider==null)
        return value;
      
      _editorSvc = (IWindowsFormsEditorService)provider.GetService
        (typeof(IWindowsFormsEditorService));
        
      if (_editorSvc == null)
        return value;

      C1.Data.Designer.Design.EntityItemEditorCtrl lbEntities = new C1.Data.Designer.Design.EntityItemEditorCtrl();

      lbEntities.Service = _editorSvc;
      // select Table that can be found in context.Instance
      object dataItem = context.Instance;
      // Instances other than CompositeTableField return the value unchanged without opening the
      // drop-down.
      if (!(dataItem is CompositeTableField))
        return value;
      lbEntities.ParentTable = ((CompositeTableField)dataItem).Table;
      lbEntities.ItemType = Consts.imgTableViewField;
      lbEntities.SelectedObject = value;
      // Blocks until the drop-down closes; the selection is read afterwards.
      _editorSvc.DropDownControl(lbEntities);
      value = lbEntities.SelectedObject;
      return value;
    } 
  }
}
