/*
 * Edits a relation-valued property through a drop-down. It builds an EntityItemEditorCtrl and
 * gives it the endpoints of the edited object: diagram table views for a ViewRelation, which
 * selects strict two-direction matching, or tables for a CompositeRelation, which selects loose
 * matching. It then lists the matching relations, highlights the current value, and returns the
 * relation the user chose. It also paints the relation icon next to a non-empty value.
 */
using System;
using System.Data;
using C1.Data.SchemaObjects;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using System.Drawing;
using App.Data;

namespace C1.Data.Designer
{
	/// <summary>
	/// Summary description for RelationshipEditor.
	/// </summary>
	public class RelationshipEditor : System.Drawing.Design.UITypeEditor
	{
        private IWindowsFormsEditorService _EditorService = null;
        public RelationshipEditor()
        { }
        public override  UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context){
            if(context != null && context.Instance != null){
                return UITypeEditorEditStyle.DropDown;
            }
            return base.GetEditStyle(context);
        }
        /// <summary>
        /// An icon is painted only when the property currently holds a value.
        /// </summary>
        public override bool GetPaintValueSupported(ITypeDescriptorContext context){
            if(context != null && context.Instance != null){
                object value = context.PropertyDescriptor.GetValue(context.Instance);
                if(value == null){
                    return false;
                }
                return true;
            }
            return base.GetPaintValueSupported(context);
        }
        public override void PaintValue(PaintValueEventArgs e)
        {
            int iNID = Consts.imgRelation;
            // The relation image is scaled to fill the bounds the grid provides.
            e.Graphics.DrawImage(MainForm.Instance.imageListMain.Images[iNID], e.Bounds);
        }
        public override object EditValue(ITypeDescriptorContext context,IServiceProvider provider,object value){
            if(context != null && context.Instance != null && provider !=null){
                _EditorService =(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if(_EditorService != null){
                    C1.Data.Designer.Design.EntityItemEditorCtrl listBox = new C1.Data.Designer.Design.EntityItemEditorCtrl();
                    listBox.Service = _EditorService;

                    if(context.Instance is C1.Data.SchemaObjects.ViewRelation)
                    {
                        C1.Data.SchemaObjects.ViewRelation viewRelation = (C1.Data.SchemaObjects.ViewRelation)context.Instance;
                        listBox.ParentDiagramEntity = viewRelation.Parent;
                        listBox.ChildDiagramEntity = viewRelation.Child;
                    }
                    if(context.Instance is C1.Data.SchemaObjects.CompositeRelation)
                    {
                        C1.Data.SchemaObjects.CompositeRelation compositeRelation = (C1.Data.SchemaObjects.CompositeRelation)context.Instance;
                        listBox.ParentTable = compositeRelation.Parent;
                        listBox.ChildTable = compositeRelation.Child;
                    }

                    // ItemType is set after the endpoints because its setter builds the list from
                    // them. SelectedObject comes after that so the matching item exists and can be
                    // highlighted.
                    listBox.ItemType = Consts.imgRelation;
                    listBox.SelectedObject = value;
                    _EditorService.DropDownControl(listBox);

                    // If the user closed the list without picking one item, this is still the
                    // value passed in.
                    value = listBox.SelectedObject;
                }
            }
            return value;
        }
        
    }
}
