/*
 * A drop-down editor for choosing a TableField. EditValue works out which table to list from the
 * edited property's LookupSource attribute. It follows a join condition to its relation, or a view
 * field to its table view, then reads the named property by reflection. The chosen table's fields
 * are shown in an EntityItemEditorCtrl. PaintValue uses different icons for bound and unbound
 * fields.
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
	public class EntityFieldEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _editorSvc = null;
		public EntityFieldEditor()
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
			// Only TableField values are painted: bound fields get the table-field icon and
			// unbound fields the calculated-field icon. Any other value draws nothing.
			if (e.Value is TableField) 
      {
				TableField fld = (TableField)e.Value;
				if (fld.Bound)
					e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[Consts.imgTableField], e.Bounds);
				else
					e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[Consts.imgCalcField], e.Bounds);
      }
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

      // find table name
      System.Attribute att = context.PropertyDescriptor.Attributes[typeof(LookupSource)];
      // Without a LookupSource attribute, no drop-down is shown and the value comes back
      // unchanged.
      if (att != null)
      {
        string LookupSourceName = ((LookupSource)att).SourceName;
        Table ent = null;
        object o = context.Instance;
        object oFilter = o;
        // The named property is looked up on a container rather than on the item itself. A
        // JoinCondition is redirected to its owning collection's Relation, and a TableViewField to
        // its TableView. Any other instance is searched directly.
        if (o is JoinCondition)
        {
          JoinCondition cond = (JoinCondition)o;
          JoinConditionCollection parentCol = cond.Owner;
          oFilter = parentCol.Relation;
        } else if (o is TableViewField)
        {
          TableViewField fld = (TableViewField)o;
          oFilter = fld.TableView;
        }
        // try to find property with specified name
        if (oFilter != null)
        {
          System.Type thisType = oFilter.GetType();
          // An exact, case-sensitive name match over public properties. If nothing matches, ent
          // stays null, and a matching property whose value is not a Table throws on the cast.
          foreach (System.Reflection.PropertyInfo pi in thisType.GetProperties())
          {
            if (pi.Name == LookupSourceName) 
            {
              ent   = (Table)((System.Reflection.PropertyInfo)pi).GetValue(oFilter, new object[]{});
              break;
            }
          }
        } else
          ent = ((TableField)value).Table;
        
        lbEntities.SelectedEntity = ent;
        lbEntities.ItemType = Consts.imgTableField;
        lbEntities.Service = _editorSvc;
    
        lbEntities.SelectedObject = value;
        _editorSvc.DropDownControl(lbEntities);
        value = lbEntities.SelectedObject;
      }      
      return value;
    } 
	}
}
