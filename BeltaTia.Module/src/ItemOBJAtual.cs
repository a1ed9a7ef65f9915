/*
 * Defines three XPO classes. ItemOBJAtual links two ItemOBJ records and derives balance, billing
 * quantities and values from its contract item, CodItemOBJContrato. It gets those figures by
 * walking ItensExecutados and each item's OsItemOBJExecs. V_HISTINCERTEZA_DXAF is a persistent
 * class keyed by a string PK that holds analysis, method and instrument references, four nullable
 * doubles, and unit and rounding settings. UIEventosConflitos is a non-persistent entry with a
 * start, an end and a planning event, and it is the element type of PlanejamentosSemSaldo.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Validation;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using System.Resources;
using System.Drawing;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp.Reports;
using DevExpress.XtraReports.UI;
using System.Windows.Forms;
using DevExpress.ExpressApp.Web.Editors.ASPx;
using System.Web.UI;
using DevExpress.ExpressApp.Web;
using System.Web;
using System.Net.Mail;
using BeltaTia.Module.DataObjects.Migracao;
using DevExpress.XtraScheduler;
using DevExpress.ExpressApp.Security.Strategy;
using System.Security.Cryptography;

namespace BeltaTia.Module
{
    [VisibleInReports(true)]
    public class ItemOBJAtual : XPLiteObject
    {
        public ItemOBJAtual(Session session) : base(session) { }

        int fNumItemOBJ;
        /// <summary>
        /// Plain Key, not Key(true), so XPO does not generate this value; AfterConstruction assigns
        /// it.
        /// </summary>
        [Key]
        public int NumItemOBJ
        {
            get { return fNumItemOBJ; }
            set { SetPropertyValue("NumItemOBJ", ref fNumItemOBJ, value); }
        }

        ItemOBJ fCodItemOBJ;
        public ItemOBJ CodItemOBJ
        {
            get { return fCodItemOBJ; }
            set { SetPropertyValue("CodItemOBJ", ref fCodItemOBJ, value); }
        }

        /// <summary>
        /// Every computed figure below depends on this reference. When it is null, Saldo,
        /// QtdAmoNColetada and the three value properties return null and QtdAFaturar returns 0.
        /// </summary>
        ItemOBJ fCodItemOBJContrato;
        public ItemOBJ CodItemOBJContrato
        {
            get { return fCodItemOBJContrato; }
            set { SetPropertyValue("CodItemOBJContrato", ref fCodItemOBJContrato, value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // XPO calls AfterConstruction for newly created objects, not for loaded ones. A new
            // object starts with 0, so it takes the next number from the ITEMPROPOSTA sequence,
            // and a number set earlier is kept.
            if (this.NumItemOBJ == 0)
            {
                this.NumItemOBJ = UserFriendlyID.XpoSequencer.GetNextValue(this.Session.DataLayer, "ITEMPROPOSTA");
            }
        }
        /// <summary>
        /// Aggregated makes XPO delete these events together with the item.
        /// </summary>
        [Association("EventoPlanejamentoOBJ-ItemOBJAtual"), Aggregated]
        public XPCollection<EventoPlanejamentoOBJ> Eventos { get { return GetCollection<EventoPlanejamentoOBJ>("Eventos"); } }

        /// <summary>
        /// These executed items are the source for every sum and count in the computed properties
        /// below.
        /// </summary>
        [Association("ItemOrdemServico-ItemObjAtual")]
        public XPCollection<OrdemServicoItemOBJ> ItensExecutados { get { return GetCollection<OrdemServicoItemOBJ>("ItensExecutados"); } }

        [NonPersistent]
        public int? Saldo
        {
            get
            {
                if (this.CodItemOBJContrato == null)
                {
                    return null;
                }
                // Saldo is the contract quantity minus the executed quantity, with uncollected
                // samples added back. For example, with Qtd 10, executed sum 7 and QtdAmoNColetada
                // 2, the result is 10 - (7 - 2) = 5.
                if (this.CodItemOBJContrato.ItemPorDemanda == false)
                {
                    var vItensExecutados = this.Evaluate(CriteriaOperator.Parse("ItensExecutados.Sum(Qtd)"));
                    // The Sum is null when there are no executed items, and then the whole
                    // contract quantity is the balance.
                    if (vItensExecutados != null)
                    {
                        return this.CodItemOBJContrato.Qtd - ((int)vItensExecutados - (this.QtdAmoNColetada ?? 0));
                    }
                    return this.CodItemOBJContrato == null ? 0 : this.CodItemOBJContrato.Qtd;
                }
                else
                {
                    // On-demand contract items have no fixed quantity, so they have no balance.
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts, across every executed item, each exec entry that has a sample link whose sample
        /// STATUSAMO is "A". The result is 0 when there are none, and null without a contract item.
        /// </summary>
        [NonPersistent]
        public int? QtdAmoNColetada
        {
            get
            {
                if (this.CodItemOBJContrato == null)
                {
                    return null;
                }
                int qtd = 0;

                foreach (OrdemServicoItemOBJ vOrdemServicoItemOBJ in this.ItensExecutados)
                {
                    foreach (OsItemOBJExec vItemOBJExec in vOrdemServicoItemOBJ.OsItemOBJExecs)
                    {
                        if ((vItemOBJExec.AsOsItemOBJExecAmostra != null) && (vItemOBJExec.AsOsItemOBJExecAmostra.Amostra.STATUSAMO == "A"))
                        {
                            qtd += 1;
                        }
                    }
                }
                return qtd;
            }
        }

        /// <summary>
        /// Sums Qtd over ItensExecutados and returns 0 when the collection is empty and the Sum is
        /// null.
        /// </summary>
        [NonPersistent]
        public int QtdItensExecutados
        {
            get
            {
                var vItensExecutados = this.Evaluate(CriteriaOperator.Parse("ItensExecutados.Sum(Qtd)"));
                if (vItensExecutados != null)
                {
                    return Convert.ToInt32(vItensExecutados);
                }
                return 0;
            }
        }

        [NonPersistent]
        public int QtdAFaturar
        {
            get
            {
                if (this.CodItemOBJContrato == null)
                {
                    return 0;
                }
                // antes de subtrair, ver se tem pendencias na amostra
                var vCurrentQtd = this.Evaluate(CriteriaOperator.Parse("CodItemOBJContrato.Qtd"));
                // Counts the exec entries that are treated as billed. A sample-linked entry counts
                // when its sample link is Faturado and the sample status is not "A". Any other
                // entry counts when its own Faturado is true.
                int qtdAFaturar = 0;
                foreach (OrdemServicoItemOBJ vOrdemServicoItemOBJ in this.ItensExecutados)
                {
                    foreach (OsItemOBJExec vItemOBJExec in vOrdemServicoItemOBJ.OsItemOBJExecs)
                    {
                        if (vItemOBJExec.AsOsItemOBJExecAmostra != null)
                        {
                            if (vItemOBJExec.AsOsItemOBJExecAmostra.Faturado && vItemOBJExec.AsOsItemOBJExecAmostra.Amostra.STATUSAMO != "A")
                            {
                                qtdAFaturar++;
                            }
                        }
                        else
                        {
                            if (vItemOBJExec.Faturado == true)
                            {
                                qtdAFaturar++;
                            }
                        }
                    }
                }

                if (vCurrentQtd != null)
                {
                    // For example, contract Qtd 10 with 3 counted entries gives 10 - 3 = 7 still
                    // to bill.
                    return Convert.ToInt32(vCurrentQtd) - qtdAFaturar;
                }
                return this.CodItemOBJContrato == null ? 0 : this.CodItemOBJContrato.Qtd;
            }
        }

        [NonPersistent]
        public decimal? ValorAFaturar
        {
            get
            {
                if (this.CodItemOBJContrato != null)
                {
                    // For example, a discounted unit value of 12.50 with QtdAFaturar 7 gives
                    // 87.50.
                    return this.CodItemOBJContrato.ValorUnitarioDesconto * QtdAFaturar;
                }
                return null;
            }
        }

        [NonPersistent]
        public int QtdFaturado
        {
            get
            {
                // Adds up each executed item's Faturado field as a number, giving 0 when there are
                // no items.
                var vQtd = this.Evaluate(CriteriaOperator.Parse("ItensExecutados.Sum(Faturado)"));
                if (vQtd != null)
                {
                    return Convert.ToInt32(vQtd);
                }
                return 0;
            }
        }

        [NonPersistent]
        public decimal? ValorFaturado
        {
            get
            {
                if (this.CodItemOBJContrato != null)
                {
                    // The discounted unit value multiplied by the summed Faturado quantity.
                    return this.CodItemOBJContrato.ValorUnitarioDesconto * QtdFaturado;
                }
                return null;
            }
        }

        [NonPersistent]
        public int QtdExecutadoNaoFaturado
        {
            get
            {
                // The Iif clamps each item at zero, so an over-billed item does not lower the
                // total. For example, items with (Executado 5, Faturado 3) and (2, 4) give 2 + 0 =
                // 2.
                var vQtd = this.Evaluate(CriteriaOperator.Parse("ItensExecutados.Sum(Iif(Executado > Faturado, Executado - Faturado, 0))"));
                if (vQtd != null)
                {
                    return Convert.ToInt32(vQtd);
                }
                return 0;
            }
        }

        [NonPersistent]
        public decimal? ValorExecutadoNaoFaturado
        {
            get
            {
                if (this.CodItemOBJContrato != null)
                {
                    // The discounted unit value multiplied by the executed but unbilled quantity.
                    return this.CodItemOBJContrato.ValorUnitarioDesconto * QtdExecutadoNaoFaturado;
                }
                return null;
            }
        }

        /// <summary>
        /// This is a plain field that is neither stored nor change-notified, so it holds only what
        /// a caller assigns to the instance.
        /// </summary>
        private BindingList<UIEventosConflitos> fPlanejamentosSemSaldo;
        [NonPersistent]
        public BindingList<UIEventosConflitos> PlanejamentosSemSaldo
        {
            get
            {
                return fPlanejamentosSemSaldo;
            }
            set
            {
                fPlanejamentosSemSaldo = value;
            }
        }

        /// <summary>
        /// Saldo is computed and XPO does not track it, so this raises the change notification for
        /// Saldo so that bound views read it again.
        /// </summary>
        public void SetChanged(string propertyName)
        {
            OnChanged("Saldo");
        }
    } // Fecha a classe

    /// <summary>
    /// The key is a string PK hidden from the UI by Browsable(false). Locking and deferred deletion
    /// are off, as in Feriados.
    /// </summary>
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    public class V_HISTINCERTEZA_DXAF : XPCustomObject
    {
        public V_HISTINCERTEZA_DXAF(Session session) : base(session) { }

        string _PK;
        [Key, Browsable(false)]
        public string PK
        {
            get { return _PK; }
            set { SetPropertyValue<string>("PK", ref _PK, value); }
        }
        ANALISE _CODANALI;
        public ANALISE CODANALI
        {
            get { return _CODANALI; }
            set { SetPropertyValue<ANALISE>("CODANALI", ref _CODANALI, value); }
        }
        METODO _CODMET;
        public METODO CODMET
        {
            get { return _CODMET; }
            set { SetPropertyValue<METODO>("CODMET", ref _CODMET, value); }
        }
        int _CODINST;
        public int CODINST
        {
            get { return _CODINST; }
            set { SetPropertyValue<int>("CODINST", ref _CODINST, value); }
        }
        string _INSTRUMENTO;
        /// <summary>
        /// Size(46) sets the mapped column length to 46 characters.
        /// </summary>
        [Size(46)]
        public string INSTRUMENTO
        {
            get { return _INSTRUMENTO; }
            set { SetPropertyValue<string>("INSTRUMENTO", ref _INSTRUMENTO, value); }
        }
        double? _LIQ;
        public double? LIQ
        {
            get { return _LIQ; }
            set { SetPropertyValue<double?>("LIQ", ref _LIQ, value); }
        }
        double? _LSQ;
        public double? LSQ
        {
            get { return _LSQ; }
            set { SetPropertyValue<double?>("LSQ", ref _LSQ, value); }
        }
        double? _LID;
        public double? LID
        {
            get { return _LID; }
            set { SetPropertyValue<double?>("LID", ref _LID, value); }
        }
        double? _LSD;
        public double? LSD
        {
            get { return _LSD; }
            set { SetPropertyValue<double?>("LSD", ref _LSD, value); }
        }
        NotEng _CodEng;
        public NotEng CodEng
        {
            get { return _CodEng; }
            set { SetPropertyValue<NotEng>("CodEng", ref _CodEng, value); }
        }
        string _UnidEng;
        public string UnidEng
        {
            get { return _UnidEng; }
            set { SetPropertyValue<string>("UnidEng", ref _UnidEng, value); }
        }
        int? _nSignif;
        public int? nSignif
        {
            get { return _nSignif; }
            set { SetPropertyValue<int?>("nSignif", ref _nSignif, value); }
        }
        bool? _CasasDecimais;
        public bool? CasasDecimais
        {
            get { return _CasasDecimais; }
            set { SetPropertyValue<bool?>("CasasDecimais", ref _CasasDecimais, value); }
        }
    }

    /// <summary>
    /// NonPersistent means XPO creates no table for this class, so instances exist only in memory.
    /// </summary>
    [NonPersistent]
    public class UIEventosConflitos : XPLiteObject
    {
        public UIEventosConflitos(Session session)
            : base(session)
        {

        }

        private Guid _Oid;
        [Key(true)]
        public Guid Oid
        {
            get { return _Oid; }
            set { SetPropertyValue<Guid>("Oid", ref _Oid, value); }
        }

        private DateTime fStartOn;
        public DateTime StartOn
        {
            get
            {
                return fStartOn;
            }
            set
            {
                SetPropertyValue<DateTime>("StartOn", ref fStartOn, value);
            }
        }
        private DateTime fEndOn;
        public DateTime EndOn
        {
            get { return fEndOn; }
            set { SetPropertyValue<DateTime>("EndOn", ref fEndOn, value); }
        }

        private EventoPlanejamento _CodEventoPlanejamento;
        public EventoPlanejamento CodEventoPlanejamento
        {
            get { return _CodEventoPlanejamento; }
            set { SetPropertyValue<EventoPlanejamento>("CodEventoPlanejamento", ref _CodEventoPlanejamento, value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Each new instance gets its own Guid at creation, so unsaved entries can be told
            // apart.
            Oid = Guid.NewGuid();
        }
    }
}
