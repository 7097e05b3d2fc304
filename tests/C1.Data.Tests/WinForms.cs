using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace C1.Data.Tests
{
	/// <summary>The forms of the program and of the design time as the tests drive them.</summary>
	internal static class WinForms
	{
		/// <summary>A field of o (of its type or a base type), public or not.</summary>
		internal static T Get<T>(object o, string field)
		{
			for (Type type = o.GetType(); ; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (info != null)
					return (T) info.GetValue(o);
			}
		}

		/// <summary>The texts of the nodes, each with its children's in brackets.</summary>
		internal static string Texts(TreeNodeCollection nodes)
		{
			List<string> texts = new List<string>();
			foreach (TreeNode node in nodes)
				texts.Add(node.Nodes.Count > 0 ? node.Text + "(" + Texts(node.Nodes) + ")" : node.Text);
			return string.Join(",", texts.ToArray());
		}

		/// <summary>
		/// Runs test while a timer adds the texts of the message boxes shown to messages and gives
		/// them answer (Cancel from the cancelFrom-th on, so a question asked again and again, or one
		/// no test expects, ends instead of hanging the run); other modal dialogs go to dialog.
		/// </summary>
		internal static void Answering(List<string> messages, Func<DialogResult> answer, int cancelFrom, Action<Form> dialog, Action test)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
				{
					FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (text != null && box.Visible)
					{
						messages.Add((string) text.GetValue(box));
						box.DialogResult = messages.Count < cancelFrom ? answer() : DialogResult.Cancel;
					}
					else if (box.Modal && box.Visible && dialog != null)
						dialog(box);
				}
			};
			timer.Start();
			try
			{
				test();
			}
			finally
			{
				timer.Dispose();
				// Under Mono, the quit that Application.Exit posts outside a message loop would end
				// the next test's first dialog; it is taken here.
				Application.DoEvents();
			}
		}
	}
}
