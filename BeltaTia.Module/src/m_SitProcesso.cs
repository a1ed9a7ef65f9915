/*
 * Holds a persistent lookup record with a generated key and a name of up to 100 characters, and
 * shows each row by that name. The appearance rule hides New, Edit, Delete and SwitchToEditMode,
 * so rows cannot be created or changed from the user interface.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using TalnerenLib;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using TalnerenLib.DevExpress;
using DevExpress.Data;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraReports.UI;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module
{
	[DefaultProperty("NmSitProcesso")]
	[Appearance("caHideNew",AppearanceItemType="Action",TargetItems="New, Edit, Delete, SwitchToEditMode",Visibility=ViewItemVisibility.Hide)]
	public class m_SitProcesso : DevExpress.Xpo.XPLiteObject
	{
		private int _CdSitProcesso;
		/// <summary>
		/// Key(true) lets the database generate the key, which is hidden from views.
		/// </summary>
		[Browsable(false),Key(true)]
		public int CdSitProcesso
		{
			get { return _CdSitProcesso; }
			set { SetPropertyValue("CdSitProcesso", ref _CdSitProcesso, value); }
		}

		/************************************ Sessão: Mapeamentos das colunas *******************************/
		
		private string _NmSitProcesso;
		/// <summary>
		/// A name longer than 100 characters does not fit the mapped column.
		/// </summary>
		[Size(100)]
		public string NmSitProcesso
		{
            
			get { return _NmSitProcesso; }
			set { SetPropertyValue<string>("NmSitProcesso", ref _NmSitProcesso, value); }
		}

		/********************************** Fim da Sessão: Mapeamentos das colunas **************************/		

        public m_SitProcesso(DevExpress.Xpo.Session session) : base(session) { }
	}
}
