using System;
using System.Data;
using System.Collections;
using App.Data;
using C1.Data.SchemaObjects;
using System.ComponentModel;
using System.Data.Common;


namespace C1.Data.Design 
{
	/// <summary>
	/// This class is for internal use only.
	/// </summary>
	public class DesignTimeHelper
	{
		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static ICollection DefComponents(SchemaBase schemaBase) 
		{
			return schemaBase.Components;
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void ReportDefNotOpen(C1SchemaRef schemaRef) 
		{
			schemaRef.ShowNotOpenMessage();
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetName(BaseLogic baseLogic) 
		{
			baseLogic.SetName();
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool Valid(BaseLogic baseLogic) 
		{
			return baseLogic.Valid;
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetValid(BaseLogic baseLogic, bool value) 
		{
			baseLogic.Valid = value;
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetSchema(BaseLogic baseLogic, C1SchemaDef schemaDef) 
		{
			baseLogic.SetSchema(schemaDef);
		}
		
		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RefreshSchema(C1SchemaDef schemaDef) 
		{
			schemaDef.ResetSchema();
		}
		
		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static C1SchemaDef FindSchemaDef(C1SchemaRef schemaRef, bool reportFailure) 
		{
			return schemaRef.ResolveSchemaDef(reportFailure);
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RefreshSchemaDef(C1DataSet dataSet) 
		{
			dataSet.ResetSchemaDef();
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RefreshSchemaDef(C1DataSet dataSet, bool suppressException) 
		{
			dataSet.ResetSchema(suppressException);
		}
		
		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void GetOccuringEntities(C1.Data.SchemaObjects.Diagram diagram, ArrayList entities, ArrayList relationships) 
		{
			diagram.CollectTablesAndRelations(entities, relationships);
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void IncLastSchemaChangeTimestamp()
		{
			// The stamp wraps to 0 instead of overflowing, so a reader that compares stamps only
			// for inequality still sees a change after the wrap.
			if (C1DataSet.DesignModeStamp >= Int64.MaxValue)
			{
				C1DataSet.DesignModeStamp = 0;
			}
			else
			{
				C1DataSet.DesignModeStamp++;
			}
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void UpdateAdapterTableMappings(C1SchemaDef schemaDef) 
		{
			schemaDef.ApplyAdapterMappings();
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void UpdateAdapterTableMappings(System.Data.IDbDataAdapter dataAdapter, C1.Data.SchemaObjects.DbTable dbTable) 
		{
			// Table mappings exist only on DbDataAdapter, so any other IDbDataAdapter, or a null
			// table, leaves the adapter untouched.
			DbDataAdapter dataAdapterObject = dataAdapter as DbDataAdapter;
			if (dataAdapterObject == null || dbTable == null)
			{
				return;
			}
			
			DataTableMappingCollection tableMappings = dataAdapterObject.TableMappings;
			// Existing mappings are cleared first so the adapter ends up with exactly one table
			// mapping for this table.
			tableMappings.Clear();
			// "Table" is the default source table name ADO.NET gives the first result set filled
			// by an adapter.
			DataTableMapping tableMapping = tableMappings.Add("Table", dbTable.Name);
			DataColumnMappingCollection columnMappings = tableMapping.ColumnMappings;
			int nFieldMappings = dbTable.Fields.Count;
			for (int i=0; i<nFieldMappings; i++)
			{
				DbTableField dbTableField = dbTable.Fields[i] as DbTableField;
				// Fields with an empty database name get no column mapping, so such a field keeps
				// its column name unmapped.
				if (dbTableField != null && dbTableField.DbFieldName.Length > 0)
				{
					columnMappings.Add(dbTableField.DbFieldName, dbTableField.Name);
				}
			}
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static C1.Data.SchemaObjects.TableField CopyTableFieldTo(C1.Data.SchemaObjects.TableField tableField, C1.Data.SchemaObjects.Table table) 
		{
			return tableField.CloneForTable(table);
		}
		
		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetTableView(C1.Data.SchemaObjects.TableViewField tableViewField, C1.Data.SchemaObjects.TableView newParent) 
		{
			tableViewField.AttachToView(newParent);
		}
		
		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void AttachTableViewToTable(C1.Data.SchemaObjects.TableView tableView, C1.Data.SchemaObjects.Table table) 
		{
			tableView.RebindFieldsToTable(table);
		}
		
		
	}
}
