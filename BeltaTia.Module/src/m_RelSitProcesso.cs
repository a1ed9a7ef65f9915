/*
 * Persists a pairing of one m_SitProcesso with a StatusProposta and a StatusContrato under a
 * generated integer key. The unique index keeps each m_SitProcesso in at most one row. The
 * appearance rules show that field disabled and hide New and Delete, so views edit only the two
 * status values of existing rows.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using UnicorpLib;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
    //http://documentation.devexpress.com/#eXpressAppFramework/clsDevExpressExpressAppConditionalAppearanceAppearanceAttributetopic
    [DefaultProperty("CdSitProcesso")]
    [Appearance("caHideActions",
        AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = ViewItemVisibility.Hide)]
    public class m_RelSitProcesso : XPLiteObject
    {
        /// <summary>
        /// Being an XPLiteObject, it has no deferred-deletion or optimistic-locking fields, so a
        /// delete removes the row directly.
        /// </summary>
        public m_RelSitProcesso(Session session) : base(session) { }

        [Key(true), Browsable(false)]
        public int CodRelSitProcesso
        {
            get { return _CodRelSitProcesso; }
            set { SetPropertyValue("CodRelSitProcesso", ref _CodRelSitProcesso, value); }
        }


        [Indexed(Name="UK_M_RELSITPROCESSO_CDSITPROC", Unique=true)] //APENAS UMA DESTAS OCORRENCIAS EXISTIRÁ NO BELTATIA
        [Appearance("ca_CdSitProcesso", Enabled=false)]        
        public m_SitProcesso CdSitProcesso
        {
            get { return _CdSitProcesso; }
            set { SetPropertyValue<m_SitProcesso>("CdSitProcesso", ref _CdSitProcesso, value); }
        }

        /// <summary>
        /// The two status properties are set independently; nothing here keeps them consistent with
        /// each other or with CdSitProcesso.
        /// </summary>
        public StatusProposta StatusProposta
        {
            get { return _StatusProposta; }
            set { SetPropertyValue<StatusProposta>("StatusProposta", ref _StatusProposta, value); }
        }

        public StatusContrato StatusContrato
        {
            get { return _StatusContrato; }
            set { SetPropertyValue<StatusContrato>("StatusContrato", ref _StatusContrato, value); }
        }

        private int _CodRelSitProcesso;
        private m_SitProcesso _CdSitProcesso;
        private StatusProposta _StatusProposta;
        private StatusContrato _StatusContrato;
    }
}
