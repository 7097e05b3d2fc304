/*
 * Exposes the tables of a dataset's diagram session as a read-only, index-based collection,
 * together with the binding helpers around it. C1DataTableCollection resolves a DiagramSession
 * lazily on each call and reads either its component table rowsets or its diagram table-view
 * rowsets, depending on a mode fixed at construction. TableEnumerator walks that collection
 * through Count and the integer indexer. FieldPropertyDescriptor reports one schema field's name,
 * caption, type and read-only flag to the component model. BaseFormAwareComponent keeps a control
 * whose BindingContext it borrows and whose events it subscribes to.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Data.SchemaObjects;
using C1.Data.Internal;

namespace App.Data
{
    /// <summary>
    /// Builds its metadata from one TableViewField, and ComponentType ties it to C1DataRow.
    /// </summary>
    internal class FieldPropertyDescriptor : PropertyDescriptor
	{
		private C1.Data.SchemaObjects.TableViewField m_field;

		/// <summary>
		/// The field name becomes the descriptor's property name, and no attributes are passed to
		/// the base.
		/// </summary>
		public FieldPropertyDescriptor(C1.Data.SchemaObjects.TableViewField field) : base(field.Name, null)
		{
			m_field = field;
		}

		public override Type ComponentType
		{
			get
			{
				return typeof(C1DataRow);
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				return m_field.EffectiveReadOnly;
			}
		}

		public override Type PropertyType
		{
			get
			{
				// Byte-array fields are reported as object here, while Converter below still uses
				// the field's real type.
				if (m_field.Type == typeof(System.Byte[]))
                    return typeof(object);
				return m_field.Type; 
			}
		}

		public override string DisplayName
		{
			get
			{
				// Only an empty caption falls back to the field name; a null caption is returned
				// as is.
				if (m_field.Caption == "") return m_field.Name; else return m_field.Caption;
			}
		}

		public override TypeConverter Converter
		{
			get
			{
				return TypeDescriptor.GetConverter(m_field.Type);
			}
		}
		
		public override object GetValue(object component)
		{
			return null;
		}
		
		public override void SetValue(object component, object value)
		{
		}
		
		public override bool CanResetValue(object component)
		{
			return false;
		}
		
		public override void ResetValue(object component)
		{
		}
		
		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}


    /// <summary>
    /// Keeps no snapshot: every MoveNext reads Count again and Current reads the indexer again, so
    /// each step resolves the diagram session anew.
    /// </summary>
    internal class TableEnumerator : System.Collections.IEnumerator
	{
		private C1DataTableCollection m_collection;
		private int m_index;

		public TableEnumerator(C1DataTableCollection collection)
		{
			m_collection = collection;
			// Starts before the first item, so the first MoveNext moves to index 0.
			m_index = -1;
		}

        public bool MoveNext()
		{
			// Pre-increment: with a Count of 0 the first call goes from -1 to 0 and returns false.
			return (++m_index < m_collection.Count);
		}
		
        public void Reset()
		{
			m_index = -1;
		}
		
        public object Current
		{
			get
			{
				return m_collection[m_index];
			}
		}
	}

	#region C1DataTableCollection
	/// <summary>
	/// Every member asks ActiveDiagramSession first and returns 0, -1 or null when no session is
	/// available, so the collection looks empty while the dataset cannot supply one.
	/// </summary>
	public class C1DataTableCollection : System.Collections.ICollection
	{
		private C1DataSet m_dataSet;
		private C1.Data.Internal.DiagramSession m_diagramSession;
		/// <summary>
		/// Both constructors set these two flags as opposites, so exactly one of them is true; the
		/// code reads m_onlyComponentEntities to choose table rowsets (true) or table-view rowsets
		/// (false).
		/// </summary>
		private bool m_onlyComponentEntities;
		private bool m_onlyDiagramEntities;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public C1DataTableCollection(C1DataSet dataSet, 
			bool onlyDiagramEntities)
		{
			m_dataSet = dataSet;
			m_onlyDiagramEntities = onlyDiagramEntities;
			m_onlyComponentEntities = !onlyDiagramEntities;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public C1DataTableCollection(C1.Data.Internal.DiagramSession diagramSession, 
			bool onlyDiagramEntities)
		{
			m_diagramSession = diagramSession;
			m_onlyDiagramEntities = onlyDiagramEntities;
			m_onlyComponentEntities = !onlyDiagramEntities;
		}
	
        #region ActiveDiagramSession Property
				
        /// <summary>
        /// A session passed to the constructor always wins. Otherwise the dataset's session is
        /// used: an unfilled dataset is refreshed first, except while it is initializing or in
        /// design mode, where null is returned instead.
        /// </summary>
        internal DiagramSession ActiveDiagramSession
		{
			get
			{
                if (m_diagramSession != null)
                    return m_diagramSession;

				if (!m_dataSet.Filled)
				{
                    if (m_dataSet.IsInitializing || m_dataSet.InDesignMode)
		                return null;
					// The structure is refreshed before DiagramSession is read, so the session
					// returned below reflects it.
					m_dataSet.RefreshStructure();
                }
				
                return m_dataSet.DiagramSession;
            }
		}

		#endregion

		#region Count Property

		public int Count
		{
			get
			{
				DiagramSession diagramSession = this.ActiveDiagramSession;

				if (diagramSession == null)
					return 0;
				else
				{
					if (m_onlyComponentEntities)
						return diagramSession.TableRowsetCount;
					else
						return diagramSession.TableViewRowsetCount;
				}
			}
		}

		#endregion
 
		#region IsSynchronized Property

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region SyncRoot Property

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}
		#endregion
        
		#region CopyTo() Method

		/// <summary>
		/// Writes items one after another starting at index; no bounds check is made here, so a
		/// target that is too short makes Array.SetValue throw partway through.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			IEnumerator enumerator = GetEnumerator();

			while (enumerator.MoveNext())
			{
				array.SetValue(enumerator.Current, index++);
			}
		}

		#endregion
        		
		#region GetEnumerator() Method

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new TableEnumerator(this);
		}

		#endregion

		#region IndexOf() Method

		/// <summary>
		/// Returns -1 both when no session exists and when the lookup itself returns -1.
		/// </summary>
		public int IndexOf(string name)
		{
			DiagramSession diagramSession = this.ActiveDiagramSession;

			if (diagramSession == null)
				return -1;

			if (m_onlyComponentEntities)
				return diagramSession.FindTableRowsetIndex(name, true);
			else
				return diagramSession.FindTableViewRowsetIndex(name, true);
		}

		#endregion

		#region this[] Property

		public C1DataTable this[int index]
		{
			get
			{
				DiagramSession diagramSession = this.ActiveDiagramSession;

				if (diagramSession == null)
					return null;

				if (m_onlyComponentEntities)
					return diagramSession.GetTableRowsetAt(index).Table;
				else
					return diagramSession.GetTableViewRowsetAt(index).Table;
			}
		}

		/// <summary>
		/// Unlike IndexOf, an unknown name throws ArgumentOutOfRangeException, but a missing
		/// session still returns null. A found index goes through the integer indexer, which
		/// resolves the session a second time.
		/// </summary>
		public C1DataTable this[string name]
		{
			get
			{
				DiagramSession diagramSession = this.ActiveDiagramSession;

				if (diagramSession == null)
					return null;

				int i;

				if (m_onlyComponentEntities)
					i = diagramSession.FindTableRowsetIndex(name, true);
				else
					i = diagramSession.FindTableViewRowsetIndex(name, true);	

				if (i == -1)
					throw new ArgumentOutOfRangeException();

				return this[i];
			}
		}

		/// <summary>
		/// The lookup depends on the schema type and the mode: a TableView is searched only in
		/// table-view mode, and a SimpleTable or CompositeTable only in component mode. Every other
		/// combination returns null.
		/// </summary>
		public C1DataTable this[BaseTable schemaTable]
		{
			get
			{
				DiagramSession diagramSession = this.ActiveDiagramSession;

				if (diagramSession == null)
					return null;

				BaseRowset entity = null;

				if (schemaTable is TableView && !m_onlyComponentEntities)
				{
					entity = diagramSession.FindTableViewRowset((TableView) schemaTable);
				}
				else if (schemaTable is SimpleTable && m_onlyComponentEntities)
				{
					entity = !m_onlyComponentEntities ? (BaseRowset) null : diagramSession.FindTableRowset((SimpleTable) schemaTable);
				}
				else if (schemaTable is CompositeTable && m_onlyComponentEntities)
				{
					// A composite table has no direct lookup, so the table-view rowsets are
					// scanned for a ComplexRowset whose TableView wraps this table, and that
					// rowset's ComplexEntity supplies the result.
					for (int i = 0; i < diagramSession.TableViewRowsetCount; i++)
					{
						ComplexRowset dataTableSource = diagramSession.GetTableViewRowsetAt(i) as ComplexRowset;
										
						if (dataTableSource != null)
						{
							TableView currTableView = dataTableSource.Entity as TableView;

							if (currTableView.Table == schemaTable)
							{
								entity = dataTableSource.ComplexEntity;
								break;
							}
						}
					}
				}
				
				if(entity!=null)
					return entity.Table;
				else
					return null;
			}
		}
		#endregion
	}
	#endregion C1DataTableCollection

	#region BaseComponent
    public abstract class BaseComponent : System.ComponentModel.Component
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void ShowAboutBox()
		{
			C1.Win.ProviderInfo.ShowAboutBox(this);
        }
    }
    #endregion BaseComponent
    #region BaseFormAwareComponent
    /// <summary>
    /// Subscribes to BindingContextChanged on the assigned control, and to Closed when that control
    /// is a Form. Subclasses react by overriding the two virtual handlers, which do nothing here.
    /// </summary>
    [Designer("C1.Data.Design.BaseFormAwareDesigner, C1.Data.Design")]
    public abstract class BaseFormAwareComponent : BaseComponent
	{
		protected Control m_bindingContextCtrl;
		protected BindingContext m_bindingContext;

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method; both handlers are detached before the base disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_bindingContextCtrl != null)
            {
                m_bindingContextCtrl.BindingContextChanged -= new EventHandler(OnBindingContextChanged);
            }
            Form form = m_bindingContextCtrl as Form;
            if (form != null)
            {
                form.Closed -= new EventHandler(OnFormClosed);
            }
            base.Dispose(disposing);
        }

		protected virtual void OnBindingContextChanged(object sender, EventArgs e)
		{
		}

        protected virtual void OnFormClosed(object sender, EventArgs e)
        {
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public Control BindingContextCtrl
		{
			get
			{
				return m_bindingContextCtrl;
			}
			// The old control's form is captured before the field is overwritten, so its handlers
			// are removed first. Assigning the same control again therefore leaves one
			// subscription, not two.
			set
			{
				Form form = m_bindingContextCtrl as Form;
				if (m_bindingContextCtrl != null)
				{
					m_bindingContextCtrl.BindingContextChanged -= new EventHandler(OnBindingContextChanged);
				}
				if (form != null)
				{
					form.Closed -= new EventHandler(OnFormClosed);
				}


				m_bindingContextCtrl = value;

				form = m_bindingContextCtrl as Form;
				if (m_bindingContextCtrl != null)
				{
					m_bindingContextCtrl.BindingContextChanged += new EventHandler(OnBindingContextChanged);
				}
				if (form != null)
				{
                    form.Closed += new EventHandler(OnFormClosed);
				}
			}
		}

		/// <summary>
		/// Follows the ShouldSerializeXxx pattern, so a designer persists BindingContextCtrl only
		/// when a control is set.
		/// </summary>
		protected bool ShouldSerializeBindingContextCtrl()
		{
			return m_bindingContextCtrl != null;
		}

		/// <summary>
		/// An explicitly set context takes priority over the control's. Setting null falls back to
		/// the control's context again.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BindingContext BindingContext
		{
			get
			{
                if (m_bindingContext != null)
                    return m_bindingContext;
                if (m_bindingContextCtrl != null)
                    return m_bindingContextCtrl.BindingContext;
                return null;
			}
			set
			{
				m_bindingContext = value;
				// The handler is called with null sender and null args, so overrides must accept
				// both.
				OnBindingContextChanged(null, null);
			}
        }
	}
	#endregion BaseFormAwareComponent
}
