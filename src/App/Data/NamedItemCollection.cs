using System;
using System.Collections;
namespace App.Data{
	//	a collection of ExpressionTerm objects, looked up by position or by name

internal class NamedItemCollection : CollectionBase
{
	// collection-related members
	internal ExpressionTerm this[int index]
	{
		get{
			return (ExpressionTerm)List[index];
		}
		set{
			List[index] = value;
		}
	}

	internal ExpressionTerm this[string name]
	{
		get{
			// An unknown name gives -1, so List throws ArgumentOutOfRangeException rather than
			// returning null.
			return (ExpressionTerm)List[IndexOfName(name)];
		}
		set{
			List[IndexOfName(name)] = value;
		}
	}

	// needs to be case insensitive
	internal int IndexOfName(string name)
	{
		for(int i = 0; i < Count; ++i)
		{
			// Matching ignores case and takes the first hit, so names that differ only by case
			// hide the later entries.
			if(String.Compare(this[i].Name, name, true /* ignore case*/) == 0)
			{
				return i;
			}
		}
		
		return -1;
	}
				
	// method-related members
	internal void AddItem(ExpressionTerm pairs)
	{
		// Duplicates are not rejected here; IndexOfName will find only the first one.
		List.Add(pairs);
	}
}

}
