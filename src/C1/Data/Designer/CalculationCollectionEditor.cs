/*
 * Edits a FieldCalculationCollection through the shared collection-editor base. The constructor
 * sets the base flags: no rename, simple mode, and the splitter at 0.3. The overrides add, remove,
 * reorder and pick icons for the FieldCalculationInfo items held in _collection.
 */
using System;
using C1.Data.SchemaObjects;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer
{
  public class CalculationCollectionEditor: BaseCollectionEditor
  {
    public CalculationCollectionEditor(Type type)
      :base(type)
    {
      _enableRename = false;
      _simpleMode = true;
			_splitterPosition = 0.3;
			_caption = Consts.strCalculations;
    }

    
    public override object AddItem()
    {
      FieldCalculationCollection calculations = (FieldCalculationCollection)_collection;
      FieldCalculationInfo newCalcInfo = new FieldCalculationInfo();
			// The new entry is added to the collection before it is returned to the caller.
			calculations.Add(newCalcInfo);
			
      return newCalcInfo;
    }  

    public override bool RemoveItem(object obj)
    {
      FieldCalculationCollection calculations = (FieldCalculationCollection)_collection;
      calculations.Remove((FieldCalculationInfo)obj);
		
			
			MainForm.Designer.EnableUndo();

      return true;
    }


    public override int GetObjectId(object obj)
    {
      return Consts.imgCalculation;
    }
    
    public override int GetNewObjectId()
    {
      return Consts.imgNewCalculation;
    }

    public override void DoSwap(int index1, int index2)
    {
      FieldCalculationCollection calculations = (FieldCalculationCollection)_collection;
      FieldCalculationInfo calcInfo1 = calculations[index1];
     FieldCalculationInfo calcInfo2 = calculations[index2];

	  // Removing and then inserting at each index keeps the count fixed, so any pair of indexes
	  // works. Swapping 0 and 2 in [A,B,C] gives [C,B,C] after the first insert, then [C,B,A].
	  calculations.RemoveAt(index1);
	  calculations.Insert(index1, calcInfo2);
	  calculations.RemoveAt(index2);
	  calculations.Insert(index2, calcInfo1);

	}
  }
}
