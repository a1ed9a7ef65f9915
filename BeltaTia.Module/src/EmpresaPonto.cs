/*
 * Links a company (Empresa) to a collection point (PontoColeta) through a generated integer key
 * and two references, and exposes the point's identifier as a computed value.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module {
    public class EmpresaPonto : XPCustomObject {
        public EmpresaPonto(Session session) : base(session) {
        }
        private int _CodEmpresaPonto;
        [Browsable(false), Key(true)]
        public int CodEmpresaPonto {
            get {
                return _CodEmpresaPonto;
            }
            set {
                SetPropertyValue("CodEmpresaPonto", ref _CodEmpresaPonto, value);
            }
        }
        private Empresa _CodBusinessPessoa;
        public Empresa CodBusinessPessoa {
            get {
                return _CodBusinessPessoa;
            }
            set {
                SetPropertyValue<Empresa>("CodBusinessPessoa", ref _CodBusinessPessoa, value);
            }
        }
        private PontoColeta _CodPontoColeta;
        public PontoColeta CodPontoColeta {
            get {
                return _CodPontoColeta;
            }
            set {
                SetPropertyValue<PontoColeta>("CodPontoColeta", ref _CodPontoColeta, value);
            }
        }
        /// <summary>
        /// Passes through the point's IDENTPONTO and is computed on each read. When no point is set
        /// it returns null instead of throwing, so a link without a point still displays.
        /// </summary>
        public string IdentPonto {
            get {
                if (CodPontoColeta == null)
                    return null;
                return CodPontoColeta.IDENTPONTO;
            }
        }
    }
}
