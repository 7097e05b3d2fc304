using System.Collections;

namespace App.Data
{
	/// <summary>Shared map from a value type's full name to its Operand type code, built on first use.</summary>
	internal class TypeCodes
	{
		internal static Hashtable ByTypeName;
	}
}
