/*
 * LookupSource is an attribute that names the property an editor reads a table from.
 * DiagramEntityEditor is a drop-down editor for composite relations. Its EditValue reads the
 * attribute off the edited property and fetches a Table from the relation by reflection. It also
 * takes a guide table from the relation's SimpleRelation, then lets an EntityItemEditorCtrl offer
 * table views for the user to pick.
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
  /// <summary>
  /// A property-only attribute holding a property name. The editors here match that name against
  /// property names with exact, case-sensitive equality.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Property)]
  public class LookupSource:Attribute
  {
    private string _lookupSourceName;
    public LookupSource(string LookupSourceName){_lookupSourceName = LookupSourceName;}
    public string SourceName{get{return _lookupSourceName;}}
  }

  public class DiagramEntityEditor : UITypeEditor
  {
    private IWindowsFormsEditorService _editorSvc = null;

    public DiagramEntityEditor()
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
      e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[Consts.imgTableView], e.Bounds);      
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

      // If the attribute is missing or the instance is not a CompositeRelation, no drop-down is
      // shown and the value comes back unchanged.
      System.Attribute att = context.PropertyDescriptor.Attributes[typeof(LookupSource)];
      if (att != null)
      {
        string LookupSourceName = ((LookupSource)att).SourceName;
        Table ent = null;
        object o = context.Instance;
        object oFilter = o;
        if (o is CompositeRelation)
        {
          CompositeRelation rel = (CompositeRelation)o;
          Table guideEntity = null;
          if(rel.SimpleRelation != null)
          {
            // The source name also selects a side: "Parent" picks the simple relation's parent
            // table, and any other name picks its child. With no SimpleRelation, the guide stays
            // null.
            if(LookupSourceName == "Parent")
              guideEntity = rel.SimpleRelation.Parent;
            else
              guideEntity = rel.SimpleRelation.Child;
          }
          if (oFilter != null)
          {
            System.Type thisType = oFilter.GetType();
            // A linear search over the relation's public properties for an exact name match; for
            // example, [LookupSource("Parent")] reads the relation's Parent property. If nothing
            // matches, ent stays null. A match whose value is not a Table throws on the cast.
            foreach (System.Reflection.PropertyInfo pi in thisType.GetProperties())
            {
              if (pi.Name == LookupSourceName) 
              {
                ent   = (Table)((System.Reflection.PropertyInfo)pi).GetValue(oFilter, new object[]{});
                break;
              }
            }
          }
          lbEntities.SelectedEntity = ent;
          lbEntities.SimpleEntity = guideEntity;
          lbEntities.ItemType = Consts.imgTableView;
          lbEntities.Service = _editorSvc;
          
          // SelectedObject is set before DropDownControl, which blocks until the list closes. The
          // value read back afterward is therefore the state the user left.
          lbEntities.SelectedObject = value;
          _editorSvc.DropDownControl(lbEntities);
          value = lbEntities.SelectedObject;

        }
      }      
      return value;
    } 
  }
}
