using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
	/// <summary>
	/// Matrix of the legacy lab system, mapped for migration; New, Edit, Delete and edit mode are hidden.
	/// </summary>
	[DefaultProperty("NmMatriz")]
	[Appearance("caHideNew",AppearanceItemType="Action",TargetItems="New, Edit, Delete, SwitchToEditMode",Visibility=ViewItemVisibility.Hide)]
	public class m_Matriz : DevExpress.Xpo.XPLiteObject
	{
		private int _CdMatriz;
		[Browsable(false),Key(true)]
		public int CdMatriz
		{
			get { return _CdMatriz; }
			set { SetPropertyValue("CdMatriz", ref _CdMatriz, value); }
		}

		private string _NmMatriz;
		[Size(100)]
		public string NmMatriz
		{
			get { return _NmMatriz; }
			set { SetPropertyValue<string>("NmMatriz", ref _NmMatriz, value); }
		}

        public m_Matriz(DevExpress.Xpo.Session session) : base(session) { }
	}
}
