using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
	/// <summary>
	/// Migration mapping from a legacy lab-system user to a BeltaTia user; New and Delete are hidden and
	/// the source user is read-only.
	/// </summary>
	[DefaultProperty("CdUsuario")]
	[Appearance("caHideActions", AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = ViewItemVisibility.Hide)]
	public class m_RelUsuario : XPLiteObject
	{
		public m_RelUsuario(Session session) : base(session) { }

		private int _CodRelUsuario;
		[Key(true), Browsable(false)]
		public int CodRelUsuario
		{
			get { return _CodRelUsuario; }
			set { SetPropertyValue("CodRelUsuario", ref _CodRelUsuario, value); }
		}

		private m_Usuario _CdUsuario;
		[Indexed(Name = "UK_M_RELUSUARIO_CDUSUARIO", Unique = true)]
		[Appearance("ca_CdUsuario", Enabled = false)]
		public m_Usuario CdUsuario
		{
			get { return _CdUsuario; }
			set { SetPropertyValue<m_Usuario>("CdUsuario", ref _CdUsuario, value); }
		}

		private Usuario _Registro;
		public Usuario Registro
		{
			get { return _Registro; }
			set { SetPropertyValue<Usuario>("Registro", ref _Registro, value); }
		}
	}
}
