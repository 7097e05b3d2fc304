/*
 * Adds an "About <product>..." verb to a component's designer verbs; the verb is built once from
 * the AssemblyProductAttribute of the component's assembly. Choosing it calls the component's
 * public ShowAboutBox method through reflection, if that method exists.
 */
using System;
using System.ComponentModel.Design;

namespace C1.Data.Design
{
	public class C1DataComponentDesigner : System.ComponentModel.Design.ComponentDesigner
	{
		private DesignerVerb m_aboutVerb;

		public override DesignerVerbCollection Verbs
		{
			get
			{
				DesignerVerbCollection result = base.Verbs;

				if (m_aboutVerb == null)
				{
					m_aboutVerb = new DesignerVerb("About " + 
						((System.Reflection.AssemblyProductAttribute)System.Reflection.AssemblyProductAttribute.GetCustomAttribute(
								Component.GetType().Assembly,
								typeof(System.Reflection.AssemblyProductAttribute))).Product + "...", 
						new EventHandler(m_aboutVerbHandler));
				}

				// Base.Verbs may hand back the same collection each time, so the verb is added
				// only when it is missing.
				if (result.IndexOf(m_aboutVerb) == -1)
					result.Add(m_aboutVerb);

				return result;
			}
		}

		private void m_aboutVerbHandler(object sender, EventArgs e)
		{
			System.Reflection.MethodInfo mi = Component.GetType().GetMethod("ShowAboutBox");
			if (mi == null) return;
			mi.Invoke(this.Component, null);
		}
	}
}
