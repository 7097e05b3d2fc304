using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The designer options dialog.</summary>
	public class OptionsForm : Form
	{
		internal CheckBox applyRelationshipsCheckBox;
		internal CheckBox toolBarCheckBox;
		internal CheckBox statusBarCheckBox;
		internal CheckBox confirmDeleteCheckBox;
		internal CheckBox autoCreateFieldsCheckBox;
		internal NumericUpDown recentFilesCount;

		public OptionsForm()
		{
			applyRelationshipsCheckBox = new CheckBox();
			toolBarCheckBox = new CheckBox();
			statusBarCheckBox = new CheckBox();
			confirmDeleteCheckBox = new CheckBox();
			autoCreateFieldsCheckBox = new CheckBox();
			recentFilesCount = new NumericUpDown();
		}
	}
}
