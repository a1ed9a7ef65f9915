/*
 * Extends BeltatiaPessoa with aggregated UsuarioDXAF and ImpostoUN collections, a lazily built
 * list of Usuario rows whose UN points here, a tax total, a phone text and a responsible user. New
 * instances get TpoPessoa set to TipoPessoa.Juridica.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using UnicorpLib;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.ExpressApp.DC;

namespace BeltaTia.Module
{
    [DefaultProperty("Identificacao"), DefaultClassOptions]
    public class UnidadeDeNegocio : BeltatiaPessoa
    {
        public UnidadeDeNegocio(Session session) : base(session) { }

        /// <summary>
        /// Aggregated means these UsuarioDXAF rows belong to this object, so they are edited and
        /// deleted along with it.
        /// </summary>
        [Association("BeltatiaUser-UnideDeNegocio", typeof(UsuarioDXAF)), Aggregated]
        public XPCollection<UsuarioDXAF> Usuarios
        {
            get
            {
                return GetCollection<UsuarioDXAF>("Usuarios");
            }
        }
        private XPCollection<Usuario> _UsuariosLims;
        public XPCollection<Usuario> UsuariosLims
        {
            get
            {
                // Built from a plain UN = this criteria rather than an association, and created
                // once per instance; later reads return the same collection object.
                if (_UsuariosLims == null)
                {
                    BinaryOperator BO = new BinaryOperator("UN", this);
                    _UsuariosLims = new XPCollection<Usuario>(this.Session, BO);
                }
                return _UsuariosLims;
            }
        }

        [Association("ImpostosUN-UnidadeDeNegocio", typeof(ImpostoUN)), Aggregated]
        public XPCollection<ImpostoUN> Impostos
        {
            get
            {
                return GetCollection<ImpostoUN>("Impostos");
            }
        }

        private decimal? _ImpostoTotal;
        public decimal ImpostoTotal
        {
            get
            {
                // Sums Valor over the ImpostoUN rows whose UN is this object; Convert.ToDecimal
                // turns the null sum of an empty set into 0.
                if (!_ImpostoTotal.HasValue)
                {
                    object Valor = Session.Evaluate<ImpostoUN>(CriteriaOperator.Parse("Sum(Valor)"),CriteriaOperator.Parse("UN = ?", this));
                    _ImpostoTotal = Convert.ToDecimal(Valor);
                }

                if (!_ImpostoTotal.HasValue)
                    return 0;
                else
                {
                    // The sum is queried again here, so every read runs a fresh evaluation.
                    object Valor = Session.Evaluate<ImpostoUN>(CriteriaOperator.Parse("Sum(Valor)"), CriteriaOperator.Parse("UN = ?", this));
                    _ImpostoTotal = Convert.ToDecimal(Valor);

                    return Convert.ToDecimal(_ImpostoTotal);
                }
            }
        }


        

        

        private string _FoneFax;
        public string FoneFax
        {
            get{return _FoneFax;}
            set{SetPropertyValue<string>("FoneFax", ref _FoneFax, value);}
        }

        private Usuario _Responsavel;
        public Usuario Responsavel
        {
            get
            {
                return _Responsavel;
            }
            set
            {
                SetPropertyValue<Usuario>("Responsavel", ref _Responsavel, value);
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // AfterConstruction runs only for newly created objects, not when saved ones are
            // loaded, so existing records keep their stored TpoPessoa.
            TpoPessoa = TipoPessoa.Juridica;
        }
    }
}
