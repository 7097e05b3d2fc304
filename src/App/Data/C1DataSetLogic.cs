using System;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using C1.Data.Design;
using C1.Util.Localization;
using System.Collections;
using C1.Data.SchemaObjects;
using C1.Util;
using C1.Data.Internal;
#if (!NETCF_101 && !NETCF_202)
using System.Web.UI;
#endif
#if (!NETCF_101 && !NETCF_202 && !EDGE)
#endif

namespace App.Data
{	
	/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic"]'/>
	[ToolboxBitmap(typeof(C1DataSetLogic))]
	public class C1DataSetLogic : BaseLogic
	{
		GenerateSqlEventHandler BeforeGenerateSqlE = null;
		GenerateSqlEventHandler AfterGenerateSqlE = null;
		FetchEventHandler    BeforeFetchE    = null;
		FetchEventHandler    AfterFetchE    = null;		
		DataSetEventHandler  BeforeUpdateE  = null;
		DataSetEventHandler  AfterUpdateE   = null;		
		GetListEventHandler  GetChildRowsE  = null;
		GetListEventHandler  GetParentRowE  = null;

		string schemaDef = "";
        internal override string GetDataSetName()
        {
            return MessageStrings.DataSetPrefix + schemaDef;
        }

		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.DataSetDef"]'/>
		[
		Editor("C1.Data.Design.DiagramNameEditor, C1.Data.Design", typeof(UITypeEditor)),
		C1Description("C1DataSetLogic.DataSetDef", "Returns or sets the name of the data set represented by this component."),
		C1Category("Schema")
		] 
		public string DataSetDef
		{
			get { return schemaDef; }
			set { schemaDef = value; }
		}

		#region DataSetLogic Events

		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.BeforeGenerateSql"]'/>
		[C1Description("C1DataSetLogic.BeforeGenerateSql", "Fired before generating the SQL SELECT statement for fetching a table view from the database."),
		C1Category("Fill")]
		public event GenerateSqlEventHandler BeforeGenerateSql
		{
			add { BeforeGenerateSqlE += value; }
			remove { BeforeGenerateSqlE -= value; }
		}


		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.AfterGenerateSql"]'/>
		[C1Description("C1DataSetLogic.AfterGenerateSql", "Fired after C1DataObjects has generated the SQL SELECT statement for fetching a table view from the database."),
		C1Category("Fill")]
		public event GenerateSqlEventHandler AfterGenerateSql
		{
			add { AfterGenerateSqlE += value; }
			remove { AfterGenerateSqlE -= value; }
		}


		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.BeforeFetch"]'/>
		[C1Description("C1DataSetLogic.BeforeFetch", "Fired before a table view is fetched from the database."),
		C1Category("Fill")]
		public event FetchEventHandler BeforeFetch
		{
			add { BeforeFetchE += value; }
			remove { BeforeFetchE -= value; }
		}


		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.AfterFetch"]'/>
		[C1Description("C1DataSetLogic.AfterFetch", "Fired after a table view has been fetched from the database."),
		C1Category("Fill")]
		public event FetchEventHandler AfterFetch
		{
			add { AfterFetchE += value; }
			remove { AfterFetchE -= value; }
		}


		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.BeforeUpdate"]'/>
		[C1Description("C1DataSetLogic.BeforeUpdate", "Fired before all changes in the data set are updated to the database."),
		C1Category("Update")]
		public event DataSetEventHandler BeforeUpdate
		{
			add { BeforeUpdateE += value; }
			remove { BeforeUpdateE -= value; }
		}


		/// <include file='Doc/C1DataSetLogic.uex' path='docs/doc[@for="C1DataSetLogic.AfterUpdate"]'/>
		[C1Description("C1DataSetLogic.AfterUpdate", "Fired after all changes in the data set have been updated to the database."),
		C1Category("Update")]
		public event DataSetEventHandler AfterUpdate
		{
			add { AfterUpdateE += value; }
			remove { AfterUpdateE -= value; }
		}

