/*
 * Lets an app setting turn creating and deleting on or off in two lookup list views. On activation
 * it reads MostrarCadastrosUnimaster from the configuration file and writes the result into the
 * view's AllowNew and AllowDelete lists.
 */
using DevExpress.ExpressApp;
using System.Configuration;

namespace BeltaTia.Module
{
	public class HabilitaCadastrosUnimaster_ViewController : ViewController<ListView>
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		public HabilitaCadastrosUnimaster_ViewController()
		{
			InitializeComponent();
			RegisterActions(components);
		}
		protected override void OnActivated()
		{
			base.OnActivated();

			// Perform various tasks depending on the target View.
			if (View.Id == "ANALISE_LookupListView" || View.Id == "METODO_LookupListView")
			{
				string valueCfg = ConfigurationManager.AppSettings["MostrarCadastrosUnimaster"];

				// Only the exact value "S" enables the actions; a missing setting gives null and
				// leaves them disabled.
				bool HabilitaCadastros = (valueCfg == "S");
				string TextoIndexCadastrosUnimaster = "MostrarCadastrosUnimaster";

				// Clearing first drops any other keys, so this one entry alone decides the
				// permission.
				View.AllowDelete.Clear();
				View.AllowDelete.SetItemValue(TextoIndexCadastrosUnimaster, HabilitaCadastros);

				View.AllowNew.Clear();
				View.AllowNew.SetItemValue(TextoIndexCadastrosUnimaster, HabilitaCadastros);
			}
		}
	}
}
