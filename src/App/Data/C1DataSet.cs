namespace App.Data
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Drawing.Design;
	using System.Data;
	using System.Xml;
	using System.IO;

	using System.Collections;
	using System.Collections.Specialized;
	using System.Reflection;
	using System.Threading;
	using System.Runtime.Remoting;
	using System.Web;
	using System.Web.UI;

	using C1.Util.Localization;
	using App.Util.Design;
	using C1.Win;
	using System.Net;

	using C1.Data.SchemaObjects;
	using C1.Data.Internal;

	/// <summary>Represents a virtual in-memory data structure of data outputs.</summary>
	[LicenseProvider(typeof(ProviderInfo)), ToolboxBitmap(typeof(C1DataSet))]
	public class C1DataSet : BaseFormAwareComponent, ISupportInitialize, IListSource, ICallingAssemblyProvider, IRuntimeInfoProvider
	{
		// Static fields.

		internal static    long  DesignModeStamp;

		// Fields.

		private   IComponent                m_owner = null;
		private   string                    m_runtimeSupportInfo = "none";
		private   string                    m_schemaClassName = "";
		private   string                    m_dataLibraryName = "";
		private   string                    m_serviceClassName = "";
		private   string                    m_dataLibraryUrl = "";
		private   string                    m_dataSetDef = "";

		private   License                    m_license;

		private   bool                      m_fillOnRequest = true;
		private   bool                      m_enforceConstraints = true;
		private   ListChangedFlags          m_notificationModeFlags = ListChangedFlags.None;

		private   DiagramSession           m_diagram = null;

		private   C1SchemaDef              m_schemaDef = null;
		private   C1SchemaDef              m_assignedSchemaDef = null;

		private   IValueComparer    m_notificationModeFlagsUpdateValidator= null;

		private   bool      m_beginInit = false;
		private   bool      m_operationsDisabled = false;
		private   int       m_listChanged = 0;

		private   ArrayList     m_dataBoundControls = new ArrayList();
		private   ArrayList     m_dataViews = new ArrayList();
		private   ArrayList     m_dataBindingContext = null;

		private   DataSetTypedList     m_dataSetList = null;

		private   C1DataTableCollection     m_tables = null;
		private   C1DataTableCollection     m_tableViews = null;

		private   CultureInfo               m_locale;

		private   FilterConditions          m_filter  = null;

		private   bool                      m_caseSensitive = true;

		private   PropertyCollection        m_extendedProperties = new PropertyCollection();

		private   bool                      m_disposed = false;
		private   bool                      m_refreshAttempted = false;

		private   long     m_designTicksCache = 0;

		private   NetworkCredential   m_credentials = null;

		private   RemoteDataService      m_remoteDataService = null;

		private   Assembly               m_callingAssembly = Assembly.GetCallingAssembly();

		private   bool                   m_wappInfoEnabled = false;

		/// <summary>The Web Forms page hosting the data set.</summary>
		protected Page       m_webPage = null;

		private   string     m_name = "";

		private   RowsetFiller    m_changeDataStorage = null;

		private	  ConnectionCollection               m_dynamicConnections = new ConnectionCollection(null);

		// Static Fields.

		private   static  int              s_timeToShutdown = 0;

		private   static  ListDictionary   s_schemaContainers = new ListDictionary();

		// Constructors.

		/// <summary>Creates a new C1DataSet instance.</summary>
		public C1DataSet()
		{
			m_license = LicenseManager.Validate(typeof(C1DataSet), this);

			CommonCtor();
		}

		/// <summary>Creates a new C1DataSet instance.</summary>
		/// <param name="owner">The owner of the data set.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public C1DataSet(IComponent owner) : this()
		{
			m_owner = owner;
		}

		private void CommonCtor()
		{
			m_dataSetList = new DataSetTypedList(this);

			m_tables = new C1DataTableCollection(this, false);
			m_tableViews = new C1DataTableCollection(this, true);

			m_locale = Thread.CurrentThread.CurrentCulture;

			if (m_license != null)
			{
				var  pi = ProviderInfo.ParseLicenseKey(this.m_license.LicenseKey);

				if (pi.IsWAppInfo && !pi.HasWebLicense)
				{
					m_wappInfoEnabled = true;

					// Only the first evaluation instance in the process records the start tick.
					// Zero means "not yet recorded" and -1 means "already checked", so both are
					// kept from being overwritten here.
					if (s_timeToShutdown == 0)
					{
						s_timeToShutdown = Environment.TickCount;
					}
				}
			}

			m_notificationModeFlagsUpdateValidator = App.Util.Design.FlagsConverter.GetUpdateValidator(
				this, "NotificationModeFlags");

			m_dynamicConnections.IsLocked = true;
		}

		// Constructors for 3-rd party component developers.

		/// <summary>Creates C1DataSet instance - for inherited component developers only.</summary>
		/// <param name="info">Runtime support information code.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected C1DataSet(string info)
		{
			this.m_runtimeSupportInfo = info;

			m_license = LicenseManager.Validate(typeof(C1DataSet), this);

			CommonCtor();
		}

		/// <summary>Creates C1DataSet instance - for inherited component developers only.</summary>
		/// <param name="info">Runtime support information code.</param>
		/// <param name="owner">Data set owner.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected C1DataSet(string info, IComponent owner) : this(info)
		{
			m_owner = owner;
		}

		/// <summary>Returns the RuntimeSupportInfo code.</summary>
		/// <returns>Returns the RuntimeSupportInfo code.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRuntimeSupportInfo()
		{
			return m_runtimeSupportInfo;
		}

		// Dispose.

		/// <summary>Releases the resources used by the data set.</summary>
		/// <param name="disposing">True to release both managed and unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			m_disposed = true;

			if (disposing)
			{
				if (m_diagram != null)
				{
					m_diagram.RowsetSession.DeleteServiceConnections();
				}

				if (m_dataBindingContext != null)
				{
					// Trackers are detached before the list is cleared, so that none stays
					// subscribed to a currency manager.
					foreach (TableViewBindingTracker  tracker in m_dataBindingContext)
					{
						tracker.Detach();
					}

					m_dataBindingContext.Clear();
				}

				// The data set is finalized now only when no controls or views are registered.
				// Otherwise the last Unregister call does it, once the disposed flag set above is
				// seen.
				if (m_dataBoundControls.Count == 0 && m_dataViews.Count == 0)
				{
					FinalizeDataSet();
				}

				if (m_license != null)
				{
					m_license.Dispose();
				}

				m_license = null;

				if (m_notificationModeFlagsUpdateValidator != null)
				{
					m_notificationModeFlagsUpdateValidator.Reset();
				}

				m_notificationModeFlagsUpdateValidator = null;
			}

			base.Dispose(disposing);
		}

		private void FinalizeDataSet()
		{
			// The session goes back to the schema's pool, where the next data set takes it.
			DetachDiagramSession();
		}

		// Fill.

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		[C1Description("C1DataSet.Fill", "Fills the data set with data fetching it from the database.")]
		public void Fill()
		{
			FilterConditions  filter = new FilterConditions();
			Fill(filter, false);
		}

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		/// <param name="recreate">If true, Fill detaches data set from the structure of the schema.</param>
		[C1Description("C1DataSet.Fill", "Fills the data set with data fetching it from the database.")]
		public void Fill(bool recreate)
		{
			FilterConditions  filter = new FilterConditions();
			Fill(filter, recreate);
		}

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		/// <param name="filter">The set specifying filter conditions.</param>
		/// <param name="recreate">If true, Fill detaches data set from the structure of the schema.</param>
		[C1Description("C1DataSet.Fill", "Fills the data set with data fetching it from the database.")]
		public void Fill(FilterCondition filter, bool recreate)
		{
			FilterConditions  filters = new FilterConditions();
			filters.Add(filter);

			Fill(filters, recreate);
		}

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		/// <param name="filters">The set specifying filter conditions.</param>
		/// <param name="recreate">If true, Fill detaches data set from the structure of schema.</param>
		[C1Description("C1DataSet.Fill", "Fills the data set with data fetching it from the database.")]
		public void Fill(FilterConditions filters, bool recreate)
		{
			FillInternal(filters, recreate, true, null); // fetchData = true, tableViewNames == null
		}

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		/// <param name="tableViewNames">Array of names of tables or table views data to fetch.</param>
		[C1Description("C1DataSet.Fill", "Fills the data set with data fetching it from the database.")]
		public void Fill(string[] tableViewNames)
		{
			FilterConditions  filter = new FilterConditions();
			FillInternal(filter, false, true, tableViewNames); // fetchData = true
		}

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		/// <param name="filters">The set specifying filter conditions.</param>
		/// <param name="tableViewNames">Array of names of tables or table views data to fetch.</param>
		[C1Description("C1DataSet.Fill", "Fills the data set with data fetching it from the database.")]
		public void Fill(FilterConditions filters, string[] tableViewNames)
		{
			FillInternal(filters, false, true, tableViewNames); // fetchData = true
		}

		/// <summary>Fills the data set with data fetching it from the database.</summary>
		/// <param name="filter">The set specifying filter conditions.</param>
		/// <param name="recreate">If true, Fill detaches data set from the structure of schema.</param>
		/// <param name="fetchData">True to fetch data, false to retrieve exposed data from the storage.</param>
		/// <param name="tableViewNames">Array of names of table views data to fetch.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void FillInternal(FilterConditions filter, bool recreate, bool fetchData, string[] tableViewNames)
		{
			if (m_operationsDisabled)
			{
				throw new DisabledOperationException( null, null, null, OperationEnum.Fill, OperationEnum.Initialization);
			}

			if (recreate)
			{
				DetachDiagramSession();
			}

			// The link state has to be captured before RefreshDiagramSession and Fetch run,
			// because both change Filled. Fetch is then told to load structure only on this first
			// link, and bound controls are attached only then.
			bool  doLink = (this.Filled == false);

			if (doLink)
			{
				this.RefreshDiagramSession();
			}

			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			if (this.m_wappInfoEnabled)
			{
				if (fetchData)
				{
					// The tick is copied before the static field is overwritten, so the check
					// below sees the value from before this call.
					int  cachedTimeToShutdown = s_timeToShutdown;
					// The first fetching fill in the process takes the start tick and stores -1 in
					// its place. That way the tick check runs once per process, and later fills
					// and instances skip it.
					s_timeToShutdown = -1;

					if (cachedTimeToShutdown != -1)
					{
						// Rejects a fill when no start tick was recorded, or when fewer than 10000
						// ms have passed since it was recorded. Environment.TickCount wraps, so
						// the subtraction is done in int on purpose. For example, 25000 - 20000 =
						// 5000 throws, while 35000 - 20000 = 15000 passes.
						if (cachedTimeToShutdown == 0 || Environment.TickCount - cachedTimeToShutdown < 10000)
						{
							throw new LicenseException(this.GetType(), this, MessageStrings.EvaluationModeExceptionMessage);
						}
					}

					ProcessInfo pi = System.Web.ProcessModelInfo.GetCurrentProcessInfo();

					// Age.Minutes is only the minutes part of the TimeSpan, 0 to 59, and not the
					// total minutes. A process that is 1 h 10 min old gives 10, so it passes this
					// check.
					if (pi.Age.Minutes > 30)
					{
						throw new LicenseException(this.GetType(), this, MessageStrings.EvaluationModeWarning);
					}
				}
			}

			if (fetchData)
			{
				// BeforeFill receives the filter by ref so that a handler can replace it. The
				// stored filter and the one passed to Fetch are the filter after the handler has
				// run.
				RaiseBeforeFill(ref filter, tableViewNames);
			}

			m_filter = filter;

			// Fetch is called with fetchData false when the data is to be taken from storage only.
			// In that case the fill events are not raised.
			m_diagram.Fetch(filter, this.Filled == false, fetchData, null, tableViewNames, m_dynamicConnections);

			if (doLink)
			{
				InitDataBinding();
			}

			if (fetchData)
			{
				RaiseAfterFill(filter, tableViewNames);
			}

			// Views run RefreshViews on every path, including the storage-only path, so that views
			// created before the fill get their first view.
			RefreshViews();
		}

		internal void RefreshViews()
		{
			foreach (C1DataView dv in this.m_dataViews)
			{
				if (dv.CurrentView == null)
				{
					dv.RefreshView(true, true);
				}
			}

			m_diagram.RowsetSession.CheckInterValService();

		}

		/// <summary>Removes all rows from all data set tables.</summary>
		[C1Description("C1DataSet.Clear", "Removes all rows from all data set tables.")]
		public void Clear()
		{
			if (this.Filled == false)
			{
				return;
			}

			m_diagram.Clear(null);

			RefreshViews();

		}

		// Update.

		/// <summary>Updates (commits) changed rows to database.</summary>
		[C1Description("C1DataSet.Update", "Updates (commits) changed rows to the database.")]
		public void Update()
		{
			Update(null);
		}
				
		/// <summary>Updates (commits) changed rows to database.</summary>
		/// <param name="tableNames">Array of names of tables or table views to update.</param>
		[C1Description("C1DataSet.Update", "Updates (commits) changed rows to the database.")]
		public virtual void Update(string[] tableNames)
		{
			if (this.m_operationsDisabled)
			{
				throw new DisabledOperationException(null, null, null, OperationEnum.Update, OperationEnum.Initialization);
			}

			if (this.Filled == false)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			DataSetEventStatusEnum  retryFlag = DataSetEventStatusEnum.Continue;
			string                    addMsg = "";
			Exception                exc = null;
			
			// Continue is the starting status, so the loop runs at least once. It repeats only
			// while an UpdateError handler sets Continue again. With no handler, RaiseUpdateError
			// returns ErrorsOccured and the loop ends after one failed attempt.
			while (retryFlag == DataSetEventStatusEnum.Continue)
			{
				// Both values are reset on each attempt, so a retry never reports the message or
				// exception of an earlier try.
				addMsg = "";
				exc = null;

				try
				{
					// SubmitChanges returning true is the only success exit. A false return with
					// no exception still goes to the error handler, with exc left null.
					if (this.m_diagram.SubmitChanges(ref addMsg, tableNames, m_dynamicConnections))
					{
						break;
					}

				}
				catch (Exception saveException)
				{
					addMsg = saveException.Message;
					exc = saveException;
				}

				retryFlag = this.RaiseUpdateError(exc);
			}

			// Skip and any status other than ErrorsOccured leave the method silently, even though
			// the changes were not saved.
			if (retryFlag == DataSetEventStatusEnum.ErrorsOccured)
			{
				// A message from the failed submit or its exception takes priority over the
				// generic UpdateFailed text.
				throw new OperationFailureException(addMsg != "" ? addMsg : MessageStrings.UpdateFailed, exc, OperationEnum.Update);
			}
		}
		
		/// <summary>Commits all the changes made to this data set since it was filled with data or the
		/// <see cref="AcceptChanges">AcceptChanges</see> method was last called.
		/// </summary>
		[C1Description("C1DataSet.AcceptChanges", "Commits all the changes made to the data set since it was filled with data or the last time AcceptChanges or RejectChanges was called.")]
		public void AcceptChanges()
		{
			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			m_diagram.RowsetSession.AcceptChanges();

			m_schemaDef.OnTableChangesAccepted(m_diagram, m_dataSetDef, null);
		}

		/// <summary>Rolls back all changes made to this data set since it was filled with data or the
		/// <see cref="AcceptChanges">AcceptChanges</see> method was last called.
		/// </summary>
		[C1Description("C1DataSet.RejectChanges", "Rolls back all changes made to the data set since it was filled with data or the last time AcceptChanges or RejectChanges was called.")]
		public void RejectChanges()
		{
			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			m_diagram.RowsetSession.RejectChanges();

			m_schemaDef.OnTableChangesRejected(m_diagram, m_dataSetDef, null);
		}

		/// <summary>Gets a value indicating whether the data set has changes, including new rows.</summary>
		[C1Description("C1DataSet.HasChanges", "Gets a value indicating whether the data set has changes, including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.")]
		public bool HasChanges()
		{
			if (m_diagram == null)
			{
				return false;
			}

			return m_diagram.ExposedDataSet.HasChanges();
		}

		/// <summary>Gets a value indicating whether the data set has changes,
		/// including new, deleted, or modified rows, filtered by DataRowState.
		/// </summary>
		/// <param name="rowState">The <see cref="DataRowStateEnum">DataRowState</see> used for filtering.</param>
		[C1Description("C1DataSet.HasChanges", "Gets a value indicating whether the data set has changes, including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.")]
		public bool HasChanges(DataRowStateEnum rowState)
		{
			if (m_diagram == null)
			{
				return false;
			}

			return m_diagram.ExposedDataSet.HasChanges(DataEnumMapper.ToDataRowState(rowState));
		}

		/// <summary>
		/// Sets the execution mode affecting actions invoked while handling another action.
		/// </summary>
		/// <param name="mode">The new execution mode.</param>
		[C1Description("C1DataSet.PushExecutionMode", "Sets the execution mode affecting actions invoked while handling another action.")]
		public void PushExecutionMode(ExecutionModeEnum mode)
		{
			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			EditMode  xlatMode;

			if (mode == ExecutionModeEnum.Immediate)
			{
				xlatMode = EditMode.Immediate;
			}
			else
			{
				xlatMode = EditMode.Deferred;
			}

			m_diagram.RowsetSession.PushExecutionMode(xlatMode);
		}

		/// <summary>Restores the execution mode affecting actions invoked while handling another action.</summary>
		[C1Description("C1DataSet.PopExecutionMode", "Restore the execution mode affecting actions invoked while handling another action.")]
		public void PopExecutionMode()
		{
			m_diagram.RowsetSession.PopExecutionMode();
		}

		/// <summary>Writes XML data from the data set.</summary>
		/// <param name="fileName">File containing the XML data to write.</param>
		[C1Description("C1DataSet.WriteXml", "Writes XML data from the data set.")]
		public void WriteXml(string fileName)
		{
			XmlTextWriter  xmlWriter = new XmlTextWriter(fileName, null);

			try
			{
				xmlWriter.Formatting = Formatting.Indented;
				WriteXml(xmlWriter);
			}
			finally
			{
				xmlWriter.Close();
			}
		}

		/// <summary>Writes XML data from the data set.</summary>
		/// <param name="stream">Stream containing the XML data to write.</param>
		[C1Description("C1DataSet.WriteXml", "Writes XML data from the data set.")]
		public void WriteXml(Stream stream)
		{
			// A null encoding makes XmlTextWriter write UTF-8 without an encoding attribute in the
			// declaration.
			XmlTextWriter  xmlWriter = new XmlTextWriter(stream, null);
			
			xmlWriter.Formatting = Formatting.Indented;
			WriteXml(xmlWriter);
			// Only flushes; the caller's stream stays open. Closing the writer here would also
			// close the stream.
			xmlWriter.Flush();
		}

		/// <summary>Writes XML data from the data set.</summary>
		/// <param name="writer">XmlTextWriter containing the XML data to write.</param>
		[C1Description("C1DataSet.WriteXml", "Writes XML data from the data set.")]
		public void WriteXml(XmlTextWriter writer)
		{
			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			writer.WriteStartDocument();
			writer.WriteStartElement(MessageStrings.DataSetName);

			// The exposed data set is written first and the internal one second, inside one
			// wrapper element. ReadXml reads them back in the same order, so the two orders must
			// stay in step.
			m_diagram.ExposedDataSet.WriteXml(writer, XmlWriteMode.DiffGram);
			m_diagram.InternalDataSet.WriteXml(writer, XmlWriteMode.DiffGram);

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		/// <summary>Reads XML data from file and initializes data set.</summary>
		/// <param name="fileName">File containing the XML data.</param>
		[C1Description("C1DataSet.ReadXml", "Reads XML data into the data set.")]
		public void ReadXml(string fileName)
		{
			FileStream	inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);

			try
			{
				ReadXml(inputFile);
			}
			finally
			{
				inputFile.Close();
			}
		}

		/// <summary>Reads XML data from stream and initializes data set.</summary>
		/// <param name="stream">Stream containing the XML data.</param>
		[C1Description("C1DataSet.ReadXml", "Reads XML data into the data set.")]
		public void ReadXml(Stream stream)
		{
			XmlTextReader  xmlReader = new XmlTextReader(stream);
			// DTD processing is prohibited, so a document that contains a DTD is rejected when it
			// is read.
			xmlReader.DtdProcessing = DtdProcessing.Prohibit;

			ReadXml(xmlReader);
		}

		/// <summary>Reads XML data from XmlReader and initializes data set.</summary>
		/// <param name="reader">XmlReader containing the XML data.</param>
		[C1Description("C1DataSet.ReadXml", "Reads XML data into the data set.")]
		public void ReadXml(XmlReader reader)
		{
			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			// Existing rows are cleared first so that the DiffGram is loaded into empty tables and
			// not merged with stale rows.
			m_diagram.Clear(null);

			// Constraints are turned off while the two DiffGrams load, because rows can arrive
			// before the rows they relate to. The values saved here are restored in the finally
			// block, even if the read fails.
			bool  enforceConstraintsExposed = m_diagram.ExposedDataSet.EnforceConstraints;
			bool  enforceConstraintsInternal = m_diagram.InternalDataSet.EnforceConstraints;

			m_diagram.ExposedDataSet.EnforceConstraints = false;
			m_diagram.InternalDataSet.EnforceConstraints = false;

			try
			{
				reader.MoveToContent();
				// Steps past the wrapper element written by WriteXml, so that the reader is
				// positioned on the first DiffGram.
				reader.ReadStartElement();

				m_diagram.ExposedDataSet.ReadXml(reader, XmlReadMode.DiffGram);
				m_diagram.InternalDataSet.ReadXml(reader, XmlReadMode.DiffGram);
				// The reader is closed even when the caller passed it in. When it came from
				// ReadXml(Stream), this also closes the stream.
				reader.Close();

				// Rebuilds the session's objects from the storage that was just loaded, before the
				// views are refreshed against it.
				m_diagram.RowsetSession.RestoreObjectsFromStorage(false);

				RefreshViews();
			}
			finally
			{
				m_diagram.ExposedDataSet.EnforceConstraints = enforceConstraintsExposed;
				m_diagram.InternalDataSet.EnforceConstraints = enforceConstraintsInternal;
			}

		}

		/// <summary>Begins runtime manual management of data storage.
		/// </summary>
		public void StorageChangeBegin()
		{
			if (m_diagram == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			if (m_changeDataStorage != null)
			{
				throw new InvalidOperationException(MessageStrings.StorageChangeBeginAlreadyCalled);
			}

			// Only one manual storage session may be open at a time. StorageChangeEnd clears this
			// field so that Begin can be called again.
			m_changeDataStorage = new RowsetFiller(m_diagram);
		}

		/// <summary>Notifies about change of one or more table views.
		/// </summary>
		public void StorageChanged()
		{
			StorageChanged(false);
		}

		/// <summary>Notifies about change of one or more table views,
		/// and optionally clears all rows in table views.
		/// </summary>
		/// <param name="clearTableViews">True to clear all rows in table views.</param>
		public void StorageChanged(bool clearTableViews)
		{
			if (m_changeDataStorage == null)
			{
				throw new InvalidOperationException(MessageStrings.StorageChangeBeginNotCalled);
			}

			m_changeDataStorage.BeginFill(clearTableViews);
		}

		/// <summary>Gets rows in table view evaluated with default table view definitions.
		/// </summary>
		/// <param name="tableViewName">Name of table view.</param>
		/// <returns>Collection of DataRow objects.</returns>
		public ArrayList GetDefaultTableViewRows(string tableViewName)
		{
			if (m_changeDataStorage == null)
			{
				throw new InvalidOperationException(MessageStrings.StorageChangeBeginNotCalled);
			}

			return m_changeDataStorage.GetRows(tableViewName);
		}

		/// <summary>Sets results of fetching data, managed by code, in specific table view.
		/// </summary>
		/// <param name="tableViewName">Name of table view.</param>
		/// <param name="tableRows">Rows of table that match fill condition.</param>
		/// <param name="fillSort">Sort order of rows related to fetching data.</param>
		public void SetTableViewRows(string tableViewName, ICollection tableRows, string fillSort)
		{
			if (m_changeDataStorage == null)
			{
				throw new InvalidOperationException(MessageStrings.StorageChangeBeginNotCalled);
			}

			m_changeDataStorage.SetRows(tableViewName, tableRows, fillSort);
		}

		/// <summary>Ends runtime manual management of data storage.
		/// </summary>
		public void StorageChangeEnd()
		{
			if (m_changeDataStorage == null)
			{
				throw new InvalidOperationException(MessageStrings.StorageChangeBeginNotCalled);
			}

			// The field is cleared only after EndFill returns. If EndFill throws, the session
			// stays open and Begin will refuse to start a new one.
			m_changeDataStorage.EndFill();

			m_changeDataStorage = null;
		}

		// Internal methods.

		/// <summary>Detaches the current diagram session from the data set.</summary>
		protected internal void DetachDiagramSession()
		{
			if (m_diagram == null)
			{
				return;
			}

			if (m_schemaDef != null)
			{
				// The session is returned to the schema's pool, and its back-reference is then cut
				// so that the pooled session no longer points at this data set.
				m_schemaDef.ObjectPool.ReturnDiagramSessionToPool(m_diagram);
			}

			m_diagram.DataSet = null;
			m_diagram = null;
		}

		/// <summary>Loads the schema and fills the data set if required.</summary>
		protected internal virtual void RefreshStructure()
		{
			// first determine schema component

			EnsureSchema();

			// try to initialize as late as possible

			TryAutoFill(false);
		}

		/// <summary>Creates a diagram session.
		/// </summary>
		/// <returns>The new diagram session.</returns>
		protected virtual DiagramSession GetDiagramSession()
		{
			DataSetDef  dataSetDef = m_schemaDef.Schema.DataSetDefs[m_dataSetDef];
			return new DiagramSession(this, m_schemaDef, dataSetDef);
		}

		protected virtual object GetSchemaContainer(Type schemaClass)
		{
			return null;
		}

		protected virtual bool SaveSchemaContainer(object schemaContainer)
		{
			return false;
		}

		protected internal virtual bool IsMemoryResident(TableView tableView)
		{
			return false;
		}

		protected void SetSchema(Schema schema)
		{
			if (m_schemaDef == null)
			{
				return;
			}

			if (m_schemaDef.Schema == schema)
			{
				return;
			}
			
			// The schema is replaced and then the current session is dropped, so the next fill
			// builds a session from the new schema.
			m_schemaDef.SetSchema(schema);
			DetachDiagramSession();
		}

		internal void TryAutoFill(bool initIsMandatory)
		{
			if (this.Filled)
			{
				return;
			}

			if (this.InDesignMode)
			{
				return;
			}

			if (m_operationsDisabled)
			{
				return;
			}

			if (this.m_schemaDef == null)
			{
				EnsureSchema();
			}

			if (this.m_schemaDef == null)
			{
				return;
			}

			FilterConditions  dummyFilter = new FilterConditions();

			try
			{
				// Auto-fill always recreates the session. It fetches data only when FillOnRequest
				// is set; otherwise it exposes storage without raising fill events.
				FillInternal(dummyFilter, true, m_fillOnRequest, null);
				m_refreshAttempted = false;
			}
			catch (Exception ex)
			{
				DataSetEventStatusEnum  status = DataSetEventStatusEnum.Continue;

				// Status rules: a mandatory init always escalates to an exception. A repeat
				// failure after an earlier attempt is skipped silently. A first optional failure
				// shows a message box and marks the attempt.
				if (initIsMandatory)
				{
					status = DataSetEventStatusEnum.ErrorsOccured;
				}
				else if (m_refreshAttempted)
				{
					status = DataSetEventStatusEnum.Skip;
				}

				status = this.RaiseError(status, ex);

				// The flag is set only on a first optional failure, so a second consecutive
				// failure is skipped rather than shown again. A successful fill resets it.
				if (initIsMandatory == false && status == DataSetEventStatusEnum.Continue)
				{
					m_refreshAttempted = true;
				}
			}
		}

		/// <summary>Recreates the diagram session from the schema.</summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void RefreshDiagramSession()
		{
			DetachDiagramSession();

			EnsureSchema();

			if (m_schemaDef == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			// A session is created only when DataSetDef names a data set that exists in the
			// schema.
			if (m_schemaDef.Schema.DataSetDefs.IndexOf(m_dataSetDef) == -1)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			m_diagram = GetDiagramSession();
		}

		internal RemoteDataService GetRemoteService()
		{
			if (m_serviceClassName == "")
			{
				try
				{
					Type  schemaClass = Type.GetType(this.SchemaClassFullName);
					Assembly  schemaClassAssembly = Assembly.GetAssembly(schemaClass);
					object[]  attrs = schemaClassAssembly.GetCustomAttributes(typeof(RemoteServiceClassAttribute), false);

					if (attrs.Length > 0)
					{
						m_serviceClassName = ( (RemoteServiceClassAttribute) attrs[0]).RemoteServiceClass.FullName;
					}
				}
				catch
				{
				}
			}

			// Qualifies a bare class name with the data library so that Type.GetType can find it
			// outside the calling assembly. For example, "Svc" becomes "Svc, MyLib". The result is
			// kept in the field, so this happens only once.
			if (m_serviceClassName != "" && m_serviceClassName.IndexOf(',') == -1 && m_dataLibraryName != "")
			{
				m_serviceClassName += ", " + m_dataLibraryName;
			}

			Type  remoteServiceClass = (m_serviceClassName == "") ? null : Type.GetType(m_serviceClassName);

			if (remoteServiceClass == null)
			{
				throw new RemotingException(MessageStrings.ServiceClassNotFound);
			}

			if (remoteServiceClass.IsSubclassOf(typeof(RemoteDataService)) == false)
			{
				throw new RemotingException(MessageStrings.ServiceClassNotFound);
			}

			// A local service instance is created once, to configure the channel, unless the type
			// is already registered as a well-known client type.
			if (m_remoteDataService == null && RemotingConfiguration.IsWellKnownClientType(remoteServiceClass) == null)
			{
				m_remoteDataService = (RemoteDataService) Activator.CreateInstance(remoteServiceClass);
				m_remoteDataService.ConfigureChannel();
			}

			// Activator.GetObject returns a proxy for the URL without contacting the server.
			RemoteDataService remoteDataService = (RemoteDataService) Activator.GetObject(remoteServiceClass, m_dataLibraryUrl);

			if (m_credentials != null)
			{
				IDictionary sink = System.Runtime.Remoting.Channels.ChannelServices.GetChannelSinkProperties(remoteDataService);

				sink["username"] = m_credentials.UserName;
				sink["password"] = m_credentials.Password;
				sink["domain"] = m_credentials.Domain;
			}

			// Without a local instance (a registered well-known client type) there is none to call.
			if (m_remoteDataService != null)
			{
				m_remoteDataService.ConfigureProxy(remoteDataService);
			}

			return remoteDataService;
		}

		internal void RegisterTableSource(BaseDataTableSource dataBoundControl)
		{
			if (m_dataBoundControls.IndexOf(dataBoundControl) == -1)
			{
				m_dataBoundControls.Add(dataBoundControl);
			}
		}

		internal void UnregisterTableSource(BaseDataTableSource dataBoundControl)
		{
			if (m_dataBoundControls.IndexOf(dataBoundControl) != -1)
			{
				m_dataBoundControls.Remove(dataBoundControl);
			}

			if (m_disposed)
			{
				if (m_dataBoundControls.Count == 0 && m_dataViews.Count == 0)
				{
					FinalizeDataSet();
				}
			}
		}

		internal void RegisterView(C1DataView dataView)
		{
			if (m_dataViews.IndexOf(dataView) == -1)
			{
				m_dataViews.Add(dataView);
			}
		}

		internal void UnregisterView(C1DataView dataView)
		{
			if (m_dataViews.IndexOf(dataView) != -1)
			{
				m_dataViews.Remove(dataView);
			}

			if (m_disposed)
			{
				if (m_dataBoundControls.Count == 0 && m_dataViews.Count == 0)
				{
					FinalizeDataSet();
				}
			}

		}

		internal C1DataView FindDefaultView(TableView tableView)
		{
			foreach (C1DataView dataView in m_dataViews)
			{
				if (dataView.IsDefault && dataView.TableView == tableView)
				{
					return dataView;
				}
			}

			return null;
		}

		internal C1DataTable FindTable(string tableViewName)
		{
			if (this.Filled == false)
			{
				RefreshDiagramSession();
			}

			TableView    td = this.FindTableView(tableViewName);

			if (td == null)
			{
				return null;
			}

			// A table view can exist in the schema without a rowset, in which case null is
			// returned.
			BaseRowset rowset = m_diagram.FindTableViewRowset(td);

			C1DataTable  nt = null;
			if (rowset != null)
			{
				nt = rowset.Table;
			}

			return nt;
		}

		internal C1DataTable FindSimpleTable(string tableName)
		{
			if (this.Filled == false)
			{
				RefreshDiagramSession();
			}

			if (m_diagram == null)
			{
				return null;
			}

			if (m_diagram.Schema.Tables.IndexOf(tableName) == -1)
			{
				return null;
			}

			Table  table = m_diagram.Schema.Tables[tableName];
			// Only SimpleTable entries qualify; any other kind of table yields null.
			if ((table is SimpleTable) == false)
			{
				return null;
			}

			BaseRowset rowset = m_diagram.FindTableRowset(table);

			C1DataTable  nt = null;
			if (rowset != null)
			{
				nt = rowset.Table;
			}

			return nt;
		}

		internal TableView FindTableView(string tableViewName)
		{
			Diagram  d = this.Diagram;
			if (d != null)
			{
				if (d.TableViews.IndexOf(tableViewName) != -1)
				{
					return d.TableViews[tableViewName];
				}
			}

			return null;
		}

		internal static C1SchemaDef LoadSchemaDefinition(Type schemaClass, bool suppressExceptions, C1DataSet ds)
		{
			object  schemaClassObj = null;

			// The cache lookup and the schema container creation run under one type-wide lock, so
			// concurrent data sets create at most one container per schema class.
			lock (typeof (C1DataSet))
			{
				// Design-time loads never read from the cache and never store in it, so schema
				// edits in the designer are picked up on every load.
				if (ds == null || ds.InDesignMode == false)
				{
					if (ds != null)
					{
						schemaClassObj = ds.GetSchemaContainer(schemaClass);
					}

					if (schemaClassObj == null)
					{
						schemaClassObj = s_schemaContainers[schemaClass.FullName];
					}
				}

				if (schemaClassObj == null)
				{
					try
					{
						schemaClassObj = Activator.CreateInstance(schemaClass);

						if (ds == null || ds.InDesignMode == false)
						{
							// A container is cached in the static dictionary only when no subclass
							// override has stored it. Add would throw on a duplicate name, but the
							// lookup above prevents that while the lock is held.
							if (ds == null || ds.SaveSchemaContainer(schemaClassObj) == false)
							{
								s_schemaContainers.Add(schemaClass.FullName, schemaClassObj);
							}
						}
					}
					catch (Exception ex)
					{
						if (suppressExceptions)
						{
							return null;
						}

						// The inner exception of a reflection invocation failure is rethrown, so
						// callers see the constructor's own error. Rethrowing with throw ex resets
						// the stack trace.
						if (ex is TargetInvocationException)
						{
							throw (ex.InnerException);
						}

						throw (ex);
					}
				}
			}

			C1SchemaDef    schemaDef = null;

			// try find field

			FieldInfo[]  fieldInfos = schemaClass.GetFields();

			// Public fields are searched first, and only then public properties. The first member
			// of exact type C1SchemaDef wins; derived types do not match.
			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				if (fieldInfo.FieldType == typeof(C1SchemaDef))
				{
					schemaDef = (C1SchemaDef) fieldInfo.GetValue(schemaClassObj);
					break;
				}
			}

			// then try find property

			if (schemaDef == null)
			{
				PropertyInfo[]  propertyInfos = schemaClass.GetProperties();

				foreach (PropertyInfo propertyInfo in propertyInfos)
				{
					if (propertyInfo.PropertyType == typeof(C1SchemaDef))
					{
						schemaDef = (C1SchemaDef) propertyInfo.GetValue(schemaClassObj, null);
						break;
					}
				}
			}

			if (schemaDef != null && ds != null)
			{
				// The runtime level depends on the host: a web page takes priority, then two-tier
				// (no service class and no URL), otherwise three-tier.
				if (ds.m_webPage != null)
				{
					schemaDef.RunsAtOverride = RunsAtEnum.WebForms;
				}
				else if (ds.IsTwoTierClient)
				{
					schemaDef.RunsAtOverride = RunsAtEnum.TwoTierClient;
				}
				else				
				{
					schemaDef.RunsAtOverride = RunsAtEnum.ThreeTierClient;
				}

				if (ds.InDesignMode)
				{
					schemaDef.RuntimeOverDesignTime = true;
				}
			}

			return schemaDef;
		}

		internal void ResetSchemaDef()
		{
			m_schemaDef = null;

			EnsureSchema();
		}

		internal void ResetSchema(bool inDesignMode)
		{
			m_schemaDef = null;

			LoadSchema(inDesignMode);
		}

		internal void EnsureSchema()
		{
			LoadSchema(InDesignMode);
		}

		internal void LoadSchema(bool inDesignMode)
		{
			if (m_schemaDef != null)
			{
				return;
			}

			if (m_operationsDisabled)
			{
				return;
			}

			if (m_assignedSchemaDef != null)
			{
				SchemaDefComp = m_assignedSchemaDef;
				return;
			}

			if (m_dataLibraryName == "")
			{
				return;
			}

			Type  schemaType = null;

			if (InDesignMode)
			{
				if (Site == null)
				{
					return;
				}

				// At design time the schema assembly is resolved through the designer's type
				// service, not through Type.GetType, so that the project's current build is used.
				ITypeResolutionService  typeResService = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;

				if (typeResService == null)
				{
					return;
				}

				AssemblyName  schemaClassAssemblyName = new AssemblyName();
				schemaClassAssemblyName.Name = m_dataLibraryName;

				Assembly  schemaClassAssemblyFromTypeResService = typeResService.GetAssembly(schemaClassAssemblyName, false);

				if (schemaClassAssemblyFromTypeResService == null)
				{
					return;
				}

				object[]  attrs = schemaClassAssemblyFromTypeResService.GetCustomAttributes(typeof(SchemaClassAttribute), false);

				if (attrs.Length > 0)
				{
					schemaType = ( (SchemaClassAttribute) attrs[0]).SchemaClass;
					m_schemaClassName = schemaType.FullName;
				}
			}
			else
			{
				schemaType = Type.GetType(this.SchemaClassFullName);
			}

			if (schemaType != null)
			{
				SchemaDefComp = LoadSchemaDefinition(schemaType, inDesignMode, this);
			}
		}

		internal bool TryResetOnDesignChange()
		{
			// Resets only in design mode, and only when the global design stamp has changed since
			// this instance last saw it.
			if (m_designTicksCache == DesignModeStamp || InDesignMode == false)
			{
				return false;
			}

			m_designTicksCache = DesignModeStamp;

			ResetSchemaDef();

			return true;
		}

		internal void AdjustSuspend(bool increase)
		{
			if (increase)
			{
				// Increments and decrements must be paired. A positive value suppresses the
				// handling of binding-context changes.
				m_listChanged ++;
			}
			else
			{
				m_listChanged --;
			}
		}

		/// <summary>Returns the assembly that created the data set.</summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual Assembly GetCallingAssembly()
		{
			return m_callingAssembly;
		}

		// Public interface.

		/// <summary>Gets a value indicating whether the list is a collection of lists.</summary>
		[Browsable(false)]
		public bool ContainsListCollection
		{
			get
			{
				return true;
			} 
		}

		/// <summary>Returns the list of data members of the data set.</summary>
		public IList GetList()
		{
			TryResetOnDesignChange();

			this.RefreshStructure();

			return (this.m_dataSetList);
		}

		/// <summary>Starts the initialization process.</summary>
		public void BeginInit()
		{
			m_beginInit = true;
		}
		/// <summary>Ends the initialization process.</summary>
		public void EndInit()
		{
			m_beginInit = false;
			// EndInit always re-enables operations, whatever disabled them.
			m_operationsDisabled = false;
		}

		/// <summary>Fired before the data set fills with data.</summary>
		[C1Description("C1DataSet.BeforeFill", "Fired before the data set fills with data."), C1Category("Fill")] public event FillEventHandler  BeforeFill;
		/// <summary>Fired after the data set is filled with data.</summary>
		[C1Description("C1DataSet.AfterFill", "Fired after the data set is filled with data."), C1Category("Fill")] public event FillEventHandler  AfterFill;

        /// <summary>Fired when one of the data set data members changes current row position.</summary>
		[C1Description("C1DataSet.PositionChanged", "Fired when one of the data set data members changes current row position."), C1Category("Misc")] public event PositionChangeEventHandler  PositionChanged;

		/// <summary>Indicates an error occurred committing changes to the database.</summary>
		[C1Category("ErrorHandling")] [C1Description("C1DataSet.UpdateError", "Fired when an error occurs commiting changes to the database.")] public event DataSetEventHandler  UpdateError;
		/// <summary>Indicates an error occurred.</summary>
		[C1Description("C1DataSet.Error", "Fired when an error occurs."), C1Category("ErrorHandling")] public event DataSetEventHandler  Error;

		internal void RaiseBeforeFill(ref FilterConditions filter, string[] tableViewNames)
		{
			if (this.BeforeFill != null)
			{
				FillEventArgs arg = new FillEventArgs(this, filter, tableViewNames);
				this.BeforeFill(this, arg);
			}
		}

		internal void RaiseAfterFill(FilterConditions filter, string[] tableViewNames)
		{
			if (this.AfterFill != null)
			{
				FillEventArgs arg = new FillEventArgs(this, filter, tableViewNames);
				this.AfterFill(this, arg);
			}
		}

		internal DataSetEventStatusEnum RaiseUpdateError(Exception ex)
		{
			if (this.UpdateError != null)
			{
				DataSetEventArgs ea = new DataSetEventArgs(this, DataSetEventStatusEnum.ErrorsOccured, ex);
				this.UpdateError(this, ea);
				return ea.Status;
			}
			else
			{
				return DataSetEventStatusEnum.ErrorsOccured;
			}
		}

		internal DataSetEventStatusEnum RaiseError(DataSetEventStatusEnum status, Exception ex)
		{
			// At design time the error is always rethrown, so events and message boxes are
			// bypassed.
			if (InDesignMode)
			{
				throw ex;
			}

			// With no entry assembly, for example when hosted by ASP.NET or another unmanaged
			// host, a message box is not an option, so the status is forced to ErrorsOccured
			// before the handler runs.
			if (System.Reflection.Assembly.GetEntryAssembly() == null)
			{
				status = DataSetEventStatusEnum.ErrorsOccured;
			}

			if (this.Error != null)
			{
				DataSetEventArgs ea = new DataSetEventArgs(this, status, ex);

				try
				{
					this.Error(this, ea);
					ex = ea.Error;
					status = ea.Status;
				}
				catch (Exception andEx)
				{
					ex = andEx;
					status = DataSetEventStatusEnum.ErrorsOccured;
				}
			}

			switch (status)
			{
			case DataSetEventStatusEnum.Continue:
				string s = ex != null && ex.Message != "" ? ex.Message : MessageStrings.ErrorsOccurred;
				// Continue shows the error to the user and lets the caller go on.
				// ServiceNotification lets the box appear with no owner window.
				MessageBox.Show((IWin32Window) null, s, MessageStrings.DataObjectsErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				break;
			case DataSetEventStatusEnum.ErrorsOccured:
				if (ex == null)
				{
					throw (new C1DataException(MessageStrings.ErrorsOccurred));
				}
				else
				{
					throw ex;
				}
			}

			return status;
		}

		internal void RaisePositionChanged(CurrencyManager sender, string dataMember, int position)
		{
			if (PositionChanged != null)
			{
				PositionChangeEventArgs ea = new PositionChangeEventArgs(position, sender, dataMember);
				PositionChanged(sender, ea);
			}
		}

		private void InitDataBinding()
		{
			C1DataTable  dataTable;

			foreach (BaseDataTableSource dataSource in m_dataBoundControls)
			{
				dataTable = FindTable(dataSource.DiagramEntityName);

				if (dataTable != null)
				{
					dataTable.AddSource(dataSource);
					dataSource.SetDataView(dataTable.Rowset.Rows);
				}
			}
		}


		/// <summary>Rebuilds the binding trackers when the binding context changes.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">Contains event information.</param>
		protected override void OnBindingContextChanged(object sender, EventArgs e)
		{
			// A nonzero counter means a binding change is already being handled. Because the
			// BindingContext read below is wrapped in an increment, any nested event it raises
			// comes back here and returns.
			if (m_listChanged > 0 || InDesignMode)
			{
				return;
			}

			if (this.m_dataBindingContext != null)
			{
				foreach (TableViewBindingTracker tracker in this.m_dataBindingContext)
				{
					tracker.Detach();
				}

				this.m_dataBindingContext.Clear();
			}

			BindingContext  bindingContext = null;

			m_listChanged ++;
			try
			{
				bindingContext = this.BindingContext;
			}
			finally
			{
				m_listChanged --;
			}

			if (bindingContext != null)
			{
				InitBindingContext(bindingContext, null, "");
			}
		}

		private void InitBindingContext(BindingContext bc, PropertyDescriptor[] listAccessors, string tableViewName)
		{
			string                childListName = "";
			CurrencyManager csm;

			if (tableViewName != "")
			{
				childListName = m_dataSetList.GetListName(listAccessors);

				// The currency manager is keyed by the owner when there is one, so trackers match
				// the managers that bound controls on the owner use.
				csm = bc[(m_owner == null ? (object) this : (object) m_owner), childListName] as CurrencyManager;

				new TableViewBindingTracker(this, csm, childListName, tableViewName, ref m_dataBindingContext);
			}

			PropertyDescriptorCollection  layoutProperties = m_dataSetList.GetItemProperties(listAccessors);
			TableViewPropertyDescriptor  nf;
			RelationPropertyDescriptor  rel;

			foreach (PropertyDescriptor propertyDescriptor in layoutProperties)
			{
				// Recurses into every list-valued property: table views and relations. The path of
				// accessors grows by one per level. For example, an accessor array of length 2
				// becomes 3 for the child.
				if (typeof(IBindingList).IsAssignableFrom(propertyDescriptor.PropertyType))
				{
					nf = propertyDescriptor as TableViewPropertyDescriptor;

					if (nf != null)
					{
						tableViewName = nf.TableView.Name;
					}
					else
					{
						rel = propertyDescriptor as RelationPropertyDescriptor;

						if (rel != null)
						{
							tableViewName = rel.Relation.Child.Name;
						}
					}

					PropertyDescriptor[]  nextListAccessors = new PropertyDescriptor[(listAccessors == null ? 1 : listAccessors.Length + 1)];

					if (listAccessors != null)
					{
						listAccessors.CopyTo(nextListAccessors, 0);
					}

					nextListAccessors[nextListAccessors.Length - 1] = propertyDescriptor;

					InitBindingContext(bc, nextListAccessors, tableViewName);
				}
			}
		}
		// Properties.

		/// <summary>
		/// Gets or sets the name of the data set in the schema.
		/// </summary>
		[C1Description("C1DataSet.DataSetDef", "Gets or sets the name of the data set in the schema.")]
		[Editor("C1.Data.Design.DiagramNameEditor, C1.Data.Design", typeof(UITypeEditor))]
		[C1Category("Schema")]
		public string DataSetDef
		{
			get
			{
				return m_dataSetDef;
			}

			set
			{
				m_dataSetDef = value;
			}
		}

		/// <summary>Gets or sets a value indicating whether the data set will be automatically filled with data when a data bound
		/// control requests data from it.
		/// </summary>
		[C1Category("Fill"), C1Description("C1DataSet.FillOnRequest", "Gets or sets a value indicating whether the data set will be automatically filled with data when a data bound control requests data from it.")] [DefaultValue(true)]
		public bool FillOnRequest
		{
			get
			{
				return m_fillOnRequest;
			}

			set
			{
				m_fillOnRequest = value;
			}
		}

		/// <summary>Gets a value indicating whether the data set is filled with data.</summary>
		[Browsable(false), C1Description("C1DataSet.Filled", "Gets a value indicating whether the data set is filled with data."), C1Category("Fill")]
		public bool Filled
		{
			get
			{
				if (m_diagram == null)
				{
					return false;
				}

				return m_diagram.HasLoaded;
			}
		}

		/// <summary>Gets the diagram of the data set in the schema.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
		public Diagram Diagram
		{
			get
			{
				if (m_schemaDef != null && m_schemaDef.Schema != null && m_schemaDef.Schema.DataSetDefs.IndexOf(m_dataSetDef) != -1)
				{
					return m_schemaDef.Schema.DataSetDefs[m_dataSetDef];
				}

				return null;
			}
		}

		/// <summary>Gets or sets the name of the class containing the schema.</summary>
		[Browsable(false)]
		public string SchemaClassName
		{
			get
			{
				if (m_schemaClassName == "" && InDesignMode)
				{
					EnsureSchema();
				}

				return m_schemaClassName;
			}

			set
			{
				m_schemaClassName = value;
			}
		}

		/// <summary>Gets or sets the name of the data library containing the schema.</summary>
		[C1Description("C1DataSet.DataLibrary", "Gets or sets the name of the data library containing the schema."), C1Category("Schema")]
		public string DataLibrary
		{
			get
			{
				return m_dataLibraryName;
			}

			set
			{
				m_dataLibraryName = value;

				if (this.InDesignMode && m_operationsDisabled == false)
				{
					this.ResetSchemaDef();
				}
			}
		}

		/// <summary>Gets the name of the remote service class.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public string ServiceClassName
		{
			get
			{
				return m_serviceClassName;
			}
		}

		/// <summary>In a 3-tier client application, this property gets or sets the URL of the data library located on the server.</summary>
		[RecommendedAsConfigurable(true)] [C1Description("C1DataSet.DataLibraryUrl", "In a 3-tier client application, this property gets or sets the URL of the data library located on the server."), C1Category("Schema")]
		public string DataLibraryUrl
		{
			get
			{
				return m_dataLibraryUrl;
			}

			set
			{
				m_dataLibraryUrl = value;
			}

		}

		/// <summary>Gets or sets the C1SchemaDef component hosting the schema on which the data set is based.</summary>
		[C1Description("C1DataSet.SchemaDef", "Returns or sets the C1SchemaDef component hosting the schema on which the data set is based."), C1Category("Schema")]
		public C1SchemaDef SchemaDef
		{
			get
			{
				return m_assignedSchemaDef;
			}
			
			set
			{
				m_assignedSchemaDef = value;

				if (m_assignedSchemaDef != null)
				{
					// An assigned schema component takes effect at once and is used by LoadSchema
					// from then on.
					this.SchemaDefComp = m_assignedSchemaDef;
				}

				if (this.InDesignMode && m_operationsDisabled == false)
				{
					this.ResetSchemaDef();
				}
			}
		}

		/// <summary>Returns the Schema object representing the schema on which the data set is based.</summary>
		[C1Category("Schema"), C1Description("C1DataSet.Schema", "Returns the Schema object representing the schema on which the data set is based."), Browsable(false)]
		public Schema Schema
		{
			get
			{
				if (m_schemaDef == null && InDesignMode == false)
				{
					RefreshStructure();
				}

				if (m_schemaDef == null)
				{
					return null;
				}

				return m_schemaDef.Schema;
			}
		}

		/// <summary>Returns the collection of tables in the data set.</summary>
		[Browsable(false), C1Description("C1DataSet.Tables", "Returns the collection of tables in the data set."), C1Category("Data")]
		public C1DataTableCollection Tables
		{
			get
			{
				// Tables and TableViews return null between BeginInit and EndInit, so callers must
				// expect null during initialization.
				if (m_beginInit)
				{
					return null;
				}

				return this.m_tables;
			}
		}

		/// <summary>Returns the collection of table views in the data set.</summary>
		[C1Description("C1DataSet.TableViews", "Returns the collection of table views in the data set."), C1Category("Data"), Browsable(false)]
		public C1DataTableCollection TableViews
		{
			get
			{
				if (m_beginInit)
				{
					return null;
				}

				return this.m_tableViews;
			}
		}

		/// <summary>Represents a collection of data sources for each table and table view.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public System.Data.DataSet StorageDataSet
		{
			get
			{
				if(this.m_diagram == null)
				{
					return null;
				}
				return this.m_diagram.ExposedDataSet;
			}
		}

		/// <summary>Gets a value indicating whether actions in handling a business logic event are deferred or performed immediately.</summary>
		[C1Category("Misc"), C1Description("C1DataSet.ExecutionMode", "Gets or sets a value indicating whether actions in handling a business logic event are deferred or performed immediately."), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExecutionModeEnum ExecutionMode
		{
			get
			{
				if (m_diagram == null)
				{
					return ExecutionModeEnum.Immediate;
				}

				EditMode mode = m_diagram.RowsetSession.CurrentExecutionMode;

				if (mode == EditMode.Immediate)
				{
					return ExecutionModeEnum.Immediate;
				}

				return ExecutionModeEnum.Deferred;
			}
		}

		/// <summary>Gets or sets a value indicating whether relation constraints must be satisfied while modifying the data set.</summary>
		[C1Category("Misc"), DefaultValue(true), C1Description("C1DataSet.EnforceConstraints", "Gets or sets a value indicating whether relation constraints must be satisfied while modifying the data set.")]
		public bool EnforceConstraints
		{
			get
			{
				if (m_diagram == null)
				{
					return m_enforceConstraints;
				}
				else
				{
					return m_diagram.RowsetSession.EnforceConstraints;
				}
			}

			set
			{
				// The value is kept here as well, so that it survives a session that does not yet
				// exist and is the value returned while no session is attached.
				m_enforceConstraints = value;
				if (m_diagram != null)
				{
					m_diagram.RowsetSession.EnforceConstraints = value;
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether firing AfterChanges event is deferred.</summary>
		[Browsable(false), C1Category("Misc"), C1Description("C1DataSet.ChangeInProgress", "Gets or sets a value indicating whether firing AfterChanges event is deferred."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ChangeInProgress
		{
			get
			{
				return m_diagram != null && m_diagram.RowsetSession.ChangeInProgress;
			}

			set
			{
				if (m_diagram != null)
				{
					m_diagram.RowsetSession.ChangeInProgress = value;
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether data bound controls must be notified of changes in the data set.</summary>
		[C1Category("Misc"), Browsable(false), C1Description("C1DataSet.SuppressNotifications", "Gets or sets a value indicating whether data bound controls must be notified of changes in the data set."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SuppressNotifications
		{
			get
			{
				return m_diagram != null && m_diagram.RowsetSession.SuppressNotifications;
			}
			
			set
			{
				if (m_diagram != null)
				{
					m_diagram.RowsetSession.SuppressNotifications = value;
				}
			}
		}

		/// <summary>Flags affecting the way change notifications are sent to data bound controls.</summary>
		[C1Description("C1DataSet.NotificationModeFlags", "Flags affecting the way change notifications are sent to data bound controls."),
		DefaultValue(ListChangedFlags.None), C1Category("Misc")]
		public ListChangedFlags NotificationModeFlags
		{
			get
			{
				if (m_diagram == null)
				{
					return m_notificationModeFlags;
				}
				else
				{
					return m_diagram.RowsetSession.NotificationMode;
				}
			}

			set
			{
				// The new flags are stored only when the validator accepts the change against the
				// current value. Otherwise the set is silently ignored.
				if (m_notificationModeFlagsUpdateValidator.IsChange(
					m_notificationModeFlags, value))
				{
					m_notificationModeFlags = value;

					if (m_diagram != null)
					{
						m_diagram.RowsetSession.NotificationMode = value;
					}
				}
			}
		}

		internal ListChangedFlags		CurrentNotificationFlags
		{
			get
			{
				return m_notificationModeFlags;
			}
		}

        /// <summary>Determines the locale information used in string comparisons within the data set.</summary>
		[C1Description("C1DataSet.Locale", "Determines the locale information used in string comparisons within the data set."), C1Category("Misc")]
		public CultureInfo Locale
		{
			get
			{
				return this.m_locale;
			}

			set
			{
				this.m_locale = value;
			}
		}

		/// <summary>Determines whether string comparisons within the data set are case-sensitive.</summary>
		[C1Description("C1DataSet.CaseSensitive", "Determines whether string comparisons within the data set are case-sensitive."), C1Category("Misc"), DefaultValue(true)]
		public bool CaseSensitive
		{
			get
			{
				return (this.m_caseSensitive);
			}

			set
			{
				this.m_caseSensitive = value;
				foreach (C1DataTable dt in m_tables)
				{
					dt.CaseSensitive = value;
				}
				foreach (C1DataTable dt in m_tableViews)
				{
					dt.CaseSensitive = value;
				}
			}
		}

		/// <summary>
		/// Gets a collection of custom user information associated with the data set.
		/// </summary>
		[Browsable(false), C1Category("Misc"), C1Description("C1DataSet.ExtendedProperties", "Gets a collection of custom user information associated with the data set.")]
		public PropertyCollection ExtendedProperties
		{
			get
			{
				return (this.m_extendedProperties);
			}
		}

		/// <summary>Gets a value indicating whether there are errors in any of the rows in any of the tables of this data set.</summary>
		[C1Category("Data"), C1Description("C1DataSet.HasErrors", "Gets a value indicating whether there are errors in any of the rows in any of the tables of this data set."), Browsable(false)]
		public bool HasErrors
		{
			get
			{
				foreach (C1DataTable dt in m_tables)
				{
					if (dt.HasErrors)
					{
						return true;
					}
				}

				foreach (C1DataTable dt in m_tableViews)
				{
					if (dt.HasErrors)
					{
						return true;
					}
				}

				return false;
			}
		}


		/// <summary>Gets a collection of Connection objects used at run time as substitutes for schema connections.</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), C1Category("Misc"), C1Description("C1DataSet.DynamicConnections", "Gets a collection of Connection objects used at run time as substitutes for schema connections.")]
		public ConnectionCollection DynamicConnections
		{
			get
			{
				return m_dynamicConnections;
			}
		}



		/// <summary>Gets or sets username, password and domain used to communicate with the server.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), C1Category("Misc"), C1Description("C1DataSet.Credentials", "Gets or sets username, password and domain used to communicate with the server.")]
		public NetworkCredential Credentials
		{
			get
			{
				return m_credentials;
			}

			set
			{
				m_credentials = value;
			}
		}

		/// <summary>Gets or sets the diagram session used by the data set.</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DiagramSession DiagramSession
		{
			get
			{
				return m_diagram;
			}
			set
			{
				// The old session is detached, so it goes back to the pool, before it is replaced.
				// Assigning the same session again leaves it attached.
				if (value != m_diagram)
				{
					DetachDiagramSession();
				}

				m_diagram = value;
			}

		}

		internal string SchemaClassFullName
		{
			get
			{
				// A name without a comma is treated as unqualified and gets the library appended.
				// For example, "S" and "Lib" give "S,Lib".
				if (m_schemaClassName.IndexOf(',') == -1 && m_dataLibraryName != "")
				{
					return (m_schemaClassName + "," + m_dataLibraryName);
				}
				else
				{
					return m_schemaClassName;
				}
			}
		}

		internal bool IsTwoTierClient
		{
			get
			{
				return m_serviceClassName == "" && m_dataLibraryUrl == "";
			}
		}
		// Properties (Protected)

		/// <summary>Gets a value indicating whether the data set or its owner is in design mode.</summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public bool InDesignMode
		{
			get
			{
				if (this.DesignMode)
				{
					return true;
				}

				// Design mode is also inherited from the binding control's site and from the
				// owner's site, so data sets created at runtime inside a designer behave as
				// design-time.
				if (this.BindingContextCtrl != null && ( (IComponent) this.BindingContextCtrl).Site != null && ( (IComponent) this.BindingContextCtrl).Site.DesignMode)
				{
					return true;
				}

				if (m_owner == null || m_owner.Site == null)
				{
					return false;
				}

				return m_owner.Site.DesignMode;
			}
		}

		/// <summary>Gets or sets the schema definition component in use.</summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public C1SchemaDef SchemaDefComp
		{
			get
			{
				return m_schemaDef;
			}

			set
			{
				m_schemaDef = value;
			}
		}

		internal bool IsInitializing
		{
			get
			{
				return m_beginInit;
			}
		}

		internal bool AreOperationsDisabled
		{
			get
			{
				return m_operationsDisabled;
			}
		}


		internal int SuspendDepth
		{
			get
			{
				return m_listChanged;
			}
		}

		internal ArrayList TableSources
		{
			get
			{
				return m_dataBoundControls;
			}
		}

		protected internal IComponent Owner
		{
			get
			{
				return m_owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual C1.Data.Internal.IC1DataCache Cache
		{
			get
			{
				return null;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual C1.Data.Internal.IC1DataChangesCache ChangesCache
		{
			get
			{
				return null;
			}
		}

		protected internal virtual bool IsWebComponent
		{
			get
			{
				return false;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual object ContainerObject
		{
			get
			{
				return null;
			}
		}

		/// <summary>Gets or sets the Web Forms page hosting the data set.</summary>
		[DefaultValue(null), Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual Page WebPage
		{
			get
			{
				// At design time the first Page found in the site container is picked up and
				// cached. Outside the designer, the value is only what was assigned.
				if (InDesignMode && Site != null && Site.Container != null)
				{
					foreach (object c in Site.Container.Components)
					{
						if (c is Page)
						{
							m_webPage = (Page) c;
							break;
						}
					}
				}

				return m_webPage;
			}
			set
			{
				m_webPage = value;
			}
		}

		/// <summary>Gets or sets the name of the data set.</summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public string Name
		{
			get
			{
				if (Site != null)
				{
					// The site name, when it is set and not empty, takes priority and overwrites
					// the stored name.
					if (Site.Name != null && Site.Name.Length > 0)
					{
						m_name = Site.Name;
					}
				}

				return m_name;
			}

			set
			{
				m_name = value;
			}
		}



		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected  bool WAppInfoEnabled
		{
			get
			{
				return m_wappInfoEnabled;
			}
			set
			{
				m_wappInfoEnabled = value;

				if (m_wappInfoEnabled && s_timeToShutdown == 0)
				{
					s_timeToShutdown = Environment.TickCount;
				}
			}
		}
	}
}
