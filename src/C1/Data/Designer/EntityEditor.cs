/*
 * A drop-down editor for choosing a Table. EditValue lists tables in an EntityItemEditorCtrl,
 * limiting the list to database tables when the designer's selected object is a composite table.
 * When a table view's Table property changes and the view already has fields, the user must
 * confirm with a yes/no message. PaintValue shows a composite-table or database-table icon.
 */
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
  public class EntityEditor : UITypeEditor
  {
    private IWindowsFormsEditorService _editorSvc = null;

    public EntityEditor()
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
      // CompositeTable values get their own icon; every other value is drawn with the database
      // table icon.
      int imgIndex = Consts.imgDbTable;
      
      if (e.Value is CompositeTable)
        imgIndex = Consts.imgCompositeTable;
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
      // The list type follows the designer's currently selected object, not context.Instance. A
      // CompositeTable selection lists database tables; any other selection lists tables.
      object newValueTable = MainForm.Designer.GetEditorSelectedObject();
      if (newValueTable is CompositeTable)
        lbEntities.ItemType = Consts.imgDbTable;
      else
        lbEntities.ItemType = Consts.imgTable;
      lbEntities.SelectedObject = value;
      _editorSvc.DropDownControl(lbEntities);
      // The control's selection is cast to Table, so it must hold a Table or null.
      Table selectedTable = (Table)lbEntities.SelectedObject;

      // Picking the current table again returns it at once, so no confirmation is shown.
      if (value == selectedTable)
        return selectedTable;
      Table newTable = (Table) selectedTable;
      
      if (context.Instance is TableView && context.PropertyDescriptor.Name == "Table")
      {
        TableView tableView = (TableView)context.Instance;
        Diagram diag = tableView.Diagram;
        // Views on a CompositeTableDef diagram take the new table without a prompt. Elsewhere, a
        // view that has fields keeps its old value unless the user answers Yes, and an empty view
        // takes the new table directly.
        if (diag is CompositeTableDef)
          return newTable;
        if (tableView.Fields.Count > 0)
        {
          if (MessageBox.Show(Consts.strTableViewFieldsWillBeDeleted, Consts.strProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
            value = newTable;
        }
        else
          value = newTable;
      }
      else 
        value = newTable;
        
      return value;
    } 
  }
}
