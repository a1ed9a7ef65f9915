/*
 * Persistent link from an output variable (CdVs) to an analysis (CodAnali). A unique index on CdVs
 * allows at most one row per variable. The views hide the New and Delete actions and make CdVs
 * read-only, so users change only the linked analysis of existing rows.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp;
using System.ComponentModel;

namespace BeltaTia.Module
{
    [DefaultProperty("CdVs"), DevExpress.ExpressApp.ConditionalAppearance.Appearance("caHideActions", AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = ViewItemVisibility.Hide)]
    public class m_RelAnaliseVarSaida : XPLiteObject
    {
        int fCodRelAnaliseVarSaida;
        [Key(true), Browsable(false)]
        public int CodRelAnaliseVarSaida
        {
            get { return fCodRelAnaliseVarSaida; }
            set { SetPropertyValue("CodRelAnaliseVarSaida", ref fCodRelAnaliseVarSaida, value); }
        }

        m_VarSaida_Full fCdVs;
        /// <summary>
        /// The unique index has this fixed name in schema updates, and the database rejects a
        /// second row with the same CdVs.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("ca_CdVs", Enabled = false), Indexed(Name = "UK_M_RELANALISEVARSAIDA_CDVS", Unique = true)]
        public m_VarSaida_Full CdVs
        {
            get { return fCdVs; }
            set { SetPropertyValue<m_VarSaida_Full>("CdVs", ref fCdVs, value); }
        }

        ANALISE _CodAnali;
        public ANALISE CodAnali
        {
            get { return _CodAnali; }
            set { SetPropertyValue<ANALISE>("CodAnali", ref _CodAnali, value); }
        }

        public m_RelAnaliseVarSaida(Session session) : base(session) { }
    }
}
