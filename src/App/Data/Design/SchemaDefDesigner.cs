using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using C1.Data.Design;

namespace App.Data.Design
{
	/// <summary>
	/// The designer of C1SchemaDef in a forms designer: its verb edits the schema in the schema
	/// designer program, started in hosted mode ("remoting"), and takes each schema saved there
	/// back into the component.
	/// </summary>
	internal class SchemaDefDesigner : ComponentDesigner
	{
		private DesignerSharedMemory sharedMemory;
		private Process designerProcess;
		private Timer timer;

		public override DesignerVerbCollection Verbs
		{
			get { return new DesignerVerbCollection(new DesignerVerb[] {new DesignerVerb(DesignResources.SchemaDesignerTitle + "...", new EventHandler(OnEditSchema))}); }
		}

		public override void DoDefaultAction()
		{
			EditSchema();
		}

		private void OnEditSchema(object sender, EventArgs e)
		{
			EditSchema();
		}

		/// <summary>
		/// Writes the component's name and schema to shared memory and starts the designer program,
		/// then watches the shared state. One designer runs at a time.
		/// </summary>
		internal void EditSchema()
		{
			C1SchemaDef schemaDef = (C1SchemaDef) Component;
			DesignerSharedMemory memory = new DesignerSharedMemory();
			if (!memory.CreateMappings(schemaDef.Site != null ? schemaDef.Site.Name : "", schemaDef.SchemaXML))
			{
				MessageBox.Show(DesignResources.SchemaDesignerRunningMessage, DesignResources.SchemaDesignerTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			DesignerSharedMemory.SetState(DesignerSharedMemory.SharedState.Idle);
			try
			{
				ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(SchemaDefDesigner).Assembly.Location), DesignResources.DesignerExecutableName), "remoting");
				start.UseShellExecute = false;
				designerProcess = Process.Start(start);
			}
			catch (Exception e)
			{
				memory.CloseMappings();
				MessageBox.Show(DesignResources.DesignerStartErrorMessage + e.Message, DesignResources.SchemaDesignerTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			sharedMemory = memory;
			timer = new Timer();
			timer.Interval = 100;
			timer.Tick += new EventHandler(OnTimer);
			timer.Start();
		}

		private void OnTimer(object sender, EventArgs e)
		{
			Poll();
		}

		/// <summary>
		/// A schema the program saved (state SchemaChanged) goes into the component, and the state
		/// back to Idle, which the program waits for. Once the program exits, or is gone, the
		/// mappings are withdrawn.
		/// </summary>
		internal void Poll()
		{
			DesignerSharedMemory.SharedState state = DesignerSharedMemory.GetState();
			if (state == DesignerSharedMemory.SharedState.SchemaChanged)
			{
				C1SchemaDef schemaDef = (C1SchemaDef) Component;
				// Through the property, so the forms designer records the change.
				TypeDescriptor.GetProperties(schemaDef)["SerializedSchemaXML"].SetValue(schemaDef, DesignerSharedMemory.ReadSchemaFromDesigner());
				schemaDef.ResetSchema();
				DesignerSharedMemory.SetState(DesignerSharedMemory.SharedState.Idle);
			}
			else if (state == DesignerSharedMemory.SharedState.Exiting || state == DesignerSharedMemory.SharedState.ExitingWithoutAsk
				|| designerProcess == null || designerProcess.HasExited)
			{
				EndEditing();
			}
		}

		private void EndEditing()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			if (sharedMemory != null)
			{
				sharedMemory.CloseMappings();
				sharedMemory = null;
			}
		}

		/// <summary>Withdrawing the mappings also ends a designer program still running: it exits when they are gone.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				EndEditing();
			}
			base.Dispose(disposing);
		}
	}
}
