using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;

namespace DesignSurfaceExample
{
	/// <summary>
	/// Designs a form with a schema and the data components on it, shows the designed form, a
	/// PropertyGrid of the selected component and its designer verbs, and prints the form's code
	/// when the window closes.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			DesignHost design = new DesignHost();
			C1SchemaDef schemaDef = design.Add<C1SchemaDef>();
			Schema schema = new Schema();
			Table customers = new DbTable(schema);
			customers.Name = "Customers";
			DataSetDef sales = new DataSetDef(schema);
			sales.Name = "Sales";
			new TableView(sales, customers).Name = "Customers";
			schemaDef.Schema = schema;
			C1DataSet dataSet = design.Add<C1DataSet>();
			dataSet.SchemaDef = schemaDef;
			dataSet.DataSetDef = "Sales";
			C1DataTableSource tableSource = design.Add<C1DataTableSource>();
			tableSource.DataSet = dataSet;
			tableSource.TableView = "Customers";
			design.Add<C1DataView>().DataSet = dataSet;

			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Right;
			grid.Width = 320;
			// The component tray: the non-visual components of the form; the one picked there is
			// shown in the grid.
			ListBox tray = new ListBox();
			tray.Dock = DockStyle.Bottom;
			foreach (IComponent component in design.Host.Container.Components)
				if (!(component is Control))
					tray.Items.Add(component.Site.Name);
			tray.SelectedIndexChanged += delegate { grid.SelectedObject = design.Host.Container.Components[(string) tray.SelectedItem]; };
			tray.SelectedItem = dataSet.Site.Name;
			// Its context menu offers the designer verbs of the component picked there, as an IDE's
			// tray does ("Schema Designer..." of c1SchemaDef1 starts the schema designer program).
			tray.ContextMenu = new ContextMenu();
			tray.ContextMenu.Popup += delegate
			{
				tray.ContextMenu.MenuItems.Clear();
				foreach (DesignerVerb verb in design.Host.GetDesigner(design.Host.Container.Components[(string) tray.SelectedItem]).Verbs)
					tray.ContextMenu.MenuItems.Add(verb.Text, delegate { verb.Invoke(); });
			};
			Form window = new Form();
			window.Text = "DesignSurfaceExample";
			window.Width = 900;
			window.Height = 600;
			Control view = (Control) design.Surface.View;
			view.Dock = DockStyle.Fill;
			window.Controls.Add(view);
			window.Controls.Add(tray);
			window.Controls.Add(grid);
			Application.Run(window);
			design.Save();
			Console.WriteLine(design.CSharp());
			Console.WriteLine(design.Resources);
		}
	}
}
