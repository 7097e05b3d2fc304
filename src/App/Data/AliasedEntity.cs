/*
 * Reader node for a diagram table view that keeps a settable alias, which defaults to the view's
 * name when the view's alias is empty.
 */
using System.Data.OleDb;

using C1.Data.Internal;
using SO = C1.Data.SchemaObjects;

namespace App.Data
{
	internal class AliasedEntity : TableReaderNode
	{
		private string _alias;

		internal AliasedEntity(DataReader rowReader, SO.TableView diagEntity, AliasedEntity parent, SO.ViewRelation rel) 
			: base(rowReader, diagEntity, parent, rel) 
		{
			_alias = this.diagEntity.Alias;
			if (_alias == "")
				_alias = this.diagEntity.Name;
		}

		internal string Alias
		{
			get	{ return _alias; }
			set { _alias = value; }
		}

		internal string DbTableName
		{
			// Throws InvalidCastException if the view's table is not a DbTable.
			get { return ((SO.DbTable)diagEntity.Table).DbTableName; }
		}
	}
}
