/*
 * Main window of a schema designer. It keeps one current Schema in static fields, linked both ways
 * to a SchemaDesignerContext, and places docked tool windows around a tabbed designer area. Menu
 * and toolbar commands go to whichever control is active. A schema is loaded from a file, or in
 * hosted mode from XML read out of DesignerSharedMemory in OnLoad, and is saved to a file, to
 * shared memory, or both. Every close path (menu, WM_CLOSE, host gone) runs OnClosing once, which
 * asks about saving and stores settings. A schema-to-database diff runs on a background thread
 * while a modal progress form is shown.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Design;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// LicenseManager.Validate in OnLoad uses this provider, and only when the form is not hosted.
	/// </summary>
	[LicenseProvider(typeof(C1.Win.ProviderInfo))]
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Window-close message id that WndProc intercepts, so that closing the window goes through
		/// OnFileExit.
		/// </summary>
		private const int WM_CLOSE = 0x0010;

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem fileSeparatorMenuItem;
		private System.Windows.Forms.MenuItem schemaSeparatorMenuItem;
		private System.Windows.Forms.MenuItem reopenEmptyMenuItem;
		private System.Windows.Forms.StatusBar statusBar;
		internal System.Windows.Forms.Splitter splitterTop;
		private System.Windows.Forms.Panel panelRight;
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panelClients;
		internal System.Windows.Forms.Splitter splitterBottom;
		internal System.Windows.Forms.Splitter splitterRight;
		internal System.Windows.Forms.Splitter splitterLeft;
		private System.Windows.Forms.ToolBar toolBarMain;
		private System.ComponentModel.IContainer components;
		#region Windows
		/// <summary>
		/// Tool windows created and docked by the constructor. OnClosing saves their Visible state
		/// and OnLoad restores it.
		/// </summary>
		private EntitiesListCtrl entitiesListCtrl;
		private RelationshipsListCtrl relationshipsListCtrl;
		private DiagramsListCtrl diagramsListCtrl;
		private TablesListCtrl tablesListCtrl;
		private ConnectionsListCtrl connectionsListCtrl;
		private VerificationCtrl verificationCtrl;
		/// <summary>
		/// Designer for the schema-graph tab, whose SchemaObject is the schema itself. It is null
		/// while that tab is closed: CloseSchemaItemTab resets it, and CloseAllSchemaItemTabs
		/// leaves that tab open.
		/// </summary>
		private DiagramDesignerCtrl diagramDesignerCtrl;
		#endregion
		/// <summary>
		/// Set only in standalone runs. Dispose releases it.
		/// </summary>
		private License license;
		/// <summary>
		/// Set in the constructor. The static Instance property returns it, and static helpers
		/// reach the form through it.
		/// </summary>
		private static MainForm instance;
		/// <summary>
		/// Static so that static members such as RunDiff can read it. Whenever it is replaced,
		/// DesignerInfo and designerContext.CurrentSchema must be relinked, as OpenSchemaFile,
		/// LoadSchemaFromXml and ActiveSchema do.
		/// </summary>
		private static Schema currentSchema;
		private bool isRemoting = false;
		/// <summary>
		/// True only while SaveSchema waits for the host after handing over XML. OnClosing reads it
		/// to choose which exiting state to publish.
		/// </summary>
		private bool schemaSentToDesigner = false;
		private static SchemaDesignerContext designerContext;
		private Cursor viewCursor, relationshipCursor, relationshipIgnoreCursor;
		private Icon appIcon;
		private System.Windows.Forms.MenuItem importMenuItem;
		private System.Windows.Forms.MenuItem windowMenuItem;
		private System.Windows.Forms.ContextMenu tabsContextMenu;
		private System.Windows.Forms.MenuItem tabsContextSeparatorMenuItem;
		private System.Windows.Forms.MenuItem closePageMenuItem;
		private System.Windows.Forms.MenuItem windowCloseMenuItem;
		private System.Windows.Forms.MenuItem windowCloseAllMenuItem;
		private System.Windows.Forms.MenuItem windowSeparatorMenuItem;
		private System.Windows.Forms.MenuItem openMenuItem;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem saveAsMenuItem;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem viewMenuItem;
		private System.Windows.Forms.MenuItem schemaMenuItem;
		private System.Windows.Forms.MenuItem helpMenuItem;
		internal System.Windows.Forms.StatusBarPanel schemaStatusPanel;
		private System.Windows.Forms.StatusBarPanel hintStatusPanel;
		private System.Windows.Forms.MenuItem cutMenuItem;
		private System.Windows.Forms.MenuItem optionsMenuItem;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.MenuItem contentsMenuItem;
		private System.Windows.Forms.MenuItem verifyMenuItem;
		private System.Windows.Forms.MenuItem clearSchemaMenuItem;
		private System.Windows.Forms.MenuItem connectMenuItem;
		private System.Windows.Forms.MenuItem copyMenuItem;
		private System.Windows.Forms.MenuItem pasteMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem viewTablesMenuItem;
		private System.Windows.Forms.MenuItem viewDataSetsMenuItem;
		private System.Windows.Forms.MenuItem viewRelationsMenuItem;
		private System.Windows.Forms.MenuItem viewDatabaseTablesMenuItem;
		private System.Windows.Forms.MenuItem reopenMenuItem;
		private System.Windows.Forms.MenuItem viewConnectionsMenuItem;
		internal System.Windows.Forms.ImageList imageListMain;
		private System.Windows.Forms.ImageList imageListToolBar;
		private System.Windows.Forms.ToolBarButton openButton;
		private System.Windows.Forms.ToolBarButton saveButton;
		private System.Windows.Forms.ToolBarButton toolBarSeparator;
		internal System.Windows.Forms.ToolBarButton schemaGraphButton;
		internal System.Windows.Forms.ToolBarButton tablesButton;
		internal System.Windows.Forms.ToolBarButton dataSetsButton;
		/// <summary>
		/// Inputs for RunDiff. The thread starts from a parameterless ThreadStart, so
		/// OnCompareDbStructure stores these static fields before it starts the thread.
		/// </summary>
		private static TreeView diffTreeView;
		private static bool diffIncludeFields = true;
		private static bool diffIncludeRelations = true;
		private static bool diffIncludeTables = true;
		private static bool diffIncludeViews;
		private static bool diffIncludeAliases;
		private static Connection diffConnection;
		internal System.Windows.Forms.ToolBarButton relationsButton;
		internal System.Windows.Forms.ToolBarButton connectionsButton;
		internal System.Windows.Forms.ToolBarButton databaseTablesButton;
		private System.Windows.Forms.MenuItem viewOutputMenuItem;
		/// <summary>
		/// Enabled only in hosted mode. Every 50 ms OnTimer checks that the host component still
		/// exists.
		/// </summary>
		private System.Windows.Forms.Timer designerTimer;
		/// <summary>
		/// Background thread running RunDiff. DiffThreadClosing aborts it and sets it to null.
		/// </summary>
		private static Thread diffThread;
		private static DiffProcessForm diffProcessForm;
		private System.Windows.Forms.MenuItem viewSchemaGraphMenuItem;
		private System.Windows.Forms.MenuItem tabsWindowsMenuItem;
		private System.Windows.Forms.Panel tabsPanel;
		internal System.Windows.Forms.TabControl designerTabs;
		internal System.Windows.Forms.Panel designerHost;
		private System.Windows.Forms.ImageList imageListClose;
		private System.Windows.Forms.ToolBar closeToolBar;
		internal System.Windows.Forms.ToolBarButton closePageButton;
		/// <summary>
		/// Kept so that a second Help request brings the running help window forward instead of
		/// starting another process.
		/// </summary>
		internal Process helpProcess;
		/// <summary>
		/// Empty means the schema has no file yet. SaveSchema then falls back to SaveSchemaAs,
		/// unless the form is hosted.
		/// </summary>
		private string schemaFileName;
		/// <summary>
		/// Native call that OnViewHelp uses to raise the existing help window.
		/// </summary>
		[DllImport("USER32.DLL")]
		private static extern bool BringWindowToTop(IntPtr hWnd);

		/// <summary>
		/// XML exchanged with the host. OnLoad fills it from shared memory, LoadSchemaFromXml
		/// parses it, and SaveSchema rewrites it before writing it back.
		/// </summary>
		private string schemaXml = null;
		/// <summary>
		/// Set once the decision to exit is made. WndProc and OnClosing then let the close go
		/// through without prompting again.
		/// </summary>
		private bool exiting = false;
		/// <summary>
		/// Component name read from shared memory. When it is non-empty the form runs hosted, which
		/// changes the save target, the modified flag and the display name.
		/// </summary>
		private string controlName = "";
		private System.Windows.Forms.MenuItem schemaDiffSeparatorMenuItem;
		private System.Windows.Forms.MenuItem addAbsentObjectsMenuItem;
		private System.Windows.Forms.MenuItem compareDbMenuItem;
		
		private SchemaDesignerOptions options = new SchemaDesignerOptions();

		#region Ctor...

		/// <summary>
		/// The order matters. Controls are built first, then the schema and the context are linked,
		/// then the tool windows are docked. The Fill calls need the link, and the cursors and icon
		/// are loaded last from embedded resources.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Double buffering makes the form paint through an off-screen buffer.
			base.SetStyle(ControlStyles.DoubleBuffer, true);

			schemaFileName = "";
			// Instance and the schema/context link are set up here, before any tool window is
			// created.
			instance = this;
			currentSchema = new Schema();
			designerContext = new SchemaDesignerContext();
			currentSchema.DesignerInfo = designerContext;
			designerContext.CurrentSchema = currentSchema;
			// Both side panels start 180 wide and the bottom panel 150 high. The top panel has
			// height 0 and its splitter is disabled, so no top area is used.
			panelLeft.Width = 180;
			panelBottom.Height = 150;
			panelTop.Height = 0;
			panelRight.Width = 180;
			splitterTop.Enabled = false;
			// Left column: the DataSetDefs list is docked first at a third of the panel height,
			// then the entities list is docked on top of it.
			DockPanel c = new DockPanel();
			c.Parent = panelLeft;
			c.Dock = DockStyle.Fill;
			entitiesListCtrl = new EntitiesListCtrl();
			diagramsListCtrl = new DiagramsListCtrl();
			c.ManualDock(diagramsListCtrl, DockStyle.Top, -1, c.ClientSize.Height/3);
			c.ManualDock(entitiesListCtrl, DockStyle.Top);
			// Right column: database tables, then connections and relations, each at a third of
			// the panel height.
			DockPanel d = new DockPanel();
			d.Parent = panelRight;
			d.Dock = DockStyle.Fill;
			relationshipsListCtrl = new RelationshipsListCtrl();
			connectionsListCtrl = new ConnectionsListCtrl();
			tablesListCtrl = new TablesListCtrl();
			d.ManualDock(tablesListCtrl, DockStyle.Top);
			d.ManualDock(connectionsListCtrl, DockStyle.Top, -1, d.ClientSize.Height/3);
			d.ManualDock(relationshipsListCtrl, DockStyle.Top, -1, d.ClientSize.Height/3);
			DockPanel e = new DockPanel();
			e.Parent = panelBottom;
			e.Dock = DockStyle.Fill;
			verificationCtrl = new VerificationCtrl();
			e.ManualDock(verificationCtrl, DockStyle.Top);
			// The context lists are filled from the empty schema that was just linked, so every
			// tool window starts in step with it.
			designerContext.FillTables();
			designerContext.FillDataSetDefs();
			designerContext.FillRelations();
			designerContext.FillConnections();
			// If a cursor or icon field ends up null, the ViewCursor, RelationshipCursor,
			// RelationshipIgnoreCursor and AppIcon properties fall back to stock cursors and
			// icons.
			Assembly f = Assembly.GetAssembly(typeof(MainForm));
			Stream g = f.GetManifestResourceStream("C1.Data.Designer.View.cur");
			viewCursor = new Cursor(g);
			g = f.GetManifestResourceStream("C1.Data.Designer.Relationship.cur");
			relationshipCursor = new Cursor(g);
			g = f.GetManifestResourceStream("C1.Data.Designer.Relationship_Ignore.cur");
			relationshipIgnoreCursor = new Cursor(g);
			g = f.GetManifestResourceStream("C1.Data.Designer.Infinity.ico");
			appIcon = new Icon(g);
		}
		#endregion

		/// <summary>
		/// The license is disposed whatever the value of disposing, then set to null so that a
		/// second Dispose call skips it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			if( license != null ) 
			{
				license.Dispose(); 
			}
			license = null; 

			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.importMenuItem = new System.Windows.Forms.MenuItem();
			this.imageListMain = new System.Windows.Forms.ImageList(this.components);
			this.panelClients = new System.Windows.Forms.Panel();
			this.designerHost = new System.Windows.Forms.Panel();
			this.tabsPanel = new System.Windows.Forms.Panel();
			this.closeToolBar = new System.Windows.Forms.ToolBar();
			this.closePageButton = new System.Windows.Forms.ToolBarButton();
			this.imageListClose = new System.Windows.Forms.ImageList(this.components);
			this.designerTabs = new System.Windows.Forms.TabControl();
			this.tabsContextMenu = new System.Windows.Forms.ContextMenu();
			this.closePageMenuItem = new System.Windows.Forms.MenuItem();
			this.tabsContextSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.tabsWindowsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewMenuItem = new System.Windows.Forms.MenuItem();
			this.viewSchemaGraphMenuItem = new System.Windows.Forms.MenuItem();
			this.viewTablesMenuItem = new System.Windows.Forms.MenuItem();
			this.viewDataSetsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewRelationsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewConnectionsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewDatabaseTablesMenuItem = new System.Windows.Forms.MenuItem();
			this.viewOutputMenuItem = new System.Windows.Forms.MenuItem();
			this.openButton = new System.Windows.Forms.ToolBarButton();
			this.saveMenuItem = new System.Windows.Forms.MenuItem();
			this.hintStatusPanel = new System.Windows.Forms.StatusBarPanel();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.databaseTablesButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarSeparator = new System.Windows.Forms.ToolBarButton();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.schemaStatusPanel = new System.Windows.Forms.StatusBarPanel();
			this.connectMenuItem = new System.Windows.Forms.MenuItem();
			this.connectionsButton = new System.Windows.Forms.ToolBarButton();
			this.tablesButton = new System.Windows.Forms.ToolBarButton();
			this.fileSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.contentsMenuItem = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.windowSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.schemaGraphButton = new System.Windows.Forms.ToolBarButton();
			this.verifyMenuItem = new System.Windows.Forms.MenuItem();
			this.relationsButton = new System.Windows.Forms.ToolBarButton();
			this.saveButton = new System.Windows.Forms.ToolBarButton();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.windowCloseAllMenuItem = new System.Windows.Forms.MenuItem();
			this.splitterBottom = new System.Windows.Forms.Splitter();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.openMenuItem = new System.Windows.Forms.MenuItem();
			this.reopenMenuItem = new System.Windows.Forms.MenuItem();
			this.reopenEmptyMenuItem = new System.Windows.Forms.MenuItem();
			this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.clearSchemaMenuItem = new System.Windows.Forms.MenuItem();
			this.windowMenuItem = new System.Windows.Forms.MenuItem();
			this.windowCloseMenuItem = new System.Windows.Forms.MenuItem();
			this.splitterTop = new System.Windows.Forms.Splitter();
			this.optionsMenuItem = new System.Windows.Forms.MenuItem();
			this.cutMenuItem = new System.Windows.Forms.MenuItem();
			this.splitterRight = new System.Windows.Forms.Splitter();
			this.splitterLeft = new System.Windows.Forms.Splitter();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.copyMenuItem = new System.Windows.Forms.MenuItem();
			this.pasteMenuItem = new System.Windows.Forms.MenuItem();
			this.schemaSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.imageListToolBar = new System.Windows.Forms.ImageList(this.components);
			this.dataSetsButton = new System.Windows.Forms.ToolBarButton();
			this.panelRight = new System.Windows.Forms.Panel();
			this.panelTop = new System.Windows.Forms.Panel();
			this.toolBarMain = new System.Windows.Forms.ToolBar();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.schemaMenuItem = new System.Windows.Forms.MenuItem();
			this.addAbsentObjectsMenuItem = new System.Windows.Forms.MenuItem();
			this.schemaDiffSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.compareDbMenuItem = new System.Windows.Forms.MenuItem();
			this.designerTimer = new System.Windows.Forms.Timer(this.components);
			this.panelClients.SuspendLayout();
			this.tabsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hintStatusPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.schemaStatusPanel)).BeginInit();
			this.SuspendLayout();
			// 
			// importMenuItem
			// 
			this.importMenuItem.Index = 1;
			this.importMenuItem.Text = "&Import database structure...";
			this.importMenuItem.Click += new System.EventHandler(this.OnImportPopulate);
			this.importMenuItem.Select += new System.EventHandler(this.OnImportSelect);
			// 
			// imageListMain
			// 
			this.imageListMain.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListMain.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListMain.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imagesMain.ImageStream")));
			this.imageListMain.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// panelClients
			// 
			this.panelClients.BackColor = System.Drawing.SystemColors.Control;
			this.panelClients.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelClients.Controls.AddRange(new System.Windows.Forms.Control[] {
																			  this.designerHost,
																			  this.tabsPanel});
			this.panelClients.Location = new System.Drawing.Point(64, 72);
			this.panelClients.Name = "panelClients";
			this.panelClients.Size = new System.Drawing.Size(440, 192);
			this.panelClients.TabIndex = 16;
			// 
			// designerHost
			// 
			this.designerHost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.designerHost.BackColor = System.Drawing.SystemColors.Control;
			this.designerHost.Location = new System.Drawing.Point(0, 24);
			this.designerHost.Name = "panelItemDesignerParent";
			this.designerHost.Size = new System.Drawing.Size(436, 164);
			this.designerHost.TabIndex = 3;
			// 
			// tabsPanel
			// 
			this.tabsPanel.BackColor = System.Drawing.SystemColors.Control;
			this.tabsPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																			  this.closeToolBar,
																			  this.designerTabs});
			this.tabsPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabsPanel.Name = "panel1";
			this.tabsPanel.Size = new System.Drawing.Size(436, 24);
			this.tabsPanel.TabIndex = 2;
			// 
			// closeToolBar
			// 
			this.closeToolBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.closeToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																				   this.closePageButton});
			this.closeToolBar.ButtonSize = new System.Drawing.Size(13, 13);
			this.closeToolBar.Divider = false;
			this.closeToolBar.Dock = System.Windows.Forms.DockStyle.None;
			this.closeToolBar.DropDownArrows = true;
			this.closeToolBar.ImageList = this.imageListClose;
			this.closeToolBar.Location = new System.Drawing.Point(414, 2);
			this.closeToolBar.Name = "toolBar1";
			this.closeToolBar.ShowToolTips = true;
			this.closeToolBar.Size = new System.Drawing.Size(20, 19);
			this.closeToolBar.TabIndex = 2;
			this.closeToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnCloseToolBarClick);
			// 
			// closePageButton
			// 
			this.closePageButton.ImageIndex = 0;
			this.closePageButton.ToolTipText = "Close page";
			// 
			// imageListClose
			// 
			this.imageListClose.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListClose.ImageSize = new System.Drawing.Size(12, 12);
			this.imageListClose.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageListClose.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// designerTabs
			// 
			this.designerTabs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.designerTabs.ContextMenu = this.tabsContextMenu;
			this.designerTabs.ImageList = this.imageListMain;
			this.designerTabs.Name = "tabClients";
			this.designerTabs.SelectedIndex = 0;
			this.designerTabs.Size = new System.Drawing.Size(412, 24);
			this.designerTabs.TabIndex = 1;
			this.designerTabs.SelectedIndexChanged += new System.EventHandler(this.OnTabSelected);
			// 
			// tabsContextMenu
			// 
			this.tabsContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.closePageMenuItem,
																				this.tabsContextSeparatorMenuItem,
																				this.tabsWindowsMenuItem});
			this.tabsContextMenu.Popup += new System.EventHandler(this.OnTabsContextMenuPopup);
			// 
			// closePageMenuItem
			// 
			this.closePageMenuItem.Index = 0;
			this.closePageMenuItem.Text = "&Close page";
			this.closePageMenuItem.Click += new System.EventHandler(this.OnCloseWindow);
			// 
			// tabsContextSeparatorMenuItem
			// 
			this.tabsContextSeparatorMenuItem.Index = 1;
			this.tabsContextSeparatorMenuItem.Text = "-";
			// 
			// tabsWindowsMenuItem
			// 
			this.tabsWindowsMenuItem.Index = 2;
			this.tabsWindowsMenuItem.Text = "Windows";
			// 
			// viewMenuItem
			// 
			this.viewMenuItem.Index = 2;
			this.viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.viewSchemaGraphMenuItem,
																				this.viewTablesMenuItem,
																				this.viewDataSetsMenuItem,
																				this.viewRelationsMenuItem,
																				this.viewConnectionsMenuItem,
																				this.viewDatabaseTablesMenuItem,
																				this.viewOutputMenuItem});
			this.viewMenuItem.Text = "&View";
			this.viewMenuItem.Select += new System.EventHandler(this.OnViewMenuSelect);
			// 
			// viewSchemaGraphMenuItem
			// 
			this.viewSchemaGraphMenuItem.Index = 0;
			this.viewSchemaGraphMenuItem.Text = "&Schema graph";
			this.viewSchemaGraphMenuItem.Click += new System.EventHandler(this.OnToggleSchemaGraph);
			// 
			// viewTablesMenuItem
			// 
			this.viewTablesMenuItem.Index = 1;
			this.viewTablesMenuItem.Text = "&Tables";
			this.viewTablesMenuItem.Click += new System.EventHandler(this.OnToggleTablesWindow);
			this.viewTablesMenuItem.Select += new System.EventHandler(this.OnViewTablesSelect);
			// 
			// viewDataSetsMenuItem
			// 
			this.viewDataSetsMenuItem.Index = 2;
			this.viewDataSetsMenuItem.Text = "&DataSets";
			this.viewDataSetsMenuItem.Click += new System.EventHandler(this.OnToggleDataSetsWindow);
			this.viewDataSetsMenuItem.Select += new System.EventHandler(this.OnViewDataSetsSelect);
			// 
			// viewRelationsMenuItem
			// 
			this.viewRelationsMenuItem.Index = 3;
			this.viewRelationsMenuItem.Text = "&Relations";
			this.viewRelationsMenuItem.Click += new System.EventHandler(this.OnToggleRelationsWindow);
			this.viewRelationsMenuItem.Select += new System.EventHandler(this.OnViewRelationsSelect);
			// 
			// viewConnectionsMenuItem
			// 
			this.viewConnectionsMenuItem.Index = 4;
			this.viewConnectionsMenuItem.Text = "&Connections";
			this.viewConnectionsMenuItem.Click += new System.EventHandler(this.OnToggleConnectionsWindow);
			this.viewConnectionsMenuItem.Select += new System.EventHandler(this.OnViewConnectionsSelect);
			// 
			// viewDatabaseTablesMenuItem
			// 
			this.viewDatabaseTablesMenuItem.Index = 5;
			this.viewDatabaseTablesMenuItem.Text = "Data&base tables";
			this.viewDatabaseTablesMenuItem.Click += new System.EventHandler(this.OnViewDatabaseTables);
			this.viewDatabaseTablesMenuItem.Select += new System.EventHandler(this.OnViewDatabaseTablesSelect);
			// 
			// viewOutputMenuItem
			// 
			this.viewOutputMenuItem.Index = 6;
			this.viewOutputMenuItem.Text = "Output";
			this.viewOutputMenuItem.Click += new System.EventHandler(this.OnToggleOutputWindow);
			// 
			// openButton
			// 
			this.openButton.ImageIndex = 0;
			this.openButton.ToolTipText = "Read schema from a file";
			// 
			// saveMenuItem
			// 
			this.saveMenuItem.Index = 2;
			this.saveMenuItem.Text = "&Save";
			this.saveMenuItem.Click += new System.EventHandler(this.OnFileSave);
			this.saveMenuItem.Select += new System.EventHandler(this.OnFileSaveSelect);
			// 
			// hintStatusPanel
			// 
			this.hintStatusPanel.Width = 10000;
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Index = 3;
			this.deleteMenuItem.Text = "&Delete";
			this.deleteMenuItem.Click += new System.EventHandler(this.OnEditDelete);
			this.deleteMenuItem.Select += new System.EventHandler(this.OnEditDeleteSelect);
			// 
			// databaseTablesButton
			// 
			this.databaseTablesButton.ImageIndex = 6;
			this.databaseTablesButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.databaseTablesButton.ToolTipText = "Shows or hides the Database tables window";
			// 
			// toolBarSeparator
			// 
			this.toolBarSeparator.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarSeparator.Text = "toolBarButton1";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 310);
			this.statusBar.Name = "statusBar1";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																				   this.schemaStatusPanel,
																				   this.hintStatusPanel});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(568, 20);
			this.statusBar.TabIndex = 4;
			this.statusBar.Text = "statusBar1";
			// 
			// schemaStatusPanel
			// 
			this.schemaStatusPanel.Width = 70;
			// 
			// connectMenuItem
			// 
			this.connectMenuItem.Index = 0;
			this.connectMenuItem.Text = "&Connect to database...";
			this.connectMenuItem.Click += new System.EventHandler(this.OnConnectClick);
			this.connectMenuItem.Select += new System.EventHandler(this.OnConnectSelect);
			// 
			// connectionsButton
			// 
			this.connectionsButton.ImageIndex = 5;
			this.connectionsButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.connectionsButton.ToolTipText = "Shows or hides the Connections window";
			// 
			// tablesButton
			// 
			this.tablesButton.ImageIndex = 2;
			this.tablesButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tablesButton.ToolTipText = "Shows or hides the Tables window";
			// 
			// fileSeparatorMenuItem
			// 
			this.fileSeparatorMenuItem.Index = 4;
			this.fileSeparatorMenuItem.Text = "-";
			this.fileSeparatorMenuItem.Select += new System.EventHandler(this.OnFileSeparatorSelect);
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "c1dscm";
			this.openFileDialog.Filter = "C1DataObjects schema files (*.c1dscm)|*.c1dscm|All files|*.*";
			this.openFileDialog.Title = "Open schema file";
			// 
			// panelBottom
			// 
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(37, 286);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(486, 24);
			this.panelBottom.TabIndex = 13;
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Index = 5;
			this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.contentsMenuItem,
																				this.aboutMenuItem});
			this.helpMenuItem.Text = "&Help";
			this.helpMenuItem.Select += new System.EventHandler(this.OnHelpMenuSelect);
			// 
			// contentsMenuItem
			// 
			this.contentsMenuItem.Index = 0;
			this.contentsMenuItem.Text = "&Contents...";
			this.contentsMenuItem.Click += new System.EventHandler(this.OnViewHelp);
			this.contentsMenuItem.Select += new System.EventHandler(this.OnHelpOpenSelect);
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 1;
			this.aboutMenuItem.Text = "&About...";
			this.aboutMenuItem.Click += new System.EventHandler(this.OnAbout);
			this.aboutMenuItem.Select += new System.EventHandler(this.OnHelpAboutSelect);
			// 
			// windowSeparatorMenuItem
			// 
			this.windowSeparatorMenuItem.Index = 2;
			this.windowSeparatorMenuItem.Text = "-";
			this.windowSeparatorMenuItem.Select += new System.EventHandler(this.OnWindowSeparatorSelect);
			// 
			// schemaGraphButton
			// 
			this.schemaGraphButton.ImageIndex = 7;
			this.schemaGraphButton.Pushed = true;
			this.schemaGraphButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.schemaGraphButton.ToolTipText = "Shows or hides the schema graph";
			// 
			// verifyMenuItem
			// 
			this.verifyMenuItem.Index = 5;
			this.verifyMenuItem.Text = "&Verify schema";
			this.verifyMenuItem.Click += new System.EventHandler(this.OnVerification);
			this.verifyMenuItem.Select += new System.EventHandler(this.OnVerifySelect);
			// 
			// relationsButton
			// 
			this.relationsButton.ImageIndex = 4;
			this.relationsButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.relationsButton.ToolTipText = "Shows or hides the Relations window";
			// 
			// saveButton
			// 
			this.saveButton.ImageIndex = 1;
			this.saveButton.ToolTipText = "Save the current schema";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "c1dscm";
			this.saveFileDialog.Filter = "C1DataObjects schema files (*.c1dscm)|*.c1dscm|All files|*.*";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 5;
			this.exitMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF4;
			this.exitMenuItem.ShowShortcut = false;
			this.exitMenuItem.Text = "E&xit";
			this.exitMenuItem.Click += new System.EventHandler(this.OnFileExit);
			this.exitMenuItem.Select += new System.EventHandler(this.OnFileExitSelect);
			// 
			// windowCloseAllMenuItem
			// 
			this.windowCloseAllMenuItem.Index = 1;
			this.windowCloseAllMenuItem.Text = "Close All";
			this.windowCloseAllMenuItem.Click += new System.EventHandler(this.OnWindowCloseAll);
			this.windowCloseAllMenuItem.Select += new System.EventHandler(this.OnWindowCloseAllSelect);
			// 
			// splitterBottom
			// 
			this.splitterBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitterBottom.Location = new System.Drawing.Point(37, 281);
			this.splitterBottom.Name = "splitterBottom";
			this.splitterBottom.Size = new System.Drawing.Size(486, 5);
			this.splitterBottom.TabIndex = 14;
			this.splitterBottom.TabStop = false;
			this.splitterBottom.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.openMenuItem,
																				this.reopenMenuItem,
																				this.saveMenuItem,
																				this.saveAsMenuItem,
																				this.fileSeparatorMenuItem,
																				this.exitMenuItem});
			this.fileMenuItem.Text = "&File";
			this.fileMenuItem.Select += new System.EventHandler(this.OnFileMenuSelect);
			// 
			// openMenuItem
			// 
			this.openMenuItem.Index = 0;
			this.openMenuItem.Text = "&Open...";
			this.openMenuItem.Click += new System.EventHandler(this.OnFileOpen);
			this.openMenuItem.Select += new System.EventHandler(this.OnFileOpenSelect);
			// 
			// reopenMenuItem
			// 
			this.reopenMenuItem.Index = 1;
			this.reopenMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.reopenEmptyMenuItem});
			this.reopenMenuItem.Text = "Reopen";
			this.reopenMenuItem.Popup += new System.EventHandler(this.OnReopenPopup);
			this.reopenMenuItem.Select += new System.EventHandler(this.OnFileReopenSelect);
			// 
			// reopenEmptyMenuItem
			// 
			this.reopenEmptyMenuItem.Enabled = false;
			this.reopenEmptyMenuItem.Index = 0;
			this.reopenEmptyMenuItem.Text = "Empty";
			// 
			// saveAsMenuItem
			// 
			this.saveAsMenuItem.Index = 3;
			this.saveAsMenuItem.Text = "Sa&ve as...";
			this.saveAsMenuItem.Click += new System.EventHandler(this.OnFileSaveAs);
			this.saveAsMenuItem.Select += new System.EventHandler(this.OnFileSaveAsSelect);
			// 
			// panelLeft
			// 
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 25);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(32, 285);
			this.panelLeft.TabIndex = 5;
			// 
			// clearSchemaMenuItem
			// 
			this.clearSchemaMenuItem.Index = 6;
			this.clearSchemaMenuItem.Text = "Cl&ear schema";
			this.clearSchemaMenuItem.Click += new System.EventHandler(this.OnSchemaClear);
			this.clearSchemaMenuItem.Select += new System.EventHandler(this.OnClearSchemaSelect);
			// 
			// windowMenuItem
			// 
			this.windowMenuItem.Index = 4;
			this.windowMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.windowCloseMenuItem,
																				this.windowCloseAllMenuItem,
																				this.windowSeparatorMenuItem});
			this.windowMenuItem.Text = "&Window";
			this.windowMenuItem.Select += new System.EventHandler(this.OnWindowMenuSelect);
			// 
			// windowCloseMenuItem
			// 
			this.windowCloseMenuItem.Index = 0;
			this.windowCloseMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
			this.windowCloseMenuItem.ShowShortcut = false;
			this.windowCloseMenuItem.Text = "Close";
			this.windowCloseMenuItem.Click += new System.EventHandler(this.OnCloseWindow);
			this.windowCloseMenuItem.Select += new System.EventHandler(this.OnWindowCloseSelect);
			// 
			// splitterTop
			// 
			this.splitterTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterTop.Location = new System.Drawing.Point(37, 41);
			this.splitterTop.Name = "splitterTop";
			this.splitterTop.Size = new System.Drawing.Size(486, 5);
			this.splitterTop.TabIndex = 15;
			this.splitterTop.TabStop = false;
			this.splitterTop.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// optionsMenuItem
			// 
			this.optionsMenuItem.Index = 8;
			this.optionsMenuItem.Text = "&Options...";
			this.optionsMenuItem.Click += new System.EventHandler(this.OnOptions);
			this.optionsMenuItem.Select += new System.EventHandler(this.OnOptionsSelect);
			// 
			// cutMenuItem
			// 
			this.cutMenuItem.Index = 0;
			this.cutMenuItem.Text = "&Cut";
			this.cutMenuItem.Click += new System.EventHandler(this.OnEditCut);
			this.cutMenuItem.Select += new System.EventHandler(this.OnEditCutSelect);
			// 
			// splitterRight
			// 
			this.splitterRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitterRight.Location = new System.Drawing.Point(523, 25);
			this.splitterRight.Name = "splitterRight";
			this.splitterRight.Size = new System.Drawing.Size(5, 285);
			this.splitterRight.TabIndex = 11;
			this.splitterRight.TabStop = false;
			this.splitterRight.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// splitterLeft
			// 
			this.splitterLeft.Location = new System.Drawing.Point(32, 25);
			this.splitterLeft.Name = "splitterLeft";
			this.splitterLeft.Size = new System.Drawing.Size(5, 285);
			this.splitterLeft.TabIndex = 10;
			this.splitterLeft.TabStop = false;
			this.splitterLeft.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Index = 1;
			this.editMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.cutMenuItem,
																				this.copyMenuItem,
																				this.pasteMenuItem,
																				this.deleteMenuItem});
			this.editMenuItem.Text = "&Edit";
			this.editMenuItem.Select += new System.EventHandler(this.OnEditMenuSelect);
			// 
			// copyMenuItem
			// 
			this.copyMenuItem.Index = 1;
			this.copyMenuItem.Text = "C&opy";
			this.copyMenuItem.Click += new System.EventHandler(this.OnEditCopy);
			this.copyMenuItem.Select += new System.EventHandler(this.OnEditCopySelect);
			// 
			// pasteMenuItem
			// 
			this.pasteMenuItem.Index = 2;
			this.pasteMenuItem.Text = "&Paste";
			this.pasteMenuItem.Click += new System.EventHandler(this.OnEditPaste);
			this.pasteMenuItem.Select += new System.EventHandler(this.OnEditPasteSelect);
			// 
			// schemaSeparatorMenuItem
			// 
			this.schemaSeparatorMenuItem.Index = 7;
			this.schemaSeparatorMenuItem.Text = "-";
			this.schemaSeparatorMenuItem.Select += new System.EventHandler(this.OnSchemaSeparatorSelect);
			// 
			// imageListToolBar
			// 
			this.imageListToolBar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListToolBar.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imagesToolBar.ImageStream")));
			this.imageListToolBar.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// dataSetsButton
			// 
			this.dataSetsButton.ImageIndex = 3;
			this.dataSetsButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.dataSetsButton.ToolTipText = "Shows or hides the DataSetDefs window";
			// 
			// panelRight
			// 
			this.panelRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelRight.Location = new System.Drawing.Point(528, 25);
			this.panelRight.Name = "panelRight";
			this.panelRight.Size = new System.Drawing.Size(40, 285);
			this.panelRight.TabIndex = 6;
			// 
			// panelTop
			// 
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(37, 25);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(486, 16);
			this.panelTop.TabIndex = 12;
			// 
			// toolBarMain
			// 
			this.toolBarMain.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBarMain.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																				   this.openButton,
																				   this.saveButton,
																				   this.toolBarSeparator,
																				   this.schemaGraphButton,
																				   this.tablesButton,
																				   this.dataSetsButton,
																				   this.relationsButton,
																				   this.connectionsButton,
																				   this.databaseTablesButton});
			this.toolBarMain.DropDownArrows = true;
			this.toolBarMain.ImageList = this.imageListToolBar;
			this.toolBarMain.Name = "toolBarMain";
			this.toolBarMain.ShowToolTips = true;
			this.toolBarMain.Size = new System.Drawing.Size(568, 25);
			this.toolBarMain.TabIndex = 5;
			this.toolBarMain.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBarMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnMainToolBarClick);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.fileMenuItem,
																				this.editMenuItem,
																				this.viewMenuItem,
																				this.schemaMenuItem,
																				this.windowMenuItem,
																				this.helpMenuItem});
			// 
			// schemaMenuItem
			// 
			this.schemaMenuItem.Index = 3;
			this.schemaMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				this.connectMenuItem,
																				this.importMenuItem,
																				this.addAbsentObjectsMenuItem,
																				this.schemaDiffSeparatorMenuItem,
																				this.compareDbMenuItem,
																				this.verifyMenuItem,
																				this.clearSchemaMenuItem,
																				this.schemaSeparatorMenuItem,
																				this.optionsMenuItem});
			this.schemaMenuItem.Text = "&Schema";
			this.schemaMenuItem.Select += new System.EventHandler(this.OnSchemaMenuSelect);
			// 
			// addAbsentObjectsMenuItem
			// 
			this.addAbsentObjectsMenuItem.Index = 2;
			this.addAbsentObjectsMenuItem.Text = "Add absent database objects...";
			this.addAbsentObjectsMenuItem.Click += new System.EventHandler(this.OnAddAbsentObjects);
			this.addAbsentObjectsMenuItem.Select += new System.EventHandler(this.OnAddAbsentObjectsSelect);
			// 
			// schemaDiffSeparatorMenuItem
			// 
			this.schemaDiffSeparatorMenuItem.Index = 3;
			this.schemaDiffSeparatorMenuItem.Text = "-";
			// 
			// compareDbMenuItem
			// 
			this.compareDbMenuItem.Index = 4;
			this.compareDbMenuItem.Text = "Compare schema with database structure...";
			this.compareDbMenuItem.Click += new System.EventHandler(this.OnCompareDbStructure);
			this.compareDbMenuItem.Select += new System.EventHandler(this.OnCompareDbStructureSelect);
			// 
			// designerTimer
			// 
			this.designerTimer.Interval = 50;
			this.designerTimer.Tick += new System.EventHandler(this.OnTimer);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(568, 330);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.splitterBottom,
																		  this.splitterTop,
																		  this.panelTop,
																		  this.panelBottom,
																		  this.panelClients,
																		  this.splitterRight,
																		  this.splitterLeft,
																		  this.panelLeft,
																		  this.panelRight,
																		  this.toolBarMain,
																		  this.statusBar});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "Untitled - VelteNor DataObjects Schema Designer";
			this.Resize += new System.EventHandler(this.OnResize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.MenuStart += new System.EventHandler(this.OnMenuStart);
			this.MenuComplete += new System.EventHandler(this.OnMenuComplete);
			this.panelClients.ResumeLayout(false);
			this.tabsPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.hintStatusPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.schemaStatusPanel)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Main entry point
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Only the first argument is checked. The value "remoting" marks hosted mode and
			// starts the form minimized. Any other arguments are ignored.
			MainForm a = new MainForm();
			if (args.Length > 0)
			{
				if (args[0] == "remoting")
				{
					a.IsRemoting = true;
					a.WindowState = FormWindowState.Minimized;
				}
			}
			// Runs the message loop. OnLoad then finishes setup, reading shared memory first when
			// IsRemoting was set above.
			Application.Run(a);
		}

		/// <summary>
		/// WM_CLOSE goes through OnFileExit until it has decided to exit, so the save prompt and
		/// settings persistence in OnClosing run once before Application.Exit. Cancelling the prompt
		/// leaves the window open.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_CLOSE && !exiting)
			{
				EventArgs e = new EventArgs();
				OnFileExit(this, e);
				// Returning without calling base keeps the window alive here. It closes only if
				// OnFileExit goes on to call Application.Exit.
				return;
			}
			else
			{
				base.WndProc (ref m);
			}
		}

		#region Member Functions...
		/// <summary>
		/// Builds "DisplayName - product", adding " - object name" when a tab shows an object. The
		/// title is assigned only when the text changes.
		/// </summary>
		internal void UpdateTitle()
		{
			string a = WindowTitle;
			string b = SelectedObjectName;
			if (b != null && b != "") a += " - " + b;
			if (a != this.Text) this.Text = a;
		}

		/// <summary>
		/// Returns true only when the dialog is confirmed and Save succeeds. An empty dialog name
		/// is seeded with the untitled text first. On success it updates the title and the
		/// recent-files list, and clears the modified flag only in standalone mode, since a hosted
		/// schema has not yet reached the host.
		/// </summary>
		private bool SaveSchemaAs()
		{
			if (saveFileDialog.FileName == "")
			{
				saveFileDialog.FileName = Consts.strUntitled;
			}
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				bool a = true;
				try
				{
					this.Cursor = Cursors.WaitCursor;
					schemaFileName = saveFileDialog.FileName;
					if (schemaFileName != null)
					{
						currentSchema.Save(schemaFileName);
						schemaFileName = saveFileDialog.FileName;
						string b = SelectedObjectName;
						if (b != "")
						{
							this.Text = WindowTitle + " - " + b;
						}
						else
						{
							this.Text = WindowTitle;
						}
						C1.Data.Designer.Common.ApplicationServices.AddToRecentFilesList(schemaFileName);
						if (controlName == "" || controlName == null) Designer.SetModified(false);
					}
					else
					{
						a = false;
					}
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format(Consts.strErrorSavingSchema, e.Message), Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					a = false;
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
				return a;
			}
			else
			{
				return false;
			}
		}

		private bool SaveSchema()
		{
			// The schema is validated before every save. With errors, Yes saves anyway, No returns
			// true without saving (so a pending close or open goes on), and Cancel opens the
			// verification output and returns false.
			SchemaChecker a = new SchemaChecker(currentSchema);
			a.ValidateSchema();
			DialogResult b;
			if (a.ErrorCount > 0)
			{
				b = MessageBox.Show(Consts.strVerificationFailed, Consts.strProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning );
				if (b == DialogResult.Cancel)
				{
					OnVerification(null, null);
					return false;
				}
				else if (b == DialogResult.No)
				{
					return true;
				}
			}
			bool c = true;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			try
			{
				// A named file and hosted mode are independent, so one call can write both the
				// file and the host copy. Only when neither applies is the Save As dialog shown.
				if (schemaFileName.ToString() != "")
				{
					currentSchema.Save(schemaFileName);
					Designer.SetModified(false);
				}
				if (controlName != "")
				{
					// GetBuffer returns the stream's whole internal array, which can be longer
					// than the data written. Reading it back and trimming trailing '\0' characters
					// leaves only the XML text.
					MemoryStream d = new MemoryStream();
					currentSchema.Save( d );
					MemoryStream e = new MemoryStream(d.GetBuffer());
					d.Close ();
					StreamReader f = new StreamReader(e);
					schemaXml = f.ReadToEnd ().TrimEnd ("\0".ToCharArray ());
					f.Close ();
					e.Close ();
					// The XML is written first, then SchemaChanged is flagged. The loop then polls
					// the shared state until the host reports Idle or 30 seconds pass, and blocks
					// the UI thread while it waits.
					DesignerSharedMemory.WriteSchemaFromDesigner(schemaXml);
					schemaSentToDesigner = true;
					DesignerSharedMemory.SetState(DesignerSharedMemory.SharedState.SchemaChanged);
					DateTime start = System.DateTime.Now;
					while ((System.DateTime.Now - start).TotalSeconds < 30)
					{
						if (DesignerSharedMemory.GetState() == DesignerSharedMemory.SharedState.Idle) break;
					}
					schemaSentToDesigner = false;
					// The schema is marked unmodified whether the host answered Idle or the
					// 30-second wait ran out.
					Designer.SetModified(false);
				}
				else if (schemaFileName.ToString() == "")
				{
					c = SaveSchemaAs();
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(string.Format(Consts.strErrorSavingSchema, e.Message), Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				c = false;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
			return c;
		}

		/// <summary>
		/// A true return tells the caller it may go on. With d true the user is asked: Yes returns
		/// what SaveSchema returns, No discards and returns true, Cancel returns false. With d
		/// false the schema is saved without asking.
		/// </summary>
		private bool QuerySaveSchema(bool d)
		{
			if (d)
			{
				DialogResult a = MessageBox.Show(string.Format(Consts.strSchemaModified, Instance.DisplayName), Consts.strProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (a == DialogResult.Yes)
				{
					return SaveSchema();
				}
				else if (a == DialogResult.No)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return SaveSchema();
			}
		}

		private void SetMenuHint(string d)
		{
			hintStatusPanel.Text = d;
		}

		/// <summary>
		/// Empties the four top-level collections without refreshing any view. Callers follow with
		/// RefreshSchemaViews.
		/// </summary>
		internal void ClearSchemaObjects()
		{
            currentSchema.DataSetDefs.Clear();
            currentSchema.Relations.Clear();
            currentSchema.Tables.Clear();
            currentSchema.Connections.Clear();
        }

		/// <summary>
		/// Refills every context list from currentSchema and points an open graph at it. Call this
		/// after currentSchema is replaced or its collections change.
		/// </summary>
		internal void RefreshSchemaViews()
		{
            Designer.FillTables();
            Designer.FillRelations();
            Designer.FillDataSetDefs();
            Designer.FillConnections();
            if (diagramDesignerCtrl != null) diagramDesignerCtrl.SchemaObject = currentSchema;
		}

        /// <summary>
        /// true builds a new graph designer bound to the current schema on each call. false closes
        /// the tab whose SchemaObject is the schema, which is the graph tab. Callers keep the
        /// toolbar button and the menu check in step.
        /// </summary>
        private void ShowSchemaGraph(bool d)
		{
			if (d)
			{
				diagramDesignerCtrl = new DiagramDesignerCtrl();
				diagramDesignerCtrl.SchemaObject = currentSchema;
				diagramDesignerCtrl.InitDone = true;
				diagramDesignerCtrl.ShowInTab ();
			}
			else
			{
				CloseSchemaItemTab(currentSchema);
			}
		}

		/// <summary>
		/// Returns true only when LoadFile gives a non-null schema. A null result returns false
		/// with no message. An exception shows a warning and drops the path from the recent-files
		/// list.
		/// </summary>
		internal bool OpenSchemaFile(string d)
		{
			bool a = false;
			try
			{
				Instance.Cursor = Cursors.WaitCursor;
				try
                {
                    Schema loaded = Schema.LoadFile(d, true);
					if (loaded != null)
					{						
						schemaFileName = d;
						// CloseTabs and the node clear run before currentSchema is swapped, so state tied
						// to the old schema is dropped first.
						Designer.CloseTabs();
						Designer.VerificationTree.Nodes.Clear();
						currentSchema = loaded;
						currentSchema.DesignerInfo = designerContext;
						designerContext.CurrentSchema = currentSchema;
                        RefreshSchemaViews();
						this.Text = WindowTitle;
						C1.Data.Designer.Common.ApplicationServices.AddToRecentFilesList((string) d);
						// When hosted, the freshly opened schema is marked with SetModified(true), because
						// it differs from what the host holds; standalone it matches the file.
						if (controlName == "")
						{
							Designer.SetModified(false);
						}
						else
						{
							Designer.SetModified( true );
						}
						a = true;
					}
				}
				catch (Exception exception)
				{
					MessageBox.Show(string.Format(Consts.strErrorLoadingSchema, exception.Message), Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					a = false;
					C1.Data.Designer.Common.ApplicationServices.RemoveFromRecentFilesList((string) d);
				}
			}
			finally
			{
				Instance.Cursor = Cursors.Default;
			}
			return a;
		}

		/// <summary>
		/// Called near the end of OnLoad. Null or empty XML, in standalone mode or when the host
		/// sent none, gives a new empty Schema. Otherwise the string is written through a
		/// StreamWriter and its buffer is wrapped in a second stream at position 0 for
		/// ReadFromStream.
		/// </summary>
		private void LoadSchemaFromXml()
		{
			if (schemaXml == null || schemaXml == "")
			{
				currentSchema = new Schema();
			}
			else
			{
				MemoryStream d = new MemoryStream();
				StreamWriter f = new StreamWriter(d);
				f.Write(schemaXml);
				f.Close ();
				MemoryStream e = new MemoryStream(d.GetBuffer());
				d.Close ();
				currentSchema = Schema.ReadFromStream(e, true);
				e.Close ();
			}
			// The same two-way link as in the constructor, so that the context and the tool
			// windows work on the new schema.
			currentSchema.DesignerInfo = designerContext;
			designerContext.CurrentSchema = currentSchema;
			RefreshSchemaViews();
			this.Text = WindowTitle;
			if (diagramDesignerCtrl != null) diagramDesignerCtrl.SchemaObject = currentSchema;
		}

		/// <summary>
		/// Selects the tab already showing c. A false return means no designer is open for c.
		/// </summary>
		internal bool ShowSchemaObjectTab(object c)
		{
			SchemaItemDesignerBaseCtrl a = FindSchemaItemDesigner(c);
			if (a != null)
			{
				designerTabs.SelectedTab = a.DesignerTab;
			}
			return (a != null);
		}

		/// <summary>
		/// Linear search by reference equality on SchemaObject. When nothing matches, the loop ends
		/// with b equal to TabCount and null is returned. Every tab's Tag is cast to
		/// SchemaItemDesignerBaseCtrl.
		/// </summary>
		internal SchemaItemDesignerBaseCtrl FindSchemaItemDesigner(object c)
		{
			int b;
			for (b = 0; b < designerTabs.TabCount; b++)
			{
				SchemaItemDesignerBaseCtrl a = (SchemaItemDesignerBaseCtrl)designerTabs.TabPages[b].Tag;
				if (a != null)
				{
					if (a.SchemaObject == c) break;
				}
			}
			return (b < designerTabs.TabCount) ? (SchemaItemDesignerBaseCtrl)designerTabs.TabPages[b].Tag : null;
		}

		internal void CloseSchemaItemTab(object c)
		{
			SchemaItemDesignerBaseCtrl b = FindSchemaItemDesigner (c);
			int a = -1;
			if (b != null)
			{

				// Before removal the selection moves to a neighbour: the tab on the left, or the
				// right one when closing the first. With tabs A, B, C, closing B selects A;
				// closing A selects B.
				a = ((TabControl) b.DesignerTab.Parent).TabPages.IndexOf(b.DesignerTab);
				if (a > 0)
				{
					designerTabs.SelectedIndex = a - 1;
				}
				else if (a == 0 && designerTabs.TabCount > 1)
				{
					designerTabs.SelectedIndex = a + 1;
				}
				b.Visible = false;
				designerTabs.TabPages.Remove(b.DesignerTab);
				// The graph field is cleared so that later code does not treat a disposed control
				// as the open graph.
				if (b == diagramDesignerCtrl) diagramDesignerCtrl = null;
				b.Dispose();
			}
			// When the last tab goes, the tab strip is hidden, the close button is disabled and
			// the title loses its object suffix.
			if (designerTabs.TabCount == 0)
			{
				designerTabs.Visible = false;
				closePageButton.Enabled = false;
				this.Text = WindowTitle;
			}
		}

		internal void CloseAllSchemaItemTabs()
		{
			// RemoveAt shifts the later indices, so the scan restarts after each removal. The loop
			// ends on the first pass that finds only the graph tab, or no tabs at all.
			bool a = true;
			while (a)
			{
				a = false;
				for (int b = 0; b < designerTabs.TabCount; b++)
				{
					SchemaItemDesignerBaseCtrl c = (SchemaItemDesignerBaseCtrl)designerTabs.TabPages[b].Tag;
					if (c != diagramDesignerCtrl)
					{
						designerTabs.TabPages.RemoveAt(b);
						c.Parent = null;
						c.Dispose();
						a = true;
						break;
					}
				}
			}
			if (designerTabs.TabCount == 0)
			{
				designerTabs.Visible = false;
				closePageButton.Enabled = false;
			}
		}

		/// <summary>
		/// Returns true without asking when the ConfirmDelete option is off. Otherwise it returns
		/// true only when the user answers Yes.
		/// </summary>
		internal static bool ConfirmDeleteMessage(string a)
		{
			return !Instance.Options.ConfirmDelete || MessageBox.Show(a, Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Runs on diffThread. It does nothing unless OnCompareDbStructure has set a connection and
		/// a tree.
		/// </summary>
		private static void RunDiff()
		{
			if (diffConnection == null || diffTreeView == null) return;
            DiffChecker checker = new DiffChecker(CurrentSchema, diffConnection, diffIncludeFields, diffIncludeRelations);
			checker.IncludeTables = diffIncludeTables;
			checker.IncludeViews = diffIncludeViews;
			checker.IncludeAliases = diffIncludeAliases;
			// The tree belongs to the UI thread, so it is cleared through BeginInvoke instead of
			// directly from this thread.
			diffTreeView.BeginInvoke (new MethodInvoker (diffTreeView.Nodes.Clear));
			checker.Execute (diffTreeView);
		}

		/// <summary>
		/// Adds the node to the tree directly, so it must run on the thread that owns the tree.
		/// </summary>
		internal static void AddDiffTreeNode(object a, TreeViewEventArgs b)
		{
			diffTreeView.Nodes.Add(b.Node);
		}

		/// <summary>
		/// Has the shape of a CancelEventHandler. It aborts a diff that is still running and, when
		/// it gets args whose Cancel is set, adds an error-icon "aborted" node. Then it closes the
		/// progress form if that form is showing modally. OnCompareDbStructure calls it with nulls
		/// to stop any earlier diff.
		/// </summary>
		internal static void DiffThreadClosing(object c, CancelEventArgs d)
		{
			if (diffThread != null && diffThread.IsAlive)
			{
				diffThread.Abort();
                diffThread = null;
				if (d != null)
				{
					if (d.Cancel)
					{
						TreeNode a = new TreeNode(Consts.strOperationAborted );
						a.ImageIndex = a.SelectedImageIndex = Consts.imgError;
						AddDiffTreeNode (null, new TreeViewEventArgs(a));
					}
				}
			}
			if (diffProcessForm != null && diffProcessForm.Modal)
			{
				diffProcessForm.Close();
			}
		}

		/// <summary>
		/// Copies the status text to the progress form only while that form is showing modally.
		/// </summary>
		internal static void UpdateDiffProgress(object c, DiffProgressEventArgs d)
		{
			if (diffProcessForm != null && diffProcessForm.Modal)
			{
				diffProcessForm.statusLabel.Text = d.StatusText;
			}
		}

		/// <summary>
		/// Recomputes one edge of panelClients from the splitter that moved. A hidden splitter
		/// counts as zero width, and the form edge takes the place of a hidden right or bottom
		/// splitter. Example: left splitter at 180 and 5 wide, right splitter at 600: Left = 185,
		/// Width = 600 - 180 - 5 = 415.
		/// </summary>
		internal void OnSplitterMoved(object c, SplitterEventArgs d)
		{
			if (c == splitterLeft)
			{
				int f = (splitterLeft.Visible) ? splitterLeft.Width : 0;
				panelClients.Left = splitterLeft.Left + f;
				if (splitterRight.Visible)
                {
					panelClients.Width = splitterRight.Left - splitterLeft.Left - f;
				}
				else
                {
					panelClients.Width = this.ClientSize.Width - splitterLeft.Left - f;
				}
			}
			else if (c == splitterRight)
			{
				int e = (splitterLeft.Visible) ? splitterLeft.Width : 0;
				if (splitterRight.Visible)
                {
					panelClients.Width = splitterRight.Left - splitterLeft.Left - e;
				}
				else
                {
					panelClients.Width = this.ClientSize.Width - splitterLeft.Left - e;
				}
			}
			else if (c == splitterBottom)
			{
				int g = (splitterTop.Visible) ? splitterTop.Height : 0;
				if (splitterBottom.Visible)
                {
					panelClients.Height = splitterBottom.Top - splitterTop.Top - g;
				}
				else
                {
					panelClients.Height = this.ClientSize.Height - splitterTop.Top - g - statusBar.Height;
				}
			}
			else if (c == splitterTop)
			{
				// The top edge goes just under the top splitter, and the height runs down to the
				// bottom splitter.
				panelClients.Top = splitterTop.Height + splitterTop.Top;
				panelClients.Height = splitterBottom.Top - splitterTop.Height - splitterTop.Top;
			}
		}

		/// <summary>
		/// The same arithmetic as OnSplitterMoved, applied to all four sides at once. OnLoad and
		/// OnOptions also call it directly after showing or hiding the bars. Example with the
		/// bottom splitter hidden and the status bar shown: 330 - 25 - 5 - 20 = 280 high.
		/// </summary>
		private void OnResize(object a, System.EventArgs e)
		{
			int left, top;
			int width = 0;
			int height = 0;
			int hm = 0, vm = 0;
			if (splitterLeft.Visible)
			{
				left = splitterLeft.Left + splitterLeft.Width;
				hm = splitterLeft.Width;
			}
			else
			{
				left = 0;
			}
			if (splitterTop.Visible)
			{
				top = splitterTop.Height + splitterTop.Top;
				vm = splitterTop.Height;
			}
			else
			{
				top = 0;
			}
			if (splitterRight.Visible)
			{
				width = splitterRight.Left - splitterLeft.Left - hm;
			}
			else
			{
				width = this.ClientSize.Width - splitterLeft.Left - hm;
			}
			if (splitterBottom.Visible)
			{
				height = splitterBottom.Top - splitterTop.Top - vm;
			}
			else
			{
				if (statusBar.Visible)
				{
					height = this.ClientSize.Height - splitterTop.Top - vm - statusBar.Height;
				}
				else
				{
					height = this.ClientSize.Height - splitterTop.Top - vm;
				}
			}
			panelClients.SetBounds(left, top, width, height);
		}

		/// <summary>
		/// Open designer tabs are closed only when the import dialog returns OK.
		/// </summary>
		private void OnImportPopulate(object a, System.EventArgs e)
		{
			DbImportForm dbImpForm = new DbImportForm();
			if (dbImpForm.ShowDialog() == DialogResult.OK)
			{
				Designer.CloseTabs();
			}
		}


		private void OnFileSaveAs(object a, System.EventArgs e)
		{
			this.SaveSchemaAs();
		}

		/// <summary>
		/// Shared by the Window menu and the tab context menu. In the Window menu the tab entries
		/// come after three fixed items, so menu index 3 selects tab 0. In the context submenu the
		/// indices match the tabs directly.
		/// </summary>
		private void OnWindowItemClick (object sender, EventArgs e)
		{
			MenuItem m = (MenuItem) sender;
			int i = m.Index;
			if (m.Parent == windowMenuItem)
			{
				i -= 3;
			}
			designerTabs.SelectedIndex = i;
		}

		private void OnWindowMenuSelect(object a, System.EventArgs e)
		{
			SetMenuHint(Consts.strEdit_Copy);
		}

		private void OnCloseWindow(object a, System.EventArgs e)
		{
			// Nothing to close without tabs. Closing the graph tab, whose object is the schema,
			// also releases the toolbar button.
			if (designerTabs.TabPages.Count == 0) return;
			if (SelectedSchemaObject == currentSchema)
			{
				schemaGraphButton.Pushed = false;
			}
			CloseSchemaItemTab(SelectedSchemaObject);
		}

		/// <summary>
		/// Each tab page keeps its designer in Tag rather than as a child control. Selecting a tab
		/// clears designerHost and moves that designer into it, filling the host. A negative index
		/// means nothing is selected.
		/// </summary>
		private void OnTabSelected(object a, System.EventArgs e)
		{
			if (designerTabs.SelectedIndex < 0) return;
			SchemaItemDesignerBaseCtrl b = (SchemaItemDesignerBaseCtrl) designerTabs.SelectedTab.Tag;
			designerHost.Controls.Clear();
			b.Visible = true;
			b.Parent = designerHost;
			b.Dock = DockStyle.Fill;
			b.BringToFront();
			UpdateTitle();
		}

		/// <summary>
		/// Tabs are closed before the collections are emptied. The schema is then marked modified,
		/// the views are refilled and both output trees are cleared.
		/// </summary>
		private void OnSchemaClear(object a, System.EventArgs e)
		{
			Designer.CloseTabs();
			ClearSchemaObjects();
			Designer.SetModified(true);
			RefreshSchemaViews();
			OutputCtrl output = (OutputCtrl) verificationCtrl.ItemsControl;
			output.diffTree.Nodes.Clear();
			output.verificationTree.Nodes.Clear();
		}

		private void OnWindowCloseAll(object a, System.EventArgs e)
		{
            Designer.CloseTabs();
		}

		private void OnFileOpen(object a, System.EventArgs e)
		{
			// The prompt appears only when IsModified is set and the schema has content, so an empty
			// schema is replaced without asking.
			if (Designer.IsModified && HasSchemaObjects)
			{
				if (!QuerySaveSchema(true)) return;
			}
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.OpenSchemaFile(openFileDialog.FileName);
			}
		}

		/// <summary>
		/// Each Select handler shows a one-line hint in the status bar for the highlighted item.
		/// Separators and top-level menus clear the hint, and OnMenuComplete clears it when the
		/// menu closes.
		/// </summary>
		private void OnFileExitSelect(object a, System.EventArgs e)
		{
			SetMenuHint(Consts.strFile_Exit);
		}

		private void OnFileOpenSelect(object a, System.EventArgs e)
		{
			SetMenuHint(Consts.strFile_Open);
		}

		private void OnFileExit(object a, System.EventArgs e)
		{
			CancelEventArgs c = new CancelEventArgs(false);
			OnClosing (null, c);
			if (!c.Cancel)
            {
				// OnClosing has run: the WM_CLOSE and Closing that Application.Exit brings about
				// close the form without running it again.
				exiting = true;
				Application.Exit();
			}
		}

		/// <summary>
		/// OnFileExit calls this with a null sender, and the form's Closing event calls it too.
		/// Here a non-empty schema status panel is the sign of unsaved changes. Yes saves, and a
		/// failed save cancels the close. No goes on. Cancel keeps the window open.
		/// </summary>
		private void OnClosing(object a, System.ComponentModel.CancelEventArgs e)
		{
            e.Cancel = false;
			if (exiting) return;
			if (schemaStatusPanel.Text != "")
			{
				DialogResult result = MessageBox.Show(string.Format(Consts.strSchemaModified, Instance.DisplayName), Consts.strProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (result == DialogResult.Yes)
				{
					if (!SaveSchema())
					{
						e.Cancel = true;
					}
				}
				if (result == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}
			if (!e.Cancel)
			{
                // Only a close that was not cancelled stores options, window state, the
                // recent-files list, tool window visibility and whether the graph is shown.
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ToolBar", Options.ShowToolBar);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("StatusBar", Options.ShowStatusBar);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ApplyRelationships", Options.ApplyRelationships);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ConfirmDelete", Options.ConfirmDelete);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("AutoCreateFields", Options.AutoCreateFields);
                C1.Data.Designer.Common.ApplicationServices.SaveFormState(this);
                C1.Data.Designer.Common.ApplicationServices.SaveMruList("Recent");
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ShowTables", entitiesListCtrl.Visible);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ShowDataSets", diagramsListCtrl.Visible);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ShowRelations", relationshipsListCtrl.Visible);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ShowConnections", connectionsListCtrl.Visible);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ShowDBTables", tablesListCtrl.Visible);
                C1.Data.Designer.Common.ApplicationServices.SetRegValue("ShowGraph", Designer.IsGraphShown(currentSchema));
				// Tells the host that the designer is exiting: Exiting when a schema handover is
				// in progress, ExitingWithoutAsk otherwise.
				DesignerSharedMemory.SetState(schemaSentToDesigner ? DesignerSharedMemory.SharedState.Exiting : DesignerSharedMemory.SharedState.ExitingWithoutAsk);
            }
		}

		private void OnAbout(object a, System.EventArgs e)
		{
			AboutForm f = new AboutForm();
			f.ShowDialog();
		}

		private void OnMenuComplete (object sender, EventArgs e)
		{
			hintStatusPanel.Text = "";
		}

		private void OnFileSaveAsSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strFile_SaveAs);
		}

		private void OnFileSaveSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strFile_Save);
		}

		private void OnFileReopenSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strFile_Reopen);
		}

		private void OnEditCutSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strEdit_Cut);
		}

		private void OnHelpAboutSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strHelp_About);
		}

		private void OnHelpOpenSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strHelp_Contents);
		}

		private void OnWindowCloseSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strWindow_Close);
		}

		private void OnWindowCloseAllSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strWindow_CloseAll);
		}

		private void OnWindowSeparatorSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
		}

		private void OnSchemaSeparatorSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
		}

		private void OnFileSeparatorSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
		}

		private void OnEditCopySelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strEdit_Copy);
		}

		private void OnEditPasteSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strEdit_Paste);
		}

		private void OnEditDeleteSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strEdit_Delete);
		}

		/// <summary>
		/// Before the View menu opens, the check marks are recomputed from the real visibility of
		/// the tool windows and from whether any tab holds the graph designer.
		/// </summary>
		private void OnViewMenuSelect (object sender, EventArgs e)
		{			
			SetMenuHint("");
			viewTablesMenuItem.Checked = entitiesListCtrl.Visible;
			viewDataSetsMenuItem.Checked = diagramsListCtrl.Visible;
			viewRelationsMenuItem.Checked = relationshipsListCtrl.Visible;
			viewConnectionsMenuItem.Checked = connectionsListCtrl.Visible;
			viewDatabaseTablesMenuItem.Checked = tablesListCtrl.Visible;
			viewOutputMenuItem.Checked = verificationCtrl.Visible;
            bool f = false;
            for (int i = 0; i < designerTabs.TabPages.Count; i++ )
            {
				Control c = designerTabs.TabPages[i].Tag as Control;
				if (c == diagramDesignerCtrl)
				{
					f = true;
					break;
				}
            }
			viewSchemaGraphMenuItem.Checked = f;
		}

		private void OnEditMenuSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
			// Every edit command starts disabled and is enabled only by the branch that matches
			// the active control's type. The branches are tried in order, so a DiagramEntityCtrl
			// never reaches the general UserControl branch.
			cutMenuItem.Enabled = false;
			copyMenuItem.Enabled = false;
			pasteMenuItem.Enabled = false;
			deleteMenuItem.Enabled = false;
			Control c = this.ActiveControl;
			if (c != null)
			{
				if (c is PropertyGrid)
				{
					cutMenuItem.Enabled = false;
					copyMenuItem.Enabled = false;
					deleteMenuItem.Enabled = false;
					pasteMenuItem.Enabled = false;
					PropertyGrid f = (PropertyGrid) c;
					Type type = null;
					if (f.SelectedGridItem != null)
					{
						type = f.SelectedGridItem.PropertyDescriptor.PropertyType;
						// In a PropertyGrid only string, int, double, Int64 and float properties
						// allow Copy. Cut and Delete also need a property not named "Name".
						// Example: a string Name property enables Copy only.
						if (type == typeof(string)
							|| type == typeof(int)
							|| type == typeof(double)
							|| type == typeof(Int64)
							|| type == typeof(float) )
						{
							if (f.SelectedGridItem.PropertyDescriptor.Name != "Name")
							{
								cutMenuItem.Enabled = true;
								deleteMenuItem.Enabled = true;
							}
							copyMenuItem.Enabled = true;
						}
					}
					IDataObject d = Clipboard.GetDataObject();
					// Paste needs a selected simple-typed property and clipboard data in that
					// property's type.
					pasteMenuItem.Enabled = type != null && d != null && d.GetDataPresent(type);
				}
				else if (c is ToolWindowBaseCtrl)
				{
					ToolWindowBaseCtrl w = (ToolWindowBaseCtrl) c;
					// The tool window computes its own context-menu states, and these items copy
					// them.
					w.PrepareContextMenu();
					cutMenuItem.Enabled = w.menuCut.Enabled;
					copyMenuItem.Enabled = w.menuCopy.Enabled;
					pasteMenuItem.Enabled = w.menuPaste.Enabled;
					deleteMenuItem.Enabled = w.menuDelete.Enabled;
				}
				else if (c is BaseCollectionEditorCtrl)
				{
					BaseCollectionEditorCtrl w = (BaseCollectionEditorCtrl) c;
					cutMenuItem.Enabled = w.CanCutSelected;
					copyMenuItem.Enabled = w.CanCopySelected;
					pasteMenuItem.Enabled = w.CanPaste;
					deleteMenuItem.Enabled = w.CanRemoveSelected;
				}
				else if (c is DiagramEntityCtrl)
				{
					DiagramEntityCtrl entity = (DiagramEntityCtrl) c;
					cutMenuItem.Enabled = entity.Designer.CanCut;
					copyMenuItem.Enabled = entity.Designer.CanCopy;
					pasteMenuItem.Enabled = entity.Designer.CanPaste;
					deleteMenuItem.Enabled = entity.Designer.CanDelete;
				}
				else if (c is UserControl && c.Parent != null)
				{
					// Finds the owning DiagramDesignerCtrl: the parent of an ObjectInspectorCtrl,
					// or the grandparent of a control named "panelDesigner". Any other user
					// control leaves every item disabled.
					DiagramDesignerCtrl dd = null;
					if (c is ObjectInspectorCtrl)
					{
						dd = (DiagramDesignerCtrl) c.Parent;
					}
					if (c.Name == "panelDesigner")
					{
						dd = (DiagramDesignerCtrl) c.Parent.Parent;
					}
					if (dd != null)
					{
						cutMenuItem.Enabled = dd.CanCut;
						copyMenuItem.Enabled = dd.CanCopy;
						pasteMenuItem.Enabled = dd.CanPaste;
						deleteMenuItem.Enabled = dd.CanDelete;
					}
				}
			}
		}

		private void OnFileMenuSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
		}

		private void OnSchemaMenuSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
		}

		private void OnHelpMenuSelect (object sender, EventArgs e)
		{
			SetMenuHint("");
		}

		private void OnConnectSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_ConnectToDb);
		}

		private void OnImportSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_Import);
		}

		private void OnVerifySelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_Verify);
		}

		private void OnClearSchemaSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_Clear);
		}

		private void OnOptionsSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_Options);
		}

		private void OnViewTablesSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strView_Tables);
		}

		private void OnViewDataSetsSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strView_DataSetDefs);
		}

		private void OnViewRelationsSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strView_Relations);
		}

		private void OnViewDatabaseTablesSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strView_DatabaseTables);
		}

		private void OnViewConnectionsSelect (object sender, EventArgs e)
		{
			SetMenuHint(Consts.strView_Connections);
		}

		/// <summary>
		/// The branches are separate ifs, but only one button can match. For the toggle buttons,
		/// Pushed is passed as the requested visibility of the matching window.
		/// </summary>
		private void OnMainToolBarClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == openButton)
			{
				OnFileOpen(null, null);
			}
			if (e.Button == saveButton)
			{
				OnFileSave(null, null);
			}
			if (e.Button == schemaGraphButton)
            {
				ShowSchemaGraph(schemaGraphButton.Pushed);
                viewSchemaGraphMenuItem.Checked = schemaGraphButton.Pushed;
			}
			if (e.Button == tablesButton)
			{
				DockPanel.ShowToolWindow(entitiesListCtrl, tablesButton.Pushed);
			}
			if (e.Button == dataSetsButton)
			{
				DockPanel.ShowToolWindow(diagramsListCtrl, dataSetsButton.Pushed);
			}
			if (e.Button == relationsButton)
			{
				DockPanel.ShowToolWindow(relationshipsListCtrl, relationsButton.Pushed);
			}
			if (e.Button == connectionsButton)
			{
				DockPanel.ShowToolWindow(connectionsListCtrl, connectionsButton.Pushed);
			}
			if (e.Button == databaseTablesButton)
			{
				DockPanel.ShowToolWindow(tablesListCtrl, databaseTablesButton.Pushed);
			}
		}

		private void OnFileSave(object sender, EventArgs e)
		{
			SaveSchema();
		}

		/// <summary>
		/// Runs whenever any menu opens and rebuilds the tab list in the Window menu. Disposing a
		/// MenuItem removes it from its parent, so the count drops until only the three fixed items
		/// are left. Then one item is added per tab, with the selected tab checked.
		/// </summary>
		private void OnMenuStart(object sender, EventArgs e)
		{
			while (windowMenuItem.MenuItems.Count > 3)
			{
				windowMenuItem.MenuItems[3].Dispose();
			}
			for (int i = 0; i < designerTabs.TabCount; i++)
			{
				MenuItem m = new MenuItem(designerTabs.TabPages[i].Text, new EventHandler(OnWindowItemClick));
				windowMenuItem.MenuItems.Add (m);
				if (designerTabs.SelectedIndex == i)
					m.Checked = true;
			}
		}

		private void OnTimer (object sender, EventArgs e)
        {
			if (!DesignerSharedMemory.ComponentNameExists())
			{
				// Once: the timer would go on inside the loop of the save question OnClosing asks.
				designerTimer.Enabled = false;
				Application.Exit();
			}
        }

		private void OnLoad (object sender, EventArgs e)
		{
            // Each option is read with a default of true, passed through ToString, then parsed
            // with bool.Parse.
            Common.ApplicationServices.RegistryPath = "Software\\VelteNor\\Data\\1.0";
            Common.ApplicationServices.LoadMruList("Recent");
            Options.ShowToolBar = bool.Parse(Common.ApplicationServices.GetRegValue("ToolBar", true).ToString());
            Options.ShowStatusBar = bool.Parse(Common.ApplicationServices.GetRegValue("StatusBar", true).ToString());
            Options.ApplyRelationships = bool.Parse(Common.ApplicationServices.GetRegValue("ApplyRelationships", true).ToString());
            Options.ConfirmDelete = bool.Parse(Common.ApplicationServices.GetRegValue("ConfirmDelete", true).ToString());
            Options.AutoCreateFields = bool.Parse(Common.ApplicationServices.GetRegValue("AutoCreateFields", true).ToString());

            if (isRemoting)
            {
				// Hosted start: the component name and the schema XML are read from shared memory,
				// and the timer that watches the host starts before the rest of the setup.
				Cursor.Current = Cursors.WaitCursor;
				new DesignerSharedMemory();
				DesignerSharedMemory.ReadComponentAndSchema(ref controlName, ref schemaXml);
				designerTimer.Enabled = true;
            }

			// The stored window state is read now but applied at the end, after the layout and the
			// schema load.
			FormWindowState a = Common.ApplicationServices.LoadFormState(this);
			try
			{
				if (!isRemoting)
				{
					license = LicenseManager.Validate(typeof(MainForm), this);
				}
			}
			catch
			{
				MessageBox.Show(null, Consts.strExceptionNotLicensed, Consts.strC1DataProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				// The form closes as it is, once loaded: nothing was edited, and settings of a
				// window never shown are not stored.
				exiting = true;
				BeginInvoke(new MethodInvoker(Application.Exit));
				return;
			}
			// The output window always starts hidden. Other tool windows start visible and are
			// hidden only when the stored flag is false. Their toolbar buttons are set here too,
			// since a form started minimized (hosted) may get no VisibleChanged from them.
			DockPanel.ShowToolWindow(verificationCtrl, false);
            bool show = bool.Parse(Common.ApplicationServices.GetRegValue("ShowTables", true).ToString());
            if (!show) DockPanel.ShowToolWindow(entitiesListCtrl, show);
            tablesButton.Pushed = show;
            show = bool.Parse(Common.ApplicationServices.GetRegValue("ShowDataSets", true).ToString());
            if (!show) DockPanel.ShowToolWindow(diagramsListCtrl, show);
            dataSetsButton.Pushed = show;
            show = bool.Parse(Common.ApplicationServices.GetRegValue("ShowRelations", true).ToString());
            if (!show) DockPanel.ShowToolWindow(relationshipsListCtrl, show);
            relationsButton.Pushed = show;
            show = bool.Parse(Common.ApplicationServices.GetRegValue("ShowConnections", true).ToString());
            if (!show) DockPanel.ShowToolWindow(connectionsListCtrl, show);
            connectionsButton.Pushed = show;
            show = bool.Parse(Common.ApplicationServices.GetRegValue("ShowDBTables", true).ToString());
            if (!show) DockPanel.ShowToolWindow(tablesListCtrl, show);
            databaseTablesButton.Pushed = show;
            show = bool.Parse(Common.ApplicationServices.GetRegValue("ShowGraph", true).ToString());
            ShowSchemaGraph(show);
			schemaGraphButton.Pushed = show;
			viewSchemaGraphMenuItem.Checked = show;
            if (!Options.ShowStatusBar)
            {
                statusBar.Visible = false;
            }
            if (!Options.ShowToolBar)
            {
                toolBarMain.Visible = false;
            }
			// The layout is recomputed once the toolbar and status bar have their stored
			// visibility.
			OnResize(null, null);
			// In standalone mode schemaXml is null here, so this installs a new empty schema.
			LoadSchemaFromXml();
			WindowState = a;
			Cursor.Current = Cursors.Default;
		}

		internal void OnConnectClick (object sender, EventArgs e)
		{
			DbConnectForm db = new DbConnectForm();
			db.ShowDialog();
        }

		/// <summary>
		/// Options are copied into the dialog and copied back only on OK. The layout is redone only
		/// when toolbar or status bar visibility actually changed.
		/// </summary>
		private void OnOptions(object sender, EventArgs e)
		{
			OptionsForm f = new OptionsForm();
			f.applyRelationshipsCheckBox.Checked = Options.ApplyRelationships;
			f.toolBarCheckBox.Checked = Options.ShowToolBar;
			f.statusBarCheckBox.Checked = Options.ShowStatusBar;
			f.confirmDeleteCheckBox.Checked = Options.ConfirmDelete;
			f.autoCreateFieldsCheckBox.Checked = Options.AutoCreateFields;
			f.recentFilesCount.Value = C1.Data.Designer.Common.ApplicationServices.MRUCount;
			if (f.ShowDialog() == DialogResult.OK)
			{
				Options.ApplyRelationships = f.applyRelationshipsCheckBox.Checked;
				Options.ShowToolBar = f.toolBarCheckBox.Checked;
				Options.ShowStatusBar = f.statusBarCheckBox.Checked;
				Options.ConfirmDelete = f.confirmDeleteCheckBox.Checked;
				Options.AutoCreateFields = f.autoCreateFieldsCheckBox.Checked;
				C1.Data.Designer.Common.ApplicationServices.MRUCount = (int) f.recentFilesCount.Value;
				bool a = false;
				if (toolBarMain.Visible != Options.ShowToolBar)
				{
					toolBarMain.Visible = Options.ShowToolBar;
					a = true;
				}
				if (statusBar.Visible != Options.ShowStatusBar)
				{
					statusBar.Visible = Options.ShowStatusBar;
					a = true;
				}
				if (a)
				{
					OnResize(null, null);
				}
			}
		}

		/// <summary>
		/// The Reopen submenu is rebuilt each time it opens. An empty list shows one disabled item.
		/// Entries read "&amp;0 path", "&amp;1 path" and so on, so each item's index equals its MRU
		/// position, which OnMRUClick relies on.
		/// </summary>
		private void OnReopenPopup (object sender, EventArgs e)
		{
			reopenMenuItem.MenuItems.Clear ();
			if (C1.Data.Designer.Common.ApplicationServices.MRUList.Count == 0)
			{
				MenuItem m = reopenMenuItem.MenuItems.Add(Consts.strEmpty);
				m.Enabled = false;
				return;
			}
            for (int i = 0; i < C1.Data.Designer.Common.ApplicationServices.MRUList.Count; i++)
			{
				reopenMenuItem.MenuItems.Add("&" + i.ToString() + " " + Common.ApplicationServices.MRUList[i], new EventHandler(OnMRUClick));
			}
		}

		/// <summary>
		/// Uses the clicked item's index as the MRU position. The save prompt appears only for a
		/// modified, non-empty schema, and answering Cancel abandons the open.
		/// </summary>
		private void OnMRUClick (object sender, EventArgs e)
		{
			MenuItem m = (MenuItem) sender;
			int i;
			if (m == null) return;
			i = m.Index;
			if (Designer.IsModified && HasSchemaObjects)
			{
				if (!QuerySaveSchema(true)) return;
			}
			if (i > - 1) this.OpenSchemaFile(Common.ApplicationServices.MRUList[i]);
		}

		/// <summary>
		/// MenuItem does not toggle its own check mark, so each toggle handler flips Checked and
		/// then uses it as the window's new visibility.
		/// </summary>
		private void OnToggleOutputWindow(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			DockPanel.ShowToolWindow(verificationCtrl, viewOutputMenuItem.Checked);
		}

		private void OnToggleTablesWindow(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			DockPanel.ShowToolWindow(entitiesListCtrl, viewTablesMenuItem.Checked);
		}

		private void OnToggleDataSetsWindow(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			DockPanel.ShowToolWindow(diagramsListCtrl, viewDataSetsMenuItem.Checked);
		}

		private void OnToggleRelationsWindow(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			DockPanel.ShowToolWindow(relationshipsListCtrl, viewRelationsMenuItem.Checked);
		}

		private void OnToggleConnectionsWindow(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			DockPanel.ShowToolWindow(connectionsListCtrl, viewConnectionsMenuItem.Checked);
		}

		private void OnViewDatabaseTables(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			DockPanel.ShowToolWindow(tablesListCtrl, viewDatabaseTablesMenuItem.Checked);
		}

		private void OnVerification (object sender, EventArgs e)
		{
			// Each run shows the output window on its verification view and rebuilds the tree from
			// scratch.
			SchemaChecker sc = new SchemaChecker(currentSchema);
			sc.ValidateSchema();
			DockPanel.ShowToolWindow(verificationCtrl, true);
			OutputCtrl output = (OutputCtrl) verificationCtrl.ItemsControl;
            output.SelectVerificationView();
			Designer.VerificationTree.Nodes.Clear();
			TreeNode prevNode = null;
            for (int i = 0; i < sc.Codes.Count; i++)
			{
				TreeNode r = null;
				// Information codes start top-level nodes, and every other code nests under the
				// latest of them. Example: codes info, x, y, info, z give two top-level nodes with
				// two and one children. Each Tag keeps the object the message refers to.
				if (sc.IsInformationCode((int) sc.Codes[i]))
				{
					r = Designer.VerificationTree.Nodes.Add(Consts.FormatCheckMessage(sc, i));
					prevNode = r;
				}
				else
				{
					r = prevNode.Nodes.Add(Consts.FormatCheckMessage(sc, i));
				}
				r.Tag = sc.Targets[i];
				r.ImageIndex = Consts.GetErrorImageIndex((int) sc.Codes[i]);
				r.SelectedImageIndex = r.ImageIndex;
			}
		}

		/// <summary>
		/// Dispatches on the active control's type, like OnEditMenuSelect. For a PropertyGrid, a
		/// non-null value is put on the clipboard, then the property is set to null and the grid is
		/// refreshed.
		/// </summary>
		private void OnEditCut(object sender, EventArgs e)
		{
			Control c = this.ActiveControl;
			if (c is ToolWindowBaseCtrl)
			{
				ToolWindowBaseCtrl w = (ToolWindowBaseCtrl) c;
				w.HandleCutClick(null, null);
			}
			else if (c is BaseCollectionEditorCtrl)
			{
				BaseCollectionEditorCtrl w = (BaseCollectionEditorCtrl) c;
				w.CopySelectedItems();
				w.RemoveSelectedItem();
			}
			else if (c is PropertyGrid)
			{
				PropertyGrid f = (PropertyGrid) c;
				if (f.SelectedGridItem != null)
				{
					object v = f.SelectedGridItem.Value;
					if (v != null)
					{
						Clipboard.SetDataObject(v);
					}
					f.SelectedGridItem.PropertyDescriptor.SetValue(f.SelectedObject, null);
					f.Refresh();
				}
			}
			else if (c is DiagramEntityCtrl)
			{
				DiagramEntityCtrl e1 = (DiagramEntityCtrl) c;
				e1.Designer.Cut();
			}
			else if (c is UserControl && c.Parent != null)
			{
				DiagramDesignerCtrl dd = null;
				if (c is ObjectInspectorCtrl)
				{
					dd = (DiagramDesignerCtrl) c.Parent;
				}
				if (c.Name == "panelDesigner")
				{
					dd = (DiagramDesignerCtrl) c.Parent.Parent;
				}
				if (dd != null)
				{
					dd.Cut();
				}
			}
		}

		/// <summary>
		/// Same dispatch as Cut, without removing anything. A null property value is not copied.
		/// </summary>
		private void OnEditCopy(object sender, EventArgs e)
		{
			Control c = this.ActiveControl;
			if (c is ToolWindowBaseCtrl)
			{
				ToolWindowBaseCtrl w = (ToolWindowBaseCtrl) c;
				w.HandleCopyClick(null, null);
			}
			else if (c is BaseCollectionEditorCtrl)
			{
				BaseCollectionEditorCtrl w = (BaseCollectionEditorCtrl) c;
				w.CopySelectedItems();
			}
			else if (c is PropertyGrid)
			{
				PropertyGrid f = (PropertyGrid) c;
				if (f.SelectedGridItem != null)
				{
					object v = f.SelectedGridItem.Value;
					if (v != null)
					{
						Clipboard.SetDataObject(v);
					}
				}
			}
			else if (c is DiagramEntityCtrl)
			{
				DiagramEntityCtrl e1 = (DiagramEntityCtrl) c;
				e1.Designer.Copy();
			}
			else if (c is UserControl && c.Parent != null)
			{
				DiagramDesignerCtrl dd = null;
				if (c is ObjectInspectorCtrl)
				{
					dd = (DiagramDesignerCtrl) c.Parent;
				}
				if (c.Name == "panelDesigner")
				{
					dd = (DiagramDesignerCtrl) c.Parent.Parent;
				}
				if (dd != null)
				{
					dd.Copy();
				}
			}
		}

		private void OnEditPaste(object sender, EventArgs e)
		{
			Control c = this.ActiveControl;
			if (c is ToolWindowBaseCtrl)
			{
				ToolWindowBaseCtrl w = (ToolWindowBaseCtrl) c;
				w.HandlePasteClick(null, null);
			}
			else if (c is BaseCollectionEditorCtrl)
			{
				BaseCollectionEditorCtrl w = (BaseCollectionEditorCtrl) c;
				w.PasteItems();
			}
			else if (c is PropertyGrid)
			{
				PropertyGrid f = (PropertyGrid) c;
				if (f.SelectedGridItem != null)
				{
					IDataObject d = Clipboard.GetDataObject();
					// Clipboard data is read in the property's own type, so a null result (no data
					// of that type) leaves the property unchanged.
					object v = d.GetData(f.SelectedGridItem.PropertyDescriptor.PropertyType);
					if (v != null)
					{
						// Setting a plain property is enough. A Name change also passes the owning
						// collection and the old name to PasteName.
						if (f.SelectedGridItem.PropertyDescriptor.Name != "Name")
						{
							f.SelectedGridItem.PropertyDescriptor.SetValue(f.SelectedObject, v);
						}
						else
						{
							object oldValue = f.SelectedGridItem.Value;
							// The collection is chosen from the selected object's type. A Name
							// paste on any other type does nothing.
							CollectionBase collection = null;
							if (f.SelectedObject is Table)
							{
								collection = CurrentSchema.Tables;
							}
							else if (f.SelectedObject is Relation)
							{
								collection = CurrentSchema.Relations;
							}
							else if (f.SelectedObject is TableView)
							{
								collection = ((TableView) f.SelectedObject).Diagram.TableViews;
							}
							else if (f.SelectedObject is ViewRelation)
							{
								collection = ((ViewRelation) f.SelectedObject).Diagram.ViewRelations;
							}
							if (collection != null)
							{
								f.SelectedGridItem.PropertyDescriptor.SetValue(f.SelectedObject, v);
								Designer.PasteName(f.SelectedObject, collection, oldValue);
							}
						}
						f.Refresh();
					}
				}
			}
			else if (c is DiagramEntityCtrl)
			{
				DiagramEntityCtrl e1 = (DiagramEntityCtrl) c;
				e1.Designer.Paste();
			}
			else if (c is UserControl && c.Parent != null)
			{
				DiagramDesignerCtrl dd = null;
				if (c is ObjectInspectorCtrl)
				{
					dd = (DiagramDesignerCtrl) c.Parent;
				}
				if (c.Name == "panelDesigner")
				{
					dd = (DiagramDesignerCtrl) c.Parent.Parent;
				}
				if (dd != null)
				{
					dd.Paste();
				}
			}
		}

		/// <summary>
		/// Same dispatch as the other edit handlers. The PropertyGrid branch comes last and sets
		/// the selected property to null.
		/// </summary>
		private void OnEditDelete(object sender, EventArgs e)
		{
			Control c = this.ActiveControl;
			if (c is ToolWindowBaseCtrl)
			{
				ToolWindowBaseCtrl w = (ToolWindowBaseCtrl) c;
				w.HandleDeleteClick(null, null);
			}
			else if (c is BaseCollectionEditorCtrl)
			{
				BaseCollectionEditorCtrl w = (BaseCollectionEditorCtrl) c;
				w.RemoveSelectedItem();
			}
			else if (c is DiagramEntityCtrl)
			{
				DiagramEntityCtrl e1 = (DiagramEntityCtrl) c;
				e1.Designer.Delete();
			}
			else if (c is UserControl && c.Parent != null)
			{
				DiagramDesignerCtrl dd = null;
				if (c is ObjectInspectorCtrl)
				{
					dd = (DiagramDesignerCtrl) c.Parent;
				}
				if (c.Name == "panelDesigner")
				{
					dd = (DiagramDesignerCtrl) c.Parent.Parent;
				}
				if (dd != null)
				{
					dd.Delete();
				}
			}
			else if (c is PropertyGrid)
			{
				PropertyGrid f = (PropertyGrid) c;
				if (f.SelectedGridItem != null)
				{
					f.SelectedGridItem.PropertyDescriptor.SetValue(f.SelectedObject, null);
					f.Refresh();
				}
			}
		}

		/// <summary>
		/// Flips the menu check, opens or closes the graph to match, and moves the toolbar button
		/// to the same state.
		/// </summary>
		private void OnToggleSchemaGraph(object sender, EventArgs e)
		{
			((MenuItem) sender).Checked = !((MenuItem) sender).Checked;
			ShowSchemaGraph(((MenuItem) sender).Checked);
			schemaGraphButton.Pushed = ((MenuItem) sender).Checked;
		}

		/// <summary>
		/// Rebuilt on every popup, with one entry per tab and a check on the selected tab.
		/// </summary>
		private void OnTabsContextMenuPopup(object sender, EventArgs e)
		{
			tabsWindowsMenuItem.MenuItems.Clear();
			for (int i = 0; i < designerTabs.TabCount; i++)
			{
				MenuItem m = new MenuItem(designerTabs.TabPages[i].Text, new EventHandler(OnWindowItemClick));
				tabsWindowsMenuItem.MenuItems.Add (m);
				if (designerTabs.SelectedIndex == i)
					m.Checked = true;
			}
		}

		private void OnViewHelp(object sender, EventArgs e)
		{
			// A help process that is still running is brought to the front instead of starting
			// another.
			if (helpProcess != null && !helpProcess.HasExited)
			{
				BringWindowToTop(helpProcess.MainWindowHandle);
				return;
			}
			RegistryKey key = Registry.LocalMachine.OpenSubKey(DesignResources.AssemblyFoldersKeyPath, false);
			if (key == null)
			{
				MessageBox.Show(Consts.strCouldNotFindHelpFileInfo, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The key's default value must be a string, otherwise nothing happens. A trailing
			// backslash is dropped, then the last path segment is cut off before the help file
			// name is added. Example: "X:\a\b\" becomes "X:\a\b", then "X:\a".
			object value = key.GetValue(null);
			string path = "";
			if (value != null && value is string)
			{
				path = (string) value;
				if (path.Length != 0 && path[path.Length - 1] == '\\')
				{
					path = path.Substring(0, path.Length - 1);
				}
				int i = path.LastIndexOf('\\');
				if (i > -1)
				{
					path = path.Substring(0, i);
				}
				path += Consts.strHelpFileName;
				try
				{
					helpProcess = Process.Start(path);
				}
				catch
				{
					MessageBox.Show(Consts.strCouldNotLoadHelpFile, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void OnCloseToolBarClick(object sender, ToolBarButtonClickEventArgs e)
		{
			Instance.OnCloseWindow(null, null);
		}

		private void OnAddAbsentObjects(object sender, EventArgs e)
		{
			ImportNewFieldsForm f = new ImportNewFieldsForm();
			f.ShowDialog();
		}

		/// <summary>
		/// On OK any running diff is stopped first and the diff view is shown. A Custom connection
		/// type stops here with a warning.
		/// </summary>
		private void OnCompareDbStructure(object sender, EventArgs e)
		{
			DiffToolForm f = new DiffToolForm();
			if (f.ShowDialog() == DialogResult.OK)
			{
				DiffThreadClosing(null, null);
				DockPanel.ShowToolWindow(verificationCtrl, true);
				OutputCtrl output = (OutputCtrl) verificationCtrl.ItemsControl;
				output.SelectDiffView();
				Connection connection = (Connection) f.welcomeScreen.connectionComboBox.SelectedItem;
				if (connection.ConnectionType == ConnectionTypeEnum.Custom)
				{
					MessageBox.Show(Consts.strCantImportDatabaseStructureForCustomProvider, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				diffTreeView = output.diffTree;
				diffConnection = connection;
				diffIncludeFields = f.welcomeScreen.checkBoxFields.Checked;
				diffIncludeRelations = f.welcomeScreen.checkBoxRelations.Checked;
				// The object-type list is read by position: index 0 turns on tables, 1 views, 2
				// aliases.
				diffIncludeTables = f.welcomeScreen.objectTypesList.CheckedIndices.IndexOf(0) > -1;
				diffIncludeViews = f.welcomeScreen.objectTypesList.CheckedIndices.IndexOf(1) > -1;
				diffIncludeAliases = f.welcomeScreen.objectTypesList.CheckedIndices.IndexOf(2) > -1;
				ThreadStart start = new ThreadStart(RunDiff);
				diffThread = new Thread(start);
				diffProcessForm = new DiffProcessForm();
				// The thread is started before ShowDialog, which blocks until DiffThreadClosing or
				// the user closes the progress form.
				diffThread.Start();
				diffProcessForm.ShowDialog();
			}
		}

		private void OnAddAbsentObjectsSelect(object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_AddAbsentObjects);
		}

		private void OnCompareDbStructureSelect(object sender, EventArgs e)
		{
			SetMenuHint(Consts.strSchema_DiffTool);
		}

		internal static Schema CurrentSchema
		{
			get
			{
				return currentSchema;
			}
		}

		internal static SchemaDesignerContext Designer
		{
			get
			{
				return designerContext;
			}
		}

		/// <summary>
		/// Null when no tab is selected or the tab's Tag is not a SchemaItemDesignerBaseCtrl.
		/// </summary>
		internal object SelectedSchemaObject
		{
			get
			{
				if (designerTabs.SelectedTab == null)
				{
					return null;
				}
				SchemaItemDesignerBaseCtrl a = designerTabs.SelectedTab.Tag as SchemaItemDesignerBaseCtrl;
				if (a != null)
				{
					return a.SchemaObject;
				}
				return null;
			}
		}

		/// <summary>
		/// Each cursor or icon property falls back to a stock value when its resource field is
		/// null.
		/// </summary>
		internal System.Windows.Forms.Cursor ViewCursor
		{
			get
			{
				return (viewCursor != null) ? viewCursor : Cursors.Cross;
			}
		}

		internal System.Drawing.Icon AppIcon
		{
			get
			{
				return (appIcon != null) ? appIcon : SystemIcons.Hand;
			}
		}

		internal System.Windows.Forms.Cursor RelationshipCursor
		{
			get
			{
				return (relationshipCursor != null) ? relationshipCursor : Cursors.Default;
			}
		}

		internal System.Windows.Forms.Cursor RelationshipIgnoreCursor
		{
			get
			{
				return (relationshipIgnoreCursor != null) ? relationshipIgnoreCursor : Cursors.No;
			}
		}

		internal static MainForm Instance
		{
			get
			{
				return instance;
			}
		}

		internal SchemaDesignerOptions Options
		{
			get
			{
				return options;
			}
		}

		/// <summary>
		/// Empty when there are no tabs or the selected tab has no object. Otherwise it is the name
		/// from Consts.GetObjectName.
		/// </summary>
		private string SelectedObjectName
		{
			get
			{
				if (designerTabs.TabCount > 0)
				{
					object a = this.SelectedSchemaObject;
					return (a != null) ? Consts.GetObjectName(a) : "";
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// True if any of the four top-level collections has an item. OnFileOpen and OnMRUClick use
		/// it so that an empty schema is replaced without a prompt.
		/// </summary>
		private bool HasSchemaObjects
		{
			get
			{
				return currentSchema.Tables.Count > 0 || currentSchema.DataSetDefs.Count > 0
					|| currentSchema.Relations.Count > 0 || currentSchema.Connections.Count > 0;
			}
		}

		/// <summary>
		/// The file path when there is one. Otherwise the untitled text in standalone mode, or an
		/// empty string when hosted.
		/// </summary>
		internal string DisplayPath
		{
			get
			{
				if ( this.schemaFileName.ToString() != "")
				{
					return schemaFileName.ToString();
				}
				else
				{
					if (controlName == "")
					{
						return Consts.strUntitled;
					}
					else
					{
						return "";
					}
				}
			}
		}

		/// <summary>
		/// Hosted with a file gives "component - path", hosted without a file gives just the
		/// component, standalone with a file gives the path, and standalone without one gives the
		/// untitled text.
		/// </summary>
		internal string DisplayName
		{
			get
			{
				string c = "";
				if (controlName != "")
				{
					c += controlName;
				}
				if (schemaFileName != "")
				{
					if (c != "")
						c += " - " + schemaFileName;
					else 
						c = schemaFileName;
				}
				else if (c == "")
				{
					c = Consts.strUntitled;
				}
				return c;
			}
		}

		/// <summary>
		/// Base title used by UpdateTitle, the save and open paths and CloseSchemaItemTab.
		/// </summary>
		internal string WindowTitle
		{
			get
			{
				return DisplayName + " - " + Consts.strProductName;
			}
		}
		#endregion

		#region Properties...

		internal Schema ActiveSchema
		{
			get
			{
				return currentSchema;
			}
			set
			{
				// The designer info is attached on assignment, and the context takes the schema, so
				// a schema set here is linked to the context both ways.
				currentSchema = value;
				currentSchema.DesignerInfo = designerContext;
				designerContext.CurrentSchema = currentSchema;
			}
		}

		/// <summary>
		/// Main sets it before Application.Run, and OnLoad reads it to choose the hosted or the
		/// licensed standalone start.
		/// </summary>
		internal bool IsRemoting
		{
			get
			{
				return isRemoting;
			}
			set
			{
				isRemoting = value;
			}
		}

		internal DiagramDesignerCtrl DiagramDesigner
		{
			get
			{
				return diagramDesignerCtrl;
			}
		}

		/// <summary>
		/// The same buffer as schemaXml. The shown code reads it only through LoadSchemaFromXml in
		/// OnLoad and refreshes it in SaveSchema.
		/// </summary>
		public System.String SchemaXML
		{
			get
			{
				return schemaXml;
			}

			set
			{
				schemaXml = value;
			}
		}
		/// <summary>
		/// Setting a non-empty name switches the save, modified-flag and title logic to hosted
		/// behaviour.
		/// </summary>
		public System.String ControlName
		{
			get
			{
				return controlName;
			}

			set
			{
				controlName = value;
			}
		}
		#endregion
	}
}
