/*
 * Edits a table view's field collection through the collection-editor base, with renaming,
 * clipboard copy and paste, removal checks and sorting enabled. The items are TableViewField
 * objects, and each field's icon depends on its key and bound flags. After editing, the designer's
 * field list for the view's diagram is refreshed.
 */
using System;
using C1.Data.SchemaObjects;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using App.Data;

namespace C1.Data.Designer
{
  public class DiagramFieldCollectionEditor:BaseCollectionEditor
  {
    public DiagramFieldCollectionEditor(Type type)
      :base(type)
    {
      _enableRename = true;
			_caption = Consts.strFields2;
    }

    
    public override object AddItem()
    {
      TableViewFieldCollection fields = (TableViewFieldCollection)_collection;
      
			// Schema.GetUniqueName makes the name unique within this collection. The new field
			// defaults to the string type and is returned without being added to fields here.
			string sFieldName = Schema.GetUniqueName(fields, "Field_", "Field");
			TableView tableView = fields.TableView;
			TableViewField newField = new TableViewField(tableView);
      newField.Name = sFieldName;
      newField.Type = typeof(string);
	    
      return newField;
    }

    public override bool RemoveItem(object obj)
    {
      TableViewFieldCollection fields = (TableViewFieldCollection)_collection;
      TableViewField fld = (TableViewField)obj;
      
      // Removal goes by index, so an item that is not in the collection returns false and nothing
      // changes.
      int index = fields.IndexOf(fld);
      if (index >-1)
      {
        fields.RemoveAt(index);
        return true;
      }
      return false;
    }
 
    public override bool RenameItem(object obj, string newName)
    {
      TableView tableView = ((TableViewField)obj).TableView;
      bool result = false;
      // Looks for a different field with the same name, ignoring case. Renaming field X to "NAME"
      // fails if another field is called "Name", but X can change its own case because it is
      // skipped. The method returns true only when the rename is applied.
      for (int i = 0; i < tableView.Fields.Count; i++)
        if ((string.Compare(tableView.Fields[i].Name, newName, true) == 0) && (tableView.Fields[i] != obj))
        {
          result = true;
          break;
        }

      if (!result)
      {
        ((TableViewField)obj).Name = newName;
      }
      return !result;
    }
    
    public override string GetItemText(object obj)
    {
      return ((TableViewField)obj).Name;
    }
    
    public override void CopyItemsToClipboard(System.Collections.ArrayList items)
    {
  	    MainForm.Designer.DiagramEntityFieldClipboard.CopyDiagramEntityFields(items);
    }

    public override void PasteFromClipboard()
    {
      MainForm.Designer.DiagramEntityFieldClipboard.Paste(MainForm.CurrentSchema, _collection);
    }
    
    public override void AfterEdit()
    {
      TableViewFieldCollection fields = (TableViewFieldCollection)_collection;
      TableView tableView = fields.TableView;
      MainForm.Designer.UpdateFieldList(tableView.Diagram, tableView);
    }

    public override int GetObjectId(object obj)
    {
      TableViewField tableViewField = (TableViewField)obj;
      // Key fields get the key icon first, bound fields get the table-view field icon, and unbound
      // fields get the calculated-field icon.
      if (tableViewField.PrimaryKey)
        return Consts.imgKeyTableViewField;
      if (tableViewField.Bound)
      {
        if (tableViewField.PrimaryKey)
          return Consts.imgKeyTableViewField; 
        return Consts.imgTableViewField;
      }
      else
        return Consts.imgCalcField;
    }
    
    public override int GetNewObjectId()
    {
      return Consts.imgNewTableViewField;
    }

    public override bool CanPaste() 
    {
      // The clipboard's Paste overload with extra arguments decides whether pasting into this
      // collection is offered, and its result is returned as is.
      return MainForm.Designer.DiagramEntityFieldClipboard.Paste(MainForm.CurrentSchema, _collection, 0, 0, true);
    }
    
    public override bool CanCopy(object obj) 
    {
      return (obj is TableViewField); 
    }
    
    public override bool CanRemove(object obj)
    {
      if (obj == null)
        return false;
      // Null items cannot be removed, and neither can fields for which
      // C1DataSchemaManager.IsFreePrimaryKeyField returns true.
      if (C1DataSchemaManager.IsFreePrimaryKeyField((TableViewField)obj))
        return false;
      return true;
    }
    

    public override void DoSwap(int index1, int index2)
    {
      TableViewFieldCollection fields = (TableViewFieldCollection)_collection;
		  TableViewField fld1 = fields[index1];
		  TableViewField fld2 = fields[index2];

		  // execute swap
		  fields.Swap(index1, index2);
  	
    }
    
    public override bool CanSort
    {
      get
      {
        return true;
      }
    }
    
    public override void Sort()
    {
      TableViewFieldCollection collection = (TableViewFieldCollection)_collection;
			// A selection sort by Name using case-sensitive, culture-aware string.Compare; the
			// strict less-than keeps the first of any equal names. For [C, A, B], pass 0 swaps A
			// to the front, giving [A, C, B]. Pass 1 then swaps B forward, giving [A, B, C].
			for (int i = 0; i < collection.Count; i++)
			{
				TableViewField min = collection[i];
				int minIndex = i;
				
				for (int j = i; j < collection.Count; j++)
				{
				  if (string.Compare(collection[j].Name,min.Name) < 0)
				  {
				    min = collection[j];
				    minIndex = j;
				  }
				}
				// do swap
				if (i!=minIndex)
  				collection.Swap(i,minIndex);
			}
    }
  }
}
