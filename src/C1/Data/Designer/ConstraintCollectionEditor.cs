/*
 * Edits a ConstraintCollection through the collection-editor base, with renaming off, simple mode
 * on and the splitter at 0.3. The overrides add, remove, reorder and pick icons for the
 * ConstraintInfo items in _collection.
 */
using System;
using C1.Data.SchemaObjects;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer
{
  public class ConstraintCollectionEditor: BaseCollectionEditor
  {
    public ConstraintCollectionEditor(Type type)
      :base(type)
    {
		  _enableRename = false;
      _simpleMode = true;
			_splitterPosition = 0.3;
			_caption = Consts.strConstraints;
    }

    
    public override object AddItem()
    {
      ConstraintCollection constraints = (ConstraintCollection)_collection;
      ConstraintInfo newCstInfo = new ConstraintInfo();
			constraints.Add(newCstInfo);

      return newCstInfo;
    }  

    public override bool RemoveItem(object obj)
    {
      ConstraintCollection constraints = (ConstraintCollection)_collection;
      constraints.Remove((ConstraintInfo)obj);			
			// Once a constraint has been removed, the designer's undo is enabled.
			MainForm.Designer.EnableUndo();
      return true;
    }


    public override int GetObjectId(object obj)
    {
      return Consts.imgConstraint;      
    }

    public override int GetNewObjectId()
    {
      return Consts.imgNewConstraint;
    }

    public override void DoSwap(int index1, int index2)
    {
      ConstraintCollection constraints = (ConstraintCollection)_collection;
      ConstraintInfo cstInfo1 = constraints[index1];
      ConstraintInfo cstInfo2 = constraints[index2];

      // Removing and then inserting keeps the count constant, so index2 is still valid for the
      // second pair of steps.
      constraints.RemoveAt(index1);
      constraints.Insert(index1, cstInfo2);
      constraints.RemoveAt(index2);
      constraints.Insert(index2, cstInfo1);
			
		}
  }
}
