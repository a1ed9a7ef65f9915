/*
 * Stores one persisted link between an OrdemServico and an Amostra through XPO, keyed by a
 * database-generated integer; each setter routes through SetPropertyValue so the session records
 * the change for the next save.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.Drawing;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo.DB;
using System.Security.Permissions;
using System.Reflection;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Scheduler;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Validation;

namespace BeltaTia.Module
{
    public class OrdemServicoAmostra : XPLiteObject
    {
        int fCodOrdemsServicoAmostra;
        /// <summary>
        /// Key(true) lets the database assign the value on first save, so it stays 0 until then;
        /// Browsable(false) hides it from generated views.
        /// </summary>
        [Key(true)]
        [Browsable(false)]
        public int CodOrdemsServicoAmostra
        {
            get { return fCodOrdemsServicoAmostra; }
            set { SetPropertyValue("CodOrdemsServicoAmostra", ref fCodOrdemsServicoAmostra, value); }
        }

        OrdemServico _codOrdemServico;
        /// <summary>
        /// Unlike Amostra, this reference carries no Association attribute, so XPO treats it as a
        /// plain reference with no paired collection.
        /// </summary>
        public OrdemServico CodOrdemServico
        {
            get { return _codOrdemServico; }
            set { SetPropertyValue("CodOrdemServico", ref _codOrdemServico, value); }
        }

        Amostra _Amostra;
        [Size(15)]
        [Browsable(true)]
        [Association("OrdemServicoAmostra-Amostra")]
        public Amostra Amostra
        {
            get { return _Amostra; }
            set { SetPropertyValue("Amostra", ref _Amostra, value); }
        }

        /// <summary>
        /// Binds the new object to the given session, which later saves it.
        /// </summary>
        public OrdemServicoAmostra(Session session) : base(session) { }

        protected OrdemServicoAmostra() : base() { }

        /// <summary>
        /// Accepts explicit class metadata instead of resolving it from the runtime type.
        /// </summary>
        protected OrdemServicoAmostra(DevExpress.Xpo.Session session, DevExpress.Xpo.Metadata.XPClassInfo classInfo) : base(session, classInfo) { }
    }
}
