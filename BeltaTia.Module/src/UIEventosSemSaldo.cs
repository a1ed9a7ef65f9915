using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using System.Security.Cryptography;
using System.Security.Permissions;

using TalnerenLib;
using System.Reflection;
using System.Data.OracleClient;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo.DB.Exceptions;

namespace BeltaTia.Module
{
    /// <summary>
    /// Non-persistent XPO lite object pairing an ItemOBJAtual with a required integer quantity.
    /// Each new instance gets a random Guid key in AfterConstruction. The setters go through
    /// SetPropertyValue, so changes raise XPO change notifications.
    /// </summary>
    [NonPersistent()]
    public class UIEventosSemSaldo : XPLiteObject
    {
        private Guid _Oid;
        [Key(true)]
        public Guid Oid
        {
            get { return _Oid; }
            set { SetPropertyValue("Oid", ref _Oid, value); }
        }

        private ItemOBJAtual _NumItemOBJ;
        public ItemOBJAtual NumItemOBJ
        {
            get { return _NumItemOBJ; }
            set { SetPropertyValue("NumItemOBJ", ref _NumItemOBJ, value); }
        }

        private int _QtdNecessaria;
        public int QtdNecessaria
        {
            get { return _QtdNecessaria; }
            set { SetPropertyValue("QtdNecessaria", ref _QtdNecessaria, value); }
        }

        public UIEventosSemSaldo(Session session) : base(session) { }

        /// <summary>
        /// XPO calls AfterConstruction only for newly created objects. The base call runs first,
        /// and then a fresh Guid gives each new row a distinct key.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Oid = Guid.NewGuid();
        }
    }
}
