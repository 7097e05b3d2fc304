/*
 * Edits a JoinConditionCollection through the collection-editor base, with renaming off and simple
 * mode on. The overrides create, remove, reorder and pick icons for the JoinCondition items in
 * _collection.
 */
using System;
using C1.Data.SchemaObjects;
using App.Data;

namespace C1.Data.Designer
{
  public class ConditionCollectionEditor: BaseCollectionEditor
  {
    public ConditionCollectionEditor(Type type)
      :base(type)
    {
      _enableRename = false;
      _simpleMode = true;
			_caption = Consts.strJoinConditions;
    }

    public override object AddItem()
    {
      JoinConditionCollection joinConditions = (JoinConditionCollection)_collection;
      // The collection is only passed to the constructor; this method makes no Add call.
      JoinCondition cond = new JoinCondition(joinConditions);      

      return cond;
    }  

    public override bool RemoveItem(object obj)
    {
      JoinConditionCollection joinConditions = (JoinConditionCollection)_collection;      
      joinConditions.Remove((JoinCondition)obj);
      return true;
    }
   
    public override int GetObjectId(object obj)
    {
          return Consts.imgJoinCondition;     
    }

    public override int GetNewObjectId()
    {
      return Consts.imgNewJoinCondition;
    }

    public override void DoSwap(int index1, int index2)
    {
      JoinConditionCollection joinConditions = (JoinConditionCollection)_collection;
      JoinCondition cond1 = joinConditions[index1];
      JoinCondition cond2 = joinConditions[index2];

      // Both items are read before any change. Each index is then removed and reinserted, so the
      // count stays fixed between the two steps.
      joinConditions.RemoveAt(index1);
      joinConditions.Insert(index1, cond2);
      joinConditions.RemoveAt(index2);
      joinConditions.Insert(index2, cond1);
			
		}
  }
}
