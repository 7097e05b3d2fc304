/*
 * Wraps a two-tree chooser and an instruction label into one panel, and exposes the chooser's
 * trees and captions and the label text as pass-through properties. No state is kept here beyond
 * the two child controls, so each property reads or writes them directly.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Data.Designer.Common;


namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Control for choosing objects to import into the schema.
	/// </summary>
	public class ImportNewObjectsCtrl : System.Windows.Forms.UserControl
	{
		//========================================================
		#region Designer stuff
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first, because every property dereferences the child
		/// controls it creates.
		/// </summary>
		public ImportNewObjectsCtrl()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit dispose releases the designer container.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.doubleTreeViewCtrl1 = new C1.Data.Designer.Common.DoubleTreeViewCtrl();
			this.labelBottom = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// doubleTreeViewCtrl1
			// 
			this.doubleTreeViewCtrl1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.doubleTreeViewCtrl1.Location = new System.Drawing.Point(8, 8);
			this.doubleTreeViewCtrl1.Name = "doubleTreeViewCtrl1";
			this.doubleTreeViewCtrl1.Size = new System.Drawing.Size(488, 272);
			this.doubleTreeViewCtrl1.TabIndex = 1;
			// 
			// labelBottom
			// 
			this.labelBottom.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.labelBottom.Location = new System.Drawing.Point(16, 288);
			this.labelBottom.Name = "labelBottom";
			this.labelBottom.Size = new System.Drawing.Size(472, 23);
			this.labelBottom.TabIndex = 3;
			this.labelBottom.Text = "Press Finish to insert selected objects into schema. Press Cancel to exit.";
			// 
			// ImportNewObjectsCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.labelBottom,
                                                                          this.doubleTreeViewCtrl1});
			this.Name = "ImportNewObjectsCtrl";
			this.Size = new System.Drawing.Size(504, 312);
			this.ResumeLayout(false);
		}
		#endregion

		#endregion

		//========================================================
		#region private members

		private C1.Data.Designer.Common.DoubleTreeViewCtrl doubleTreeViewCtrl1;
		private System.Windows.Forms.Label labelBottom;

		//========================================================
		#endregion

		//========================================================
		#region INTERNAL stuff

		internal System.Windows.Forms.TreeView AvailableObjectsTree 
		{
			get {
				// Returns the chooser's own tree instance, so node changes by callers show on
				// screen.
				return doubleTreeViewCtrl1.treeViewAvailable;
			}
		}

		internal System.Windows.Forms.TreeView SelectedObjectsTree 
		{
			get {
				// Same direct exposure as the available tree, for the chooser's other list.
				return doubleTreeViewCtrl1.treeViewSelected;
			}
		}

		#endregion

		//========================================================
		#region public stuff

		public string AvailableObjectsText 
		{
			get {
				return doubleTreeViewCtrl1.AvailableObjectsText;
			}
			set {
				// The caption lives in the chooser, so no copy here can go stale.
				doubleTreeViewCtrl1.AvailableObjectsText = value;
			}
		}

		public string SelectedObjectsText 
		{
			get {
				return doubleTreeViewCtrl1.SelectedObjectsText;
			}
			set {
				doubleTreeViewCtrl1.SelectedObjectsText = value;
			}
		}

		public string BottomText 
		{
			get {
				return labelBottom.Text;
			}
			set {
				// Overwrites the default Finish/Cancel instruction set in InitializeComponent.
				labelBottom.Text = value;
			}
		}
		#endregion
	}
}
