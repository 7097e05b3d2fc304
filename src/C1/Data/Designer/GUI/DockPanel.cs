/*
 * Splits its area between two tool windows, stacked one above the other with a draggable splitter
 * between them, and keeps their share of the height when the panel is resized. ManualDock wraps
 * each control in a ToolWindowContainerCtrl and, when more than one child is already present,
 * moves those children into a nested DockPanel so that each panel always has at most two halves.
 * The shared ratio field is written by ManualDock, the splitter handler and ShowToolWindow, and
 * read by the Resize handler. ShowToolWindow hides or shows one half, gives its space to the
 * other, and hides the whole panel when neither half is left.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;



using System.Data.SqlClient;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for DockPanel.
	/// </summary>
	public class DockPanel : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Hidden and disabled until ManualDock first places two halves; its 4 px height is
		/// subtracted when the halves are sized.
		/// </summary>
		private System.Windows.Forms.Splitter m_splitter;
		/// <summary>
		/// The half that existed before the latest ManualDock call (possibly a nested DockPanel);
		/// with a Top alignment it is docked below the splitter.
		/// </summary>
		private System.Windows.Forms.Control topControl;
		private System.Windows.Forms.Control bottomControl;
		/// <summary>
		/// Alignment from the last ManualDock call; the splitter handler only recomputes sizes when
		/// it is Top.
		/// </summary>
		private System.Windows.Forms.DockStyle manualAlign;
		/// <summary>
		/// Fraction of the client height given to bottomControl, not topControl: 0.0 means
		/// topControl fills the panel, 1.0 means bottomControl does.
		/// </summary>
		private double topRatio;
		/// <summary>
		/// The dock panel that holds the two controls.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DockPanel()
		{
			InitializeComponent();

			this.topControl = null;
			this.bottomControl = null;
			this.topRatio = 0.0;

			this.Resize += new EventHandler(this.DockPanel_Resize);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
		}


		private void DockPanel_Resize(object sender, System.EventArgs e)
		{
			// Nothing to lay out until a second control has been docked.
			if( bottomControl == null ) return;

			if( topRatio > 0.0 && topRatio < 1.0 )
			{
				if( topControl.Visible && bottomControl.Visible )
				{
					// With ClientSize.Height 400 and topRatio 0.25, topControl gets 300 px and
					// bottomControl 100 px.
					topControl.Height = (int)(((1.0 - topRatio) * this.ClientSize.Height));
					this.bottomControl.Height = (int)((topRatio * this.ClientSize.Height));
				}
				else if( topControl.Visible && (! bottomControl.Visible) )
					topControl.Height = this.ClientSize.Height;
				else if( bottomControl.Visible && (! topControl.Visible) )
					bottomControl.Height = this.ClientSize.Height;

			}
			else if( topRatio == 0.0 && topControl != null && topControl.Visible == true )
				topControl.Height = this.ClientSize.Height;
			else if( topRatio == 1.0 && bottomControl != null && bottomControl.Visible == true )
				bottomControl.Height = this.ClientSize.Height;

			// Widths always follow the client width, whatever the ratio.
			topControl.Width = this.ClientSize.Width;
			bottomControl.Width = this.ClientSize.Width;
		}

		#region Docking Utils
		 
		/// <summary>
		/// Docks the control in manner similar to Visual Basic.NET's manner
		/// </summary>
		/// <param name="actrl">The control to dock</param>
		/// <param name="dockAlign">The alignment for the control</param>
		/// <param name="wh">The optional width and height of container to dock</param>
		public void ManualDock( Control actrl, DockStyle dockAlign, params int[] wh)
		{
			int h = -1;
			// The optional wh array carries width then height; only the height in h affects the
			// layout.
			if(wh.GetLength(0) > 0) {int w = wh[0];}
			if(wh.GetLength(0) > 1) {h = wh[1];}

			Control ctrlToDock = null;

			// An exact type check, so a control that derives from ToolWindowContainerCtrl is still
			// wrapped.
			if(actrl.GetType() != typeof(ToolWindowContainerCtrl))
			{
				ctrlToDock = new ToolWindowContainerCtrl();
				((ToolWindowContainerCtrl)ctrlToDock).Client = actrl;
			}
			else
			{
				ctrlToDock = actrl;
			}

			this.manualAlign = dockAlign;

			Control otherDock = null;
			
			// On an empty panel the new control simply fills it and becomes topControl with ratio
			// 0.
			if(Controls.Count == 0)
			{
				ctrlToDock.Parent = this;
				ctrlToDock.Dock = DockStyle.Fill;
				this.topControl = ctrlToDock;
				this.topRatio = 0;
				return;
			}
			else if(Controls.Count > 1)
			{
				// With more than one child, every non-splitter child is docked again into a new
				// nested DockPanel, so this panel ends up holding just that panel and the new
				// control.
				otherDock = new DockPanel();

				ArrayList arr = new ArrayList();
				for(int i = 0; i < Controls.Count; i++)
				{
					if(Controls[i].GetType() != typeof(Splitter))
						arr.Add(Controls[i]);
				}
				
				for(int i = 0; i < arr.Count; i++)
				{
					((DockPanel)otherDock).ManualDock((Control)arr[i], this.manualAlign);
				}
			}
			else if(Controls.Count == 1)
			{
				otherDock = Controls[0];
			}
			
			// Both controls are detached so their dock style and size can be set before they are
			// added back.
			ctrlToDock.Parent = null;
			otherDock.Parent = null;

			DockStyle dockStyle = DockStyle.Fill;

			// The existing half docks on the side opposite the requested alignment, leaving the
			// requested side to the new control.
			if(dockAlign == DockStyle.Top)		dockStyle = DockStyle.Bottom;
			else if(dockAlign == DockStyle.Bottom)	dockStyle = DockStyle.Top;
			else if(dockAlign == DockStyle.Left)		dockStyle = DockStyle.Right;
			else if(dockAlign == DockStyle.Right)		dockStyle = DockStyle.Left;
			
			otherDock.Dock = dockStyle;

			if(dockStyle == DockStyle.Bottom || dockStyle == DockStyle.Top)
			{
				this.m_splitter.Parent = null;
				this.m_splitter.Visible = true;
				this.m_splitter.Enabled = true;
				this.m_splitter.Dock = dockStyle;
				this.m_splitter.Height = 4;
				this.m_splitter.TabStop = false;

				otherDock.TabIndex = 0;
				this.m_splitter.TabIndex = 1;
				ctrlToDock.TabIndex = 2;
				
				// With ClientSize.Height 400 and h 100, the existing half gets 400 - 100 - 4 = 296
				// px; without h it gets 198.
				if(h > -1)
					otherDock.Height = this.ClientSize.Height - h - 4;
				else
					otherDock.Height = (this.ClientSize.Height / 2) - 2;

				if(dockStyle == DockStyle.Bottom)
				{
					// Only here are the splitter and both halves added back to Controls; the new
					// control is then placed by hand at the top instead of docked.
					Controls.AddRange(new Control[]{this.m_splitter, otherDock, ctrlToDock});
					ctrlToDock.Dock = DockStyle.None;
					ctrlToDock.Left = 0;
					ctrlToDock.Top = ClientRectangle.Top;
					ctrlToDock.Width = this.ClientSize.Width;

					if(h > -1)
						ctrlToDock.Height = h;
					else
						ctrlToDock.Height = (this.ClientSize.Height / 2) - 2;
				}
			}

			this.topControl = otherDock;
			this.bottomControl = ctrlToDock;
			
			// Continuing the example, a height of 100 in 400 gives a ratio of 0.25.
			if(h > -1)
				this.topRatio = (double)h / (double)(this.ClientSize.Height);
			else
				this.topRatio = 0.5;

		}


		public double SplitterPosition
		{
			get
			{
				return this.topRatio;
			}
		}

		void InitializeComponent()
		{
			// 
			// m_splitter
			// 
			this.m_splitter = new System.Windows.Forms.Splitter();
			this.m_splitter.Enabled = false;
			this.m_splitter.Location = new System.Drawing.Point(250, 99);
			this.m_splitter.Size = new System.Drawing.Size(1, 3);
			this.m_splitter.TabIndex = 0;
			this.m_splitter.TabStop = false;
			this.m_splitter.Visible = false;
			this.m_splitter.SplitterMoved += new SplitterEventHandler(this.OnSplitterMoved_GetCursorInfos);
		}

		/// <summary>
		/// Keeps the sizes and the ratio in step with a dragged splitter: the control above the
		/// splitter ends at the splitter's top, and the control below takes what is left after the
		/// splitter.
		/// </summary>
		private void OnSplitterMoved_GetCursorInfos(object sender, SplitterEventArgs e)
		{
			if(manualAlign == DockStyle.Top)
			{
				this.bottomControl.Height = m_splitter.Top - ClientRectangle.Top;
				this.topControl.Height = ClientRectangle.Bottom - m_splitter.Top - m_splitter.Height;
				topRatio = (double)bottomControl.Height / (double)(this.ClientSize.Height);
			}
			m_splitter.Refresh();
		}
		#endregion

		#region Show Hide Tool Window
		/// <summary>
		/// Finds the DockPanel that owns ctrl, either through its ToolWindowContainerCtrl or
		/// directly for a nested DockPanel, then hides or shows that half and sets the ratio so the
		/// Resize handler keeps the new layout.
		/// </summary>
		public static void ShowToolWindow(Control ctrl, bool showIt)
		{
			ToolWindowContainerCtrl ctrlContainer = null;
			if(ctrl is ToolWindowContainerCtrl)
				ctrlContainer = (ToolWindowContainerCtrl)ctrl;
			else if(ctrl.Parent is ToolWindowContainerCtrl)
				ctrlContainer = (ToolWindowContainerCtrl)ctrl.Parent;

			DockPanel dock = null;
			if(ctrlContainer != null)
				dock = ctrlContainer.Parent as DockPanel;

			if(dock == null && ctrl is DockPanel && ctrl.Parent is DockPanel)
				dock = (DockPanel)ctrl.Parent;

			// With no owning DockPanel, ctrl sits in one of the main form's edge panels: that
			// panel and the main form splitter for its side are shown or hidden, and the splitter
			// handler is called so the main form lays itself out again.
			if(dock == null)
			{
				Control ctrlECL = ctrl;
				Control c_con = null;
				Splitter spl = null;

				if(ctrlECL.Parent.Dock == DockStyle.Left) spl = MainForm.Instance.splitterLeft;
				if(ctrlECL.Parent.Dock == DockStyle.Right) spl = MainForm.Instance.splitterRight;
				if(ctrlECL.Parent.Dock == DockStyle.Top) spl = MainForm.Instance.splitterTop;
				if(ctrlECL.Parent.Dock == DockStyle.Bottom) spl = MainForm.Instance.splitterBottom;
				c_con = ctrlECL.Parent;
				if(c_con != null) c_con.Visible = showIt;
				if(spl != null) 
				{
					spl.Visible = showIt;
					MainForm.Instance.OnSplitterMoved(spl, new SplitterEventArgs(0,0,0,0));
				}
				return;
			}

			if(ctrlContainer != null)
			{
				// Client, wrapper and container are all set, so a half shown again does not stay
				// with an invisible client.
				ctrlContainer.Client.Visible = showIt;
				ctrl.Visible = showIt;
				ctrlContainer.Visible = showIt;
			}
			else
			{
				ctrl.Visible = showIt;
			}

			if(showIt == false)
			{
				bool topDockFilled = false, 
					bottomDockFilled = false;

				// Hiding the top half lets a visible bottom half fill the panel, ratio 1.0.
				if(dock.topControl == ctrlContainer ||
					dock.topControl == ctrl)
				{
					dock.m_splitter.Visible = false;

					if(dock.bottomControl != null && dock.bottomControl.Visible)
					{
						dock.bottomControl.Height = dock.Height;
						dock.topRatio = 1.0;
						bottomDockFilled = true;
					}
				}

				if(dock.bottomControl == ctrlContainer ||
					dock.bottomControl == ctrl)
				{
					dock.m_splitter.Visible = false;
					if(dock.topControl != null && dock.topControl.Visible)
					{
						dock.topControl.Height = dock.Height;
						dock.topRatio = 0.0;
						topDockFilled = true;
					}
				}
				
				// If neither half is left visible, the whole panel is hidden the same way, which
				// can climb through nested DockPanels up to a main form edge panel.
				if(! topDockFilled && ! bottomDockFilled)
					ShowToolWindow(dock, false);
			}
			else
			{
				// A hidden parent panel is shown first so the heights below are set on a visible
				// layout.
				if(dock.Visible == false)
					ShowToolWindow(dock, true);

				if(dock.topControl == ctrlContainer ||
					dock.topControl == ctrl)
				{
					if(dock.bottomControl != null && dock.bottomControl.Visible)
					{
						// The other half filling the panel within 1 px means the panel was showing
						// only that half, so the split is restored.
						if(Math.Abs(dock.ClientSize.Height - dock.bottomControl.Height) <= 1)
						{
							// A height kept from before, between 10 px and half the panel, is
							// reused: with Height 400 and 80 px, the bottom half gets 320 and the
							// ratio is 0.8; otherwise both halves get 200 and the ratio is 0.5.
							if(dock.topControl.Height < dock.Height / 2 && dock.topControl.Height > 10)
							{
								dock.topControl.Height = dock.topControl.Height;
								dock.bottomControl.Height = dock.Height - dock.topControl.Height;
								dock.topRatio = (double)dock.bottomControl.Height / (double)dock.ClientSize.Height;
							}
							else
							{
								dock.topControl.Height = dock.Height / 2;
								dock.bottomControl.Height = dock.Height / 2;
								dock.topRatio = 0.5;
							}
						}
						dock.m_splitter.Visible = true;
					}
					else
					{
						// With no visible partner, the shown half fills the panel.
						dock.topControl.Height = dock.ClientSize.Height;
						dock.topRatio = 0.0;
					}
				}

				if(dock.bottomControl == ctrlContainer ||
					dock.bottomControl == ctrl)
				{
					if(dock.topControl != null && dock.topControl.Visible)
					{
						if(Math.Abs(dock.ClientSize.Height - dock.topControl.Height) <= 1)
						{
							if(dock.bottomControl.Height < dock.Height / 2 && dock.bottomControl.Height > 10)
							{
								dock.topControl.Height = dock.Height - dock.bottomControl.Height;
								dock.bottomControl.Height = dock.bottomControl.Height;
								dock.topRatio = (double)dock.bottomControl.Height / (double)dock.ClientSize.Height;
							}
							else
							{
								dock.bottomControl.Height = dock.Height / 2;
								dock.topControl.Height = dock.Height / 2;
								dock.topRatio = 0.5;
							}
						}
						dock.m_splitter.Visible = true;
					}
					else
					{
						dock.bottomControl.Height = dock.ClientSize.Height;
						dock.topRatio = 1.0;
					}
				}
					

			}
		}
		#endregion
	}
}
