/*
 * Persists a pairing of an m_Matriz with a Matriz under a generated integer key. The unique index
 * allows each m_Matriz in at most one row. The appearance rules show that field disabled and hide
 * the New and Delete actions, so views only let the Matriz link of existing rows be edited.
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
    [DefaultProperty("CodMatrizLims")] 
    [Appearance("caHideActions",
        AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = ViewItemVisibility.Hide)]
    public class m_RelMatriz : XPLiteObject
    {
        /// <summary>
        /// As an XPLiteObject it has no deferred-deletion or optimistic-locking fields, so a delete
        /// removes the row and saves do no version check.
        /// </summary>
        public m_RelMatriz(Session session) : base(session) { }

        [Key(true), Browsable(false)]
        public int CodRelMatriz
        {
            get { return _CodRelMatriz; }
            set { SetPropertyValue("CodRelMatriz", ref _CodRelMatriz, value); }
        }

        
        [Indexed(Name="UK_M_RELMATRIZ_CODMATRIZLIMS", Unique=true)] //APENAS UMA DESTAS OCORRENCIAS EXISTIRÁ NO BELTATIA
        [Appearance("ca_CodMatrizLims", Enabled=false)]
        public m_Matriz CodMatrizLims
        {
            get { return _CodMatrizLims; }
            set { SetPropertyValue<m_Matriz>("CodMatrizLims", ref _CodMatrizLims, value); }
        }

        public Matriz CodMatriz
        {
            get { return _CodMatriz; }
            set { SetPropertyValue<Matriz>("CodMatriz", ref _CodMatriz, value); }
        }

        private int _CodRelMatriz;
        private m_Matriz _CodMatrizLims;
        private Matriz _CodMatriz;
    }
}