		[C1Description("C1DataSetLogic.GetChildRows", "Used to programmatically specify the list of child rows for a relation."),
		C1Category("Misc")]
		public event GetListEventHandler GetChildRows
		{
			add { GetChildRowsE += value; }
			remove { GetChildRowsE -= value; }
		}

		[C1Description("C1DataSetLogic.GetParenRow", "Used to programmatically specify the parent row for a relation."),
		C1Category("Misc")]
		public event GetListEventHandler GetParentRow
		{
			add { GetParentRowE += value; }
			remove { GetParentRowE -= value; }
		}

		internal DataSetEventStatusEnum OnBeforeGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			if (BeforeGenerateSqlE != null)
			{
				GenerateSqlEventArgs ev = new GenerateSqlEventArgs(diagEntity, filter, status, command, sql);
				BeforeGenerateSqlE(diagEntity, ev);
				command = ev.Command;
				sql = ev.Sql;
				return ev.Status;
			}
			return status;
		}

		internal DataSetEventStatusEnum OnAfterGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseSelect, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			if (AfterGenerateSqlE != null)
			{
				GenerateSqlEventArgs ev = new GenerateSqlEventArgs(diagEntity, filter, status, command, sql, clauseSelect, clauseFrom, clauseWhere, clauseOrderBy);
				AfterGenerateSqlE(diagEntity, ev);
				command = ev.Command;
				sql = ev.Sql;
				return ev.Status;
			}
			return DataSetEventStatusEnum.Continue;
		}

		internal DataSetEventStatusEnum OnBeforeFetch(DiagramSession diagramSession, TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql, ref IDataReader reader)
		{
			if (BeforeFetchE != null)
			{
				FetchEventArgs ev = new FetchEventArgs(diagramSession, diagEntity, filter, status, command, sql, reader);
				BeforeFetchE(diagEntity, ev);
				reader = ev.Reader;
				return ev.Status;
			}
			return status;
		}

		internal DataSetEventStatusEnum OnAfterFetch(DiagramSession diagramSession, TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql, IDataReader reader)
		{
			if (AfterFetchE != null)
			{
				FetchEventArgs ev = new FetchEventArgs(diagramSession, diagEntity, filter, status, command, sql, reader);
				AfterFetchE(diagEntity, ev);
				return ev.Status;
			}
			return DataSetEventStatusEnum.Continue;
		}

		internal DataSetEventStatusEnum OnBeforeUpdate(DiagramSession diagramSession)
		{
			if (BeforeUpdateE != null)
			{
				DataSetEventArgs ev = new DataSetEventArgs(diagramSession, DataSetEventStatusEnum.Continue, null);
				BeforeUpdateE(diagramSession.DataSet, ev);
				return ev.Status;
			}
			return DataSetEventStatusEnum.Continue;
		}

		internal DataSetEventStatusEnum OnAfterUpdate(DiagramSession diagramSession, DataSetEventStatusEnum status, Exception error)
		{
			if (AfterUpdateE != null)
			{
				DataSetEventArgs ev = new DataSetEventArgs(diagramSession, status, error);
				AfterUpdateE(diagramSession.DataSet, ev);
				return ev.Status;
			}
			return status;
		}

		internal void OnGetChildRows(C1DataRow row, string relationName, ref ArrayList list)
		{
			if (GetChildRowsE != null)
			{
				GetListEventArgs ev = new GetListEventArgs(list, row, relationName);
				this.GetChildRowsE(this, ev);
				list = ev.List;
			}
		}

		internal void OnGetParentRow(C1DataRow row, string relationName, out C1DataRow parentRow)
		{
			parentRow = null;
			if (GetParentRowE != null)
			{
				ArrayList list = new ArrayList();
				GetListEventArgs ev = new GetListEventArgs(list, row, relationName);
				this.GetParentRowE(this, ev);
				if (list.Count > 0)
				{
					parentRow = list[0] as C1DataRow;
					if (parentRow == null)
						throw new C1DataException(MessageStrings.GetParentRowInvalidRow, row.DataTable);
				}
			}
		}

		#endregion
	}
}
