/*
 * Persistent group record with a generated integer key and a description of up to 255 characters,
 * which is its display text. It links to Empresa objects through a many-to-many association whose
 * intermediate table is named after the association, "RelEmpresaGrupo".
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module {
    [DefaultClassOptions]
    [DefaultProperty("DescEmpresaGrupo")]
    public class EmpresaGrupo : XPLiteObject {
        int _CodEmpresaGrupo;
        /// <summary>
        /// Key(true) lets the database generate the value on first save, so code should not assign
        /// it; it is hidden from the UI.
        /// </summary>
        [Key(true), Browsable(false)]
        public int CodEmpresaGrupo {
            get { return _CodEmpresaGrupo; }
            set { SetPropertyValue("CodEmpresaGrupo", ref _CodEmpresaGrupo, value); }
        }
        String _DescEmpresaGrupo;
        [Size(255)]
        public string DescEmpresaGrupo {
            get { return _DescEmpresaGrupo; }
            set { SetPropertyValue("DescEmpresaGrupo", ref _DescEmpresaGrupo, value); }
        }

        /// <summary>
        /// XPO fills this collection from the association, so group and Empresa membership are
        /// maintained from either side.
        /// </summary>
        [Association("RelEmpresaGrupo", typeof(Empresa), UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection Empresas {
            get { return GetCollection("Empresas"); }
        }
        public EmpresaGrupo(Session session) : base(session) { }
    }
}
