using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design; // IDesignerHost, IDesignerEventService
using System.Collections;
using C1.Data.SchemaObjects;
using C1.Util;
using Localization = C1.Util.Localization;
using System.Windows.Forms;

namespace App.Data
{
	/// <summary>
	/// Base class for C1SchemaDef and C1SchemaRef.
	/// </summary>
	public abstract class SchemaBase : BaseComponent
	{
	
		private IComponent owner;
		private ArrayList defComponents = new ArrayList();

		/// <summary>
		/// Creates an instance of the <see cref="SchemaBase"/> class.
		/// </summary>
		public SchemaBase() 
		{
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SchemaBase(IComponent owner)
		{
			this.owner = owner;
		}

        /// <summary>
        /// This method is for internal use only.
        /// </summary>
		internal void AddComponent(Component c) 
		{
			// Each component is kept only once; adding it again does nothing.
			if (defComponents.IndexOf(c) == -1) 
			{
				defComponents.Add(c);
			}
		}
		
		internal void RemoveComponent(Component c) 
		{
			if (defComponents.IndexOf(c) != -1) 
			{
				defComponents.Remove(c);
			}
		}

		/// <summary>
		/// Returns the first table logic whose Table matches exactly, by ordinal comparison, or
		/// null.
		/// </summary>
		internal C1TableLogic FindTableLogic(String table) 
		{
			foreach (Component c in defComponents) 
			{
				C1TableLogic tableLogic = c as C1TableLogic;
				if (tableLogic != null && tableLogic.Table == table) 
				{
					return tableLogic;
				}
			}
			return null;
		}
		
		internal C1DataSetLogic FindDataSetLogic(String dataSetDef)
		{
			foreach (Component c in defComponents) 
			{
				C1DataSetLogic dataSetLogic = c as C1DataSetLogic;
				if (dataSetLogic != null && dataSetLogic.DataSetDef == dataSetDef)
				{
					return dataSetLogic;
				}
			}
			return null;
		}

		internal ICollection Components
		{
			get 
			{
				return defComponents;
			}
		}

		internal bool IsDesignMode
		{
			get 
			{
				// Also counts as design mode when the owner's site is in design mode, for
				// instances created with an owner instead of being sited themselves.
				if (DesignMode) 
				{
					return true;
				}
				if (owner == null || owner.Site == null) 
				{
					return false;
				}
				return owner.Site.DesignMode;
			}
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected internal IComponent Owner
		{
			get 
			{
				return owner;
			}
		}

		/// <summary>
		/// Returns or sets the Schema object corresponding to the current component.
		/// </summary>
		[
			Localization.LocalizedCategory("Schema"), 
            Browsable(false),
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		]
		public abstract Schema Schema 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Refers to a <see cref="C1SchemaDef"/> component.
	/// </summary>
	[
		ToolboxBitmap(typeof(C1SchemaRef)), 
		Designer("C1.Data.Design.SchemaComponentDesigner, C1.Data.Design"),
	]
	public class C1SchemaRef : SchemaBase
	{
		private C1SchemaDef schemaDefComponent = null;

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public C1SchemaRef() : base()
		{
		}
		
		private String schemaDefName = "";

		internal C1SchemaDef ResolveSchemaDef(bool reportFailure) 
		{
			// The cached result is cleared first, so a failed lookup leaves it null and
			// ResolvedSchemaDef retries later.
			schemaDefComponent = null;
			if (schemaDefName == "") 
			{
				// don't report if name never set
				return null;
			}
			if (Site == null) 
			{
				return null;
			}
			IDesignerEventService des =
				Site.GetService(typeof(IDesignerEventService)) as IDesignerEventService;
			if (des == null) 
			{
				return null;
			}
			// Searches every open designer, so the definition can be in another document; the
			// first match by site name wins and later hosts are still walked but not matched.
			foreach (IDesignerHost host in des.Designers) 
			{
				IContainer cont = host.Container;
				if (cont != null) 
				{
					for (int i = 0; schemaDefComponent == null && i < cont.Components.Count; ++i) 
					{
						C1SchemaDef temp = cont.Components[i] as C1SchemaDef;
						if (temp != null && temp.Site != null && temp.Site.Name == schemaDefName) 
						{
							schemaDefComponent = temp;
						}
					}
				}
			}
			if (schemaDefComponent == null) 
			{
				// Failure is shown only when asked for and in design mode, so runtime code never
				// gets a message box.
				if (reportFailure && this.IsDesignMode) 
				{
					ShowNotOpenMessage();
				}
			}
			return schemaDefComponent;
		}

		internal void ShowNotOpenMessage() 
		{
			// Uses Site.Name, so calling this directly while unsited would throw.
			MessageBox.Show(Site.Name + ": " + MessageStrings.SchemaDefName + " component " + schemaDefName + " not found in the open documents", MessageStrings.DataObjectsCaption);
		}

		/// <summary>
		/// Returns or sets the name of the <see cref="C1SchemaDef"/> component referred to by this component.
		/// </summary>
		[
			Localization.LocalizedCategory("Schema"), 
			Localization.LocalizedDescription("C1SchemaRef.SchemaDef", "Returns or sets the name of the C1SchemaDef component referred to by this component."),
			Editor("C1.Data.Design.SchemaNameEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		]
		public string SchemaDef
		{
			get 
			{
				return schemaDefName;
			}
			set 
			{
				schemaDefName = value;
				// Resolves right away without reporting, because the target document may not be
				// open yet.
				ResolveSchemaDef(false);
			}
		}

		internal C1SchemaDef ResolvedSchemaDef
		{
			get 
			{
				if (schemaDefComponent == null) 
				{
					ResolveSchemaDef(false);
				}
				return schemaDefComponent;
			}
		}

		/// <summary>
		/// Returns the Schema object of the <see cref="C1SchemaDef"/> component referred to by this component.
		/// </summary>
		[
			Localization.LocalizedDescription("C1SchemaRef.Schema", "Returns the Schema object of the C1SchemaDef component referred to by this component."),
		]
		public override Schema Schema
		{
			get 
			{
				C1SchemaDef local = ResolvedSchemaDef;
				if (local == null) 
				{
					return null;
				}
				return local.Schema;
			}
			// Setting is ignored; the schema always comes from the referenced definition.
			set 
			{
				// no throw
			}
		}
	}
}
