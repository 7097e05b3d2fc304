/*
 * Holds five on/off designer settings as plain read-write properties. Nothing here stores, loads
 * or validates them, so the caller persists them and copies them to and from the options dialog.
 */
using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The options of the designer.</summary>
	public class SchemaDesignerOptions
	{
		/// <summary>
		/// Every option starts true, so a new instance shows the toolbar and status bar, confirms
		/// deletes, applies relationships and creates fields automatically until the caller changes
		/// them.
		/// </summary>
		private bool _showToolBar = true;
		private bool _showStatusBar = true;
		private bool _applyRelationships = true;
		private bool _confirmDelete = true;
		private bool _autoCreateFields = true;

		public bool ShowToolBar
		{
			get { return _showToolBar; }
			set { _showToolBar = value; }
		}

		public bool ShowStatusBar
		{
			get { return _showStatusBar; }
			set { _showStatusBar = value; }
		}

		public bool ApplyRelationships
		{
			get { return _applyRelationships; }
			set { _applyRelationships = value; }
		}

		public bool ConfirmDelete
		{
			get { return _confirmDelete; }
			set { _confirmDelete = value; }
		}

		public bool AutoCreateFields
		{
			get { return _autoCreateFields; }
			set { _autoCreateFields = value; }
		}
	}
}
