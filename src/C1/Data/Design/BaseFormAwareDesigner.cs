using App.Data;

namespace C1.Data.Design
{
	/// <summary>
	/// When the component is first dropped, it is bound to the first Form found in the same
	/// designer container.
	/// </summary>
	public class BaseFormAwareDesigner : C1DataComponentDesigner
	{
		public override void OnSetComponentDefaults()
		{
			base.OnSetComponentDefaults ();

			// check if the component is BindingContextAware...
			BaseFormAwareComponent bcaw = this.Component as BaseFormAwareComponent;
			if (bcaw == null) return;

			// check that the component is sited...
			if (this.Component.Site == null) return;

			System.ComponentModel.IContainer container = this.Component.Site.Container;
			if (container == null) return;

			// search for a Form within the container
			for (int i=0; i < container.Components.Count; i++)
			{
				System.ComponentModel.IComponent comp = container.Components[i];
				if (comp is System.Windows.Forms.Form)
				{
					bcaw.BindingContextCtrl = (System.Windows.Forms.Form) comp;
					break;
				}
			}
		}
	}
}
