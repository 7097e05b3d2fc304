using System;
using System.Windows.Forms;

namespace C1.Data.Design
{
	/// <summary>A table whose select command text is edited by SelectSqlEditor.</summary>
	public interface IExpressTable
	{
	}
}
