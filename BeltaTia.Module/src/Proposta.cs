/*
 * Proposta stores one version of a commercial proposal as an XPO object. The year, the per-year
 * number and the version number together identify each version, and one PropostaAtual record per
 * year and number points at the newest proposal version and the newest contract version. On save,
 * OnSaving assigns the number on first save, moves that pointer forward, reprices each item and
 * calls UpdateValorProposta, which writes Valor and Margem. OnChanged reacts to edits: it checks
 * the user's discount autonomy, keeps the recipient consistent with the chosen companies, fills in
 * default companies, flags a plan refresh for OnSaved and stamps approval times. The appearance
 * rules lock most fields once VersaoStatus is Finalizada, and the Pega* and Valortotalitensgrupo
 * helpers gather item data per group.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Demos;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp;
using System.Data;
using System.Linq;
using DevExpress.ExpressApp.Xpo;
using System.Data.Common;

namespace BeltaTia.Module {

    // Actions stay hidden while CodProposta is 0, so they only appear on saved proposals. The
    // versions action also needs at least two versions. The Plano description fields are shown
    // only when the related consideration's Abrev equals the code in each rule, and every Plano
    // field is disabled once the version is finalized.
    [DefaultClassOptions]
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [DefaultProperty("NumeroProposta")]
    [Hint("Não é possivel alterar uma proposta ou versão de proposta que ja foi finalizada", ViewType.DetailView, "", "VersaoStatus = 'Finalizada' and Contrato = false")]

    [RuleCriteria("rcFrete", DefaultContexts.Save, "Frete != 2", CustomMessageTemplate = "O responsável do frete deve ser definido.")]

    [Appearance("caacVisualizarProposta", TargetItems = "acVisualizarProposta", Criteria = "(CodProposta==0)", Visibility = ViewItemVisibility.Hide, AppearanceItemType = "Action")]
    [Appearance("cascaVersoes", TargetItems = "scaVersoes", Criteria = "(CodProposta==0) or (Versoes.Count<2)", Visibility = ViewItemVisibility.Hide, AppearanceItemType = "Action")]
    [Appearance("casaPropostaChangeOrder", TargetItems = "saPropostaChangeOrder", Criteria = "(CodProposta==0) or (VersaoStatus=='Finalizada')", Visibility = ViewItemVisibility.Hide, AppearanceItemType = "Action")]
    
    //PLANO    
    [Appearance("appearProposta-Plano-ConsCondicoes-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.ConsCondicoes", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-ConsAcessibilidade-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.ConsAcessibilidade", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-ConsTransAteLocal-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.ConsTransAteLocal", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-ConsTransAmostragem-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.ConsTransAmostragem", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-ConsEspecificacao-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.ConsEspecificacao", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]

    [Appearance("appearProposta-Plano-DescEspecificacao-Visiblie", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescEspecificacao", Criteria = "Plano.ConsEspecificacao.Abrev<>'S'", Visibility = ViewItemVisibility.Hide)]
    [Appearance("appearProposta-Plano-DescTransAmoOutros-Visiblie", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescTransAmoOutros", Criteria = "Plano.ConsTransAmostragem.Abrev<>'OUTR'", Visibility = ViewItemVisibility.Hide)]
    [Appearance("appearProposta-Plano-DescDificilAcesso-Visiblie", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescDificilAcesso", Criteria = "Plano.ConsCondicoes.Abrev<>'DIFI'", Visibility = ViewItemVisibility.Hide)]
    [Appearance("appearProposta-Plano-DescAcompanhamento-Visiblie", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescAcompanhamento", Criteria = "Plano.ConsAcessibilidade.Abrev<>'ACOM'", Visibility = ViewItemVisibility.Hide)]

    [Appearance("appearProposta-Plano-DescEspecificacao-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescEspecificacao", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-DescTransAmoOutros-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescTransAmoOutros", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-DescDificilAcesso-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescDificilAcesso", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    [Appearance("appearProposta-Plano-DescAcompanhamento-Enabled", AppearanceItemType = "ViewItem", TargetItems = "Plano.DescAcompanhamento", Criteria = "VersaoStatus='Finalizada'", Enabled = false)]
    public class Proposta : XPCustomObject, IComparable {

        // OnChanged sets this when FinalidadeProcesso changes, and OnSaved clears it after
        // refreshing the plan. If the plan was never loaded, the flag stays set for a later save.
        bool _AtualizarPlanoAoSalvar = false;
        int _CodProposta;
        // Builds a string one character at a time. Each pass reads 4 random bytes as an unsigned
        // 32-bit integer and uses the remainder by the alphabet length as an index into it.
        // Because the loop is do-while, at least one character is produced even when lenStr is 0
        // or negative. With lenStr 10 it runs 10 times.
        private string GenerateRandomString(int lenStr) {
            char[] chars = "abcdefghighlmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray();
            StringBuilder builder = new StringBuilder();
            // The using block disposes the generator once the string is complete.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
                byte[] buffer = new byte[4];
                do {
                    rng.GetBytes(buffer);
                    builder.Append(chars[BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length]);
                } while (builder.Length < lenStr);
            }
            return builder.ToString();
        }

        // Default values are not set here but in AfterConstruction, which runs only for newly
        // created objects, not for loaded ones.
        public Proposta(Session session) : base(session) { }

        // XPO generates this key, so it is 0 until the first save. The appearance criteria and the
        // Plano getter use that 0 to tell unsaved proposals apart.
        [Key(true), Browsable(false)]
        public int CodProposta {
            get { return _CodProposta; }
            set { SetPropertyValue("CodProposta", ref _CodProposta, value); }
        }

        // Builds the display number from number, year and version. NumProposta 15 with
        // VersaoNumero 2 gives "15/<year> - V2", and " (Parcial)" is appended for partial
        // versions. Before the first save, NumProposta is 0 and a message is returned in place of
        // a number.
        public string NumeroProposta {
            get {
                if (NumProposta == 0)
                    return "É necessário salvar a proposta para gerar o número";

                string text = string.Format("{0}/{1} - V{2}", NumProposta, AnoProposta, VersaoNumero);
                if (VersaoStatus == StatusVersao.Parcial)
                    text += " (Parcial)";
                return text;
            }
        }

        int _AnoProposta;
        // The unique index spans AnoProposta, NumProposta and VersaoNumero, so saving two rows
        // with the same triple fails in the database.
        [Indexed("NumProposta;VersaoNumero", Unique = true, Name = "IDX_PROPOSTA_ANO_NUMPROPOSTA")]
        public int AnoProposta {
            get { return _AnoProposta; }
            set { SetPropertyValue("AnoProposta", ref _AnoProposta, value); }
        }

        int _NumProposta;
        // OnSaving takes this from a per-year sequencer on the first save. A value of 0 therefore
        // means the proposal has not been numbered yet.
        public int NumProposta {
            get { return _NumProposta; }
            set { SetPropertyValue("NumProposta", ref _NumProposta, value); }
        }

        int _VersaoNumero;
        [Browsable(false)]
        public int VersaoNumero {
            get { return _VersaoNumero; }
            set { SetPropertyValue("VersaoNumero", ref _VersaoNumero, value); }
        }

        StatusVersao _VersaoStatus;
        [ReadOnly(true), Browsable(false)]
        public StatusVersao VersaoStatus {
            get { return _VersaoStatus; }
            set {
                SetPropertyValue<StatusVersao>("VersaoStatus", ref _VersaoStatus, value);
                // Raises a change on NumeroProposta, so bindings that show the number refresh
                // when the status suffix changes.
                this.OnChanged("NumeroProposta");
            }
        }

        // Holds the version one below this one within the same year and number, cached after the
        // first successful lookup. A null result is not cached, so each read repeats the query
        // until a match exists. For version 1 the query looks for version 0.
        Proposta _VersaoAnterior;
        [NonPersistent, Appearance("caVersaoAnterior")]
        public Proposta VersaoAnterior {
            get {
                if (_VersaoAnterior == null) {
                    _VersaoAnterior = Session.FindObject<Proposta>(CriteriaOperator.Parse("AnoProposta = ? and NumProposta = ? and VersaoNumero = ?", this.AnoProposta, this.NumProposta, this.VersaoNumero - 1));
                }
                return _VersaoAnterior;
            }
        }

        bool _UltimaVersao;
        [Browsable(false)]
        public bool UltimaVersao {
            get { return _UltimaVersao; }
            set { SetPropertyValue<bool>("UltimaVersao", ref _UltimaVersao, value); }
        }

        // A random 10-character value set in AfterConstruction and filled in by OnLoaded for rows
        // that have none.
        string _SecurityID;
        [Browsable(false)]
        public string SecurityID {
            get { return _SecurityID; }
            set { SetPropertyValue<string>("SecurityID", ref _SecurityID, value); }
        }

        // Mirror of VersaoAnterior, looking for VersaoNumero + 1 and caching only a found object.
        Proposta _VersaoPosterior;
        [NonPersistent, Appearance("caVersaoPosterior")]
        public Proposta VersaoPosterior {
            get {
                if (_VersaoPosterior == null) {
                    _VersaoPosterior = Session.FindObject<Proposta>(CriteriaOperator.Parse("AnoProposta = ? and NumProposta = ? and VersaoNumero = ?", this.AnoProposta, this.NumProposta, this.VersaoNumero + 1));
                }
                return _VersaoPosterior;
            }
        }

        UnidadeDeNegocio un;
        // Disabled for finalized versions and when the custom criteria function
        // FuncaoVerificarUsuarioGerencial evaluates to false.
        [Appearance("caUN", Enabled = false, Criteria = "VersaoStatus='Finalizada' or Custom('FuncaoVerificarUsuarioGerencial')=false")]
        public UnidadeDeNegocio UN {
            get { return un; }
            set { SetPropertyValue<UnidadeDeNegocio>("UN", ref un, value); }
        }

        Empresa _CodEmpresaSolicit;
        // ImmediatePostData sends the edit to the object at once, so the OnChanged logic that
        // fills in the billing and contracting companies runs while the user is still in the form.
        [RuleRequiredField("RQ_Proposta_CodEmpresaSolicit", DefaultContexts.Save), ImmediatePostData, DataSourceCriteria("ConsStatus.Abrev = 'A'")]
        [Appearance("caCodEmpresaSolicit", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public Empresa CodEmpresaSolicit {
            get { return _CodEmpresaSolicit; }
            set { SetPropertyValue<Empresa>("CodEmpresaSolicit", ref _CodEmpresaSolicit, value); }
        }

        // Central change hook for every property that raises a change notification. Each branch
        // below checks the property name and reacts to it.
        protected override void OnChanged(string propertyName, object oldValue, object newValue) {
            base.OnChanged(propertyName, oldValue, newValue);

            // If the current user is not a Usuario, the discount-autonomy check below is skipped
            // entirely.
            Usuario user = SecuritySystem.CurrentUser as Usuario;

            if (user != null && propertyName == "Valor") {
                decimal oldval = Convert.ToDecimal(oldValue);
                decimal newval = Convert.ToDecimal(newValue);

                // Old and new values are compared after rounding to 2 decimals, so changes below a
                // cent do not start the check. Convert.ToDecimal turns a null old value into 0.
                if (Math.Round(oldval, 2) != Math.Round(newval, 2)) {
                    if (newValue != null) {
                        DevExpress.Data.Filtering.CriteriaOperator criteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("Usuario = ?", user.Registro);
                        // The autonomy record is found by the user's Registro. A user with no
                        // record is not limited.
                        AutonomiaDesconto autonomiaDesconto = Session.FindObject<AutonomiaDesconto>(criteria);

                        if (autonomiaDesconto != null) {
                            //***** verifica se foi atingido o desconto limite
                            decimal? valtotal = 0;
                            // Recomputes and saves each OBJ's undiscounted unit price and sums
                            // price × Qtd to get the full list value that the discount is measured
                            // against.
                            foreach (ItemProposta itemProposta in Itens)
                                foreach (ItemOBJ itemObj in itemProposta.OBJs) {
                                    itemObj.ValorUnitario = itemObj.CalcValorUnitario();
                                    itemObj.Save();

                                    valtotal = valtotal + (itemObj.ValorUnitario * itemObj.Qtd);
                                }

                            decimal valortotal = valtotal.GetValueOrDefault(0);
                            // When the undiscounted total is 0 or less, no discount percentage is
                            // computed and nothing is checked.
                            if (valortotal > 0) {
                                decimal descTotal;
                                if (valortotal <= 0)
                                    descTotal = 100;
                                else
                                    descTotal = ((1 - (newval / valortotal)) * 100);

                                // The exception leaves through SetPropertyValue to whoever set
                                // Valor. Its message reports both percentages with two decimals.
                                if (descTotal > autonomiaDesconto.DescontoMaximo) {
                                    throw new System.Exception(string.Format("Autonomia de desconto máximo excedido para o usuário conectado, \n\n  -> desconto total atual: {0:0.00}% \n  -> máximo permitido: {1:0.00}% ", descTotal, autonomiaDesconto.DescontoMaximo));
                                }
                            }
                        }
                    }
                }
            }

            // A change to any of the three companies can make the chosen recipient invalid.
            // Nulling the cache makes the next read of DestinatariosPossiveis build a fresh
            // collection for the current companies.
            if (propertyName == "CodEmpresaContr" || propertyName == "CodEmpresaFat" || propertyName == "CodEmpresaSolicit") {
                _DestinatariosPossiveis = null;
                if (Destinatario != null) {
                    bool achou = false;
                    foreach (Contato contato in DestinatariosPossiveis) {
                        if (contato.CodContato == this.Destinatario.CodContato)
                            achou = true;
                    }
                    // A recipient that belongs to none of the three companies is cleared. Change
                    // events are raised for both recipient properties so each editor refreshes.
                    if (!achou) {
                        this.Destinatario = null;
                        this.DestinatarioNovo = null;
                        this.OnChanged("DestinatarioNovo");
                        this.OnChanged("Destinatario");
                    }
                }
            }


            // The first company chosen as requester is copied into empty billing and contracting
            // fields. It is written straight to the fields, so those two properties raise no
            // change of their own.
            if (propertyName == "CodEmpresaSolicit" && newValue != null) {
                if (_CodEmpresaFat == null)
                    _CodEmpresaFat = newValue as Empresa;
                if (_CodEmpresaContr == null)
                    _CodEmpresaContr = newValue as Empresa;
            }
            if (propertyName == "FinalidadeProcesso") {
                _AtualizarPlanoAoSalvar = true;
            }

            //aprovada e não aprovada

            if (propertyName == "Status" && newValue != null && oldValue != newValue && this.Contrato == false) {
                if (Status.TipoStatus == TipoStatusProposta.Aprovada || Status.TipoStatus == TipoStatusProposta.NAprovada) {
                    DhAprovacao = DateTime.Now;
                }
            }

            // Keeps the chosen date but replaces its time with the current time of day. Writing
            // the field directly avoids re-entering this hook. A date picked for day 10 is stored
            // as day 10 at the current clock time.
            if (propertyName == "DhAprovacao" && newValue != null && oldValue != newValue) {
                _DhAprovacao = Convert.ToDateTime(newValue).Date.Add(DateTime.Now.TimeOfDay);
            }

        }

        Empresa _CodEmpresaFat;
        [Appearance("caCodEmpresaFat", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        [ImmediatePostData, DataSourceCriteria("ConsStatus.Abrev = 'A'")]
        [RuleRequiredField("RQ_Proposta_CodEmpresaFat", DefaultContexts.Save)]
        public Empresa CodEmpresaFat {
            get { return _CodEmpresaFat; }
            set { SetPropertyValue<Empresa>("CodEmpresaFat", ref _CodEmpresaFat, value); }
        }

        Empresa _CodEmpresaContr;
        [Appearance("caCodEmpresaContr", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        [ImmediatePostData, DataSourceCriteria("ConsStatus.Abrev = 'A'")]
        [RuleRequiredField("RQ_Proposta_CodEmpresaContr", DefaultContexts.Save)]
        public Empresa CodEmpresaContr {
            get { return _CodEmpresaContr; }
            set { SetPropertyValue<Empresa>("CodEmpresaContr", ref _CodEmpresaContr, value); }
        }

        // Aggregated, so items are deleted together with the proposal. Removing an item triggers
        // renumbering through the CreateCollection hook.
        [Association("ItemProposta-Proposta"), Appearance("caItens", Enabled = false, Criteria = "VersaoStatus='Finalizada'"), Aggregated]
        public XPCollection<ItemProposta> Itens {
            get { return GetCollection<ItemProposta>("Itens"); }
        }

        [Association("PropostaFollow-Proposta"), Aggregated, Appearance("caFollows")]
        public XPCollection<PropostaFollow> Follows {
            get { return GetCollection<PropostaFollow>("Follows"); }
        }

        // Lists every version that shares this year and number, newest key first. The criteria
        // values are captured on the first read and the collection is then cached, so reading it
        // before the first save fixes the query at year 0 and number 0.
        XPCollection<Proposta> _Versoes;
        [Browsable(false)]
        public XPCollection<Proposta> Versoes {
            get {
                if (_Versoes == null)
                    _Versoes = new XPCollection<Proposta>(this.Session, CriteriaOperator.Parse("AnoProposta = ? and NumProposta = ?", this.AnoProposta, this.NumProposta), new SortProperty("CodProposta", DevExpress.Xpo.DB.SortingDirection.Descending));
                return _Versoes;
            }
        }

        // Rebuilds the value before discount from the discounted Valor. With Valor 900 and
        // Desconto 10 this gives 900 / 0.9 = 1000. A discount of 100 or more returns 0 and so
        // never divides by zero.
        [NonPersistent]
        public decimal? ValorTotal {
            get {
                if (AplicarDesconto) {
                    if (Desconto >= 100) {
                        return 0;
                    } else {
                        return Valor / ((100 - Desconto) / 100);
                    }
                } else {
                    return Valor;
                }

            }
        }

        // The setter writes the field without a change notification. UpdateValorProposta sets it
        // through SetPropertyValue, which does raise OnChanged and so triggers the autonomy check.
        decimal? _Valor;
        public decimal? Valor {
            get { return _Valor; }
            set { _Valor = value; }
        }

        decimal? _Margem;
        public decimal? Margem {
            get { return _Margem; }
            set { _Margem = value; }
        }

        // Recalculates the proposal's discounted total and its average margin from all item OBJs,
        // writes both, then saves and commits.
        public void UpdateValorProposta() {

            // A deleted proposal is left untouched, so nothing is saved or committed for it.
            if (this.IsDeleted)
                return;

            // First pass: stores each OBJ's discounted unit price and adds price × Qtd to the
            // total. Lifted nullable arithmetic makes the total null as soon as one product is
            // null.
            decimal? valtotal = 0;
            foreach (ItemProposta itemProposta in Itens)
                foreach (ItemOBJ itemObj in itemProposta.OBJs) {
                    itemObj.ValorUnitarioDesconto = itemObj.CalcValorUnitarioDesconto();
                    itemObj.Save();

                    valtotal = valtotal + (itemObj.ValorUnitarioDesconto * itemObj.Qtd);
                }

            // Second pass: the margin is the average MargemPosDesconto of cost-priced OBJs with a
            // positive total. Margins of 20 and 30 give 25. Cost-priced OBJs with no margin are
            // skipped.
            decimal? totmargem = 0;
            int itenscontador = 0;
            bool calcmargem = false;
            foreach (ItemProposta itemProposta in Itens)
                foreach (ItemOBJ itemObj in itemProposta.OBJs) {
                    calcmargem = true;

                    // A non-cost-priced OBJ makes the margin null. The break leaves only the
                    // current item's loop; later items still run, but adding to null keeps the
                    // result null.
                    if ((itemObj as IPreco).ModoPreco == BasePreco.Custo) {

                        if (itemObj.MargemPosDesconto == null)
                            continue;

                        decimal? valtotalitem = itemObj.Qtd * itemObj.ValorUnitarioDesconto;

                        // A null item total already fails the > 0 test. A zero or negative total
                        // also makes the proposal margin null.
                        if (valtotalitem > 0 && valtotalitem != null) {
                            totmargem = totmargem + itemObj.MargemPosDesconto;
                            itenscontador = itenscontador + 1;
                        } else {
                            totmargem = null;
                            break;
                        }

                    } else {
                        totmargem = null;
                        break;
                    }
                }

            if (itenscontador > 0)
                totmargem = (totmargem / itenscontador);

            // With no OBJs at all, the margin is null, not 0.
            if (calcmargem == false)
                totmargem = null;

            // Both values go through SetPropertyValue and an explicit change notification, so
            // bound views refresh. Setting Valor here is what runs the autonomy check in
            // OnChanged.
            SetPropertyValue<decimal?>("Margem", ref _Margem, totmargem);
            this.OnChanged("Margem");

            SetPropertyValue<decimal?>("Valor", ref _Valor, valtotal);
            this.OnChanged("Valor");

            // When called from OnSaving the object is already being saved, so Save is skipped to
            // avoid re-entering it.
            if (!IsSaving)
                Save();

            // Commits any open session transaction, which writes every pending change in the
            // session, including the OBJ saves above, not just this proposal.
            if (Session.InTransaction)
                Session.CommitTransaction();
        }

        [NonPersistent, Browsable(false)]
        public string Identificacao {
            get { return "Proposta(" + this.CodProposta.ToString() + ")"; }
        }


        StatusProposta _Status;
        [ImmediatePostData]
        public StatusProposta Status {
            get { return _Status; }
            // Any status assignment clears the motive, even when the same status is set again, so
            // a motive never stays attached to a different status.
            set {
                SetPropertyValue<StatusProposta>("Status", ref _Status, value);
                MotivoStatus = null;
            }
        }

        MotivoStatusProposta _MotivoStatus;
        // A motive is required only when the status demands one, and hidden unless the status
        // requires or permits one. The choices come from the status's own list.
        [RuleRequiredField("Este Status exige um motivo", DefaultContexts.Save, TargetCriteria = "Status.ObrigaMotivo", CustomMessageTemplate = "Este Status exige um motivo")]
        [Appearance("Aparece se precisar de Motivo", Visibility = ViewItemVisibility.Hide, Criteria = "!Status.ObrigaMotivo && !Status.PermiteMotivo")]
        [DataSourceProperty("Status.MotivoStatusProposta")]
        public MotivoStatusProposta MotivoStatus {
            get { return _MotivoStatus; }
            set { SetPropertyValue<MotivoStatusProposta>("MotivoStatus", ref _MotivoStatus, value); }
        }

        StatusContrato _StatusContrato;
        // Shown only for contract versions.
        [Appearance("caStatusContrato", Visibility = ViewItemVisibility.Hide, Criteria = "Contrato=false"), ImmediatePostData(true)]
        public StatusContrato StatusContrato {
            get { return _StatusContrato; }
            set { SetPropertyValue<StatusContrato>("StatusContrato", ref _StatusContrato, value); }
        }

        DateTime _DataCriacao;
        public DateTime DataCriacao {
            get { return _DataCriacao; }
            set { SetPropertyValue("DataCriacao", ref _DataCriacao, value); }
        }

        DateTime _DataValidade;
        [RuleRequiredField("RQ_Proposta_DataValidade", DefaultContexts.Save), Appearance("caDataValidade", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public DateTime DataValidade {
            get { return _DataValidade; }
            set { SetPropertyValue<DateTime>("DataValidade", ref _DataValidade, value); }
        }

        DateTime? _DataValidadeContrato;
        public DateTime? DataValidadeContrato {
            get { return _DataValidadeContrato; }
            set { SetPropertyValue<DateTime?>("DataValidadeContrato", ref _DataValidadeContrato, value); }
        }

        DateTime? _DataInicioContrato;
        [Appearance("caDataInicioContrato", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public DateTime? DataInicioContrato {
            get { return _DataInicioContrato; }
            set { SetPropertyValue<DateTime?>("DataInicioContrato", ref _DataInicioContrato, value); }
        }

        Usuario _Responsavel;
        [RuleRequiredField("RQ_Proposta_Responsavel", DefaultContexts.Save), Appearance("caResponsavel", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public Usuario Responsavel {
            get { return _Responsavel; }
            set { SetPropertyValue<Usuario>("Responsavel", ref _Responsavel, value); }
        }

        CanaldeVenda _CanalVenda;
        [RuleRequiredField("RQ_Proposta_CanalVenda", DefaultContexts.Save), DataSourceCriteria("ConsStatus.Abrev = 'A'"), Appearance("caCanalVenda", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public CanaldeVenda CanalVenda {
            get { return _CanalVenda; }
            set { SetPropertyValue<CanaldeVenda>("CanalVenda", ref _CanalVenda, value); }
        }

        XPCollection<Contato> _DestinatariosPossiveis;
        [Browsable(false)]
        public XPCollection<Contato> DestinatariosPossiveis {
            get {
                if (_DestinatariosPossiveis == null) {
                    _DestinatariosPossiveis = new XPCollection<Contato>(Session);
                }
                _DestinatariosPossiveis.Criteria = CriteriaOperator.Parse("CodBusinessPessoa = ? or CodBusinessPessoa = ? or CodBusinessPessoa = ?", CodEmpresaSolicit, CodEmpresaContr, CodEmpresaFat);
                return _DestinatariosPossiveis;
            }
        }

        public XPCollection<ItemPropostaContato> NotificacaoContatos {
            get {
                // A new query object is built on every read, matching contacts of this proposal's
                // items by the proposal key.
                return new XPCollection<ItemPropostaContato>(Session, CriteriaOperator.Parse("CodItemProposta.CodProposta = ?", CodProposta));
            }
        }

        // Raising a change notification makes views rebind to the freshly built
        // NotificacaoContatos list.
        public void UpdateNotificacaoContatos() {
            OnChanged("NotificacaoContatos");
        }

        Contato _Destinatario;
        // Used when candidate contacts exist: it is then required and shown. When none exist,
        // DestinatarioNovo takes its place.
        [RuleRequiredField("RQ_Proposta_Destinatario1", DefaultContexts.Save, TargetCriteria = "DestinatariosPossiveis.Count>0"), DataSourceProperty("DestinatariosPossiveis", DataSourcePropertyIsNullMode.SelectAll, "Contatos não encontrados"), Appearance("caDestinatario1", Enabled = false, Criteria = "VersaoStatus='Finalizada'"), Appearance("caDestinatario_MudaEditor1", Visibility = ViewItemVisibility.Hide, Criteria = "DestinatariosPossiveis.Count=0")]
        public Contato Destinatario {
            get { return _Destinatario; }
            set { SetPropertyValue<Contato>("Destinatario", ref _Destinatario, value); }
        }

        [NonPersistent, RuleRequiredField("RQ_Proposta_Destinatario2", DefaultContexts.Save, TargetCriteria = "DestinatariosPossiveis.Count=0"), EditorAlias("ObjectProperty"), Appearance("caDestinatario2", Enabled = false, Criteria = "(VersaoStatus='Finalizada') or (IsNull(CodEmpresaSolicit) and IsNull(CodEmpresaContr) and IsNull(CodEmpresaFat))"), Appearance("caDestinatario_MudaEditor2", Visibility = ViewItemVisibility.Hide, Criteria = "DestinatariosPossiveis.Count>0")]
        public Contato DestinatarioNovo {
            get { return _Destinatario; }
            set { Destinatario = value; }
        }

        CondPagamento _CodCondPagamento;
        [RuleRequiredField("RQ_Proposta_CodCondPagamento", DefaultContexts.Save), Appearance("caCodCondPagamento", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public CondPagamento CodCondPagamento {
            get { return _CodCondPagamento; }
            set { SetPropertyValue<CondPagamento>("CodCondPagamento", ref _CodCondPagamento, value); }
        }

        FormaPagamento _CodFormaPagamento;
        [RuleRequiredField("RQ_Proposta_CodFormaPagamento", DefaultContexts.Save), Appearance("caCodFormaPagamento", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public FormaPagamento CodFormaPagamento {
            get { return _CodFormaPagamento; }
            set { SetPropertyValue<FormaPagamento>("CodFormaPagamento", ref _CodFormaPagamento, value); }
        }

        [Association("PropostaOBS-Proposta"), Aggregated]
        public XPCollection<PropostaOBS> Observacoes {
            get { return GetCollection<PropostaOBS>("Observacoes"); }
        }

        // Files live on the shared PropostaAtual record, so every version with this year and
        // number sees the same files. Before the first save this returns null.
        [Aggregated]
        public XPCollection<PropostaArquivo> Arquivos {
            get {
                if (this.CodPropostaAtual != null)
                    return this.CodPropostaAtual.Arquivos;
                else
                    return null;
            }
        }

        // Returns the follow-up with the latest DataFollow. On a tie the earlier entry in the
        // collection wins, and with no follow-ups the result is null.
        [NonPersistent]
        public PropostaFollow UltimoFollow {
            get {
                PropostaFollow follow = null;
                if (Follows != null && Follows.Count > 0) {
                    follow = Follows[0];
                    foreach (PropostaFollow f in Follows) {
                        if (follow.DataFollow < f.DataFollow) {
                            follow = f;
                        }
                    }
                }
                return follow;
            }
        }

        // A percentage used by ValorTotal when AplicarDesconto is set.
        decimal _Desconto;
        public decimal Desconto {
            get { return _Desconto; }
            set { SetPropertyValue("Desconto", ref _Desconto, value); }
        }

        bool _AplicarDesconto;
        public bool AplicarDesconto {
            get { return _AplicarDesconto; }
            set { SetPropertyValue<bool>("AplicarDesconto", ref _AplicarDesconto, value); }
        }

        // Numbers new proposals, keeps the PropostaAtual pointer current and refreshes the totals
        // before the row is written.
        protected override void OnSaving() {
            base.OnSaving();

            // First save only: the year comes from DataCriacao, and the sequence name includes the
            // year, so numbering restarts at each new year.
            if (NumProposta == 0) {
                AnoProposta = DataCriacao.Year;
                VersaoNumero = 1;
                NumProposta = UserFriendlyID.XpoSequencer.GetNextValue(this.Session.DataLayer, string.Format("PROPOSTA_{0}", this.AnoProposta));
                UltimaVersao = true;
            }

            // Creates the pointer record on the first save. Afterwards a newer version moves it:
            // proposal versions through CodProposta and contract versions through
            // CodPropostaContrato. A pointer at version 2 moves when version 3 is saved, but not
            // when version 1 is saved again.
            if (CodPropostaAtual == null) {
                PropostaAtual propAtual = new PropostaAtual(Session);
                propAtual.CodProposta = this;
                propAtual.NumProposta = this.NumProposta;
                propAtual.AnoProposta = this.AnoProposta;
                propAtual.Save();
            } else {
                if (this.Contrato == false && CodPropostaAtual.CodProposta.VersaoNumero < VersaoNumero) {
                    CodPropostaAtual.CodProposta = this;
                    CodPropostaAtual.Save();
                } else if (this.Contrato == true &&
                    (CodPropostaAtual.CodPropostaContrato == null || CodPropostaAtual.CodPropostaContrato.VersaoNumero < VersaoNumero)) {
                    CodPropostaAtual.CodPropostaContrato = this;
                    CodPropostaAtual.Save();
                }
            }

            // Every save prices the lines and totals the proposal; a discount beyond the user's
            // autonomy stops the save.
            foreach (ItemProposta itemProposta in Itens)
                foreach (ItemOBJ itemObj in itemProposta.OBJs)
                    itemObj.RecalcularValorSubItem();
            UpdateValorProposta();
        }

        PropostaAtual _CodPropostaAtual;
        // Looked up lazily by year and number once both are nonzero, and cached once found.
        public PropostaAtual CodPropostaAtual {
            get {
                if (_CodPropostaAtual == null && AnoProposta != 0 && NumProposta != 0) {
                    _CodPropostaAtual = Session.FindObject<PropostaAtual>(CriteriaOperator.Parse("AnoProposta = ? and NumProposta = ?", this.AnoProposta, this.NumProposta));
                }
                return _CodPropostaAtual;
            }
        }

        // Runs only for new objects. It sets creation and approval times to now, an initial status
        // and default ownership from the logged-in user.
        public override void AfterConstruction() {
            base.AfterConstruction();
            DataCriacao = DateTime.Now;
            DhAprovacao = DateTime.Now;
            // Loads the StatusProposta whose key equals the numeric value of
            // TipoStatusProposta.Aberta. Through the Status setter this also clears MotivoStatus.
            Status = Session.GetObjectByKey<StatusProposta>(Convert.ToInt32(TipoStatusProposta.Aberta));

            Usuario loggeduser = SecuritySystem.CurrentUser as Usuario;
            if (loggeduser != null) {
                // The unit and sales channel are fetched again by key in this object's session, so
                // the references belong to the same session as the proposal.
                UN = Session.GetObjectByKey<UnidadeDeNegocio>(loggeduser.UN.CodBusinessPessoa);
                if (loggeduser.CanalVenda != null)
                    CanalVenda = Session.GetObjectByKey<CanaldeVenda>(loggeduser.CanalVenda.CodBusinessPessoa);
            }

            SecurityID = GenerateRandomString(10);
            UltimaVersao = false;
            Contrato = false;
            if (Responsavel == null && loggeduser != null) {
                // The responsible user is fetched in this session by Registro, not taken from the
                // security user object.
                Responsavel = Session.FindObject<Usuario>(new BinaryOperator("Registro", loggeduser.Registro));
            }
            Frete = ResponsabilidadeFrete.Indefinido;
        }

        protected override void OnLoaded() {
            base.OnLoaded();

            // Gives older rows without a security identifier one as they load.
            if (SecurityID == null || SecurityID.Trim() == "")
                SecurityID = GenerateRandomString(10);
        }

        // The pointer record is removed only when it points at this version, together with this
        // version's plan. After the base call, the previous version is deleted too, and its own
        // OnDeleting deletes its predecessor, so deleting version 3 removes 2 and 1 as well.
        protected override void OnDeleting() {
            PropostaAtual propAtual = Session.FindObject<PropostaAtual>(CriteriaOperator.Parse("CodProposta = ?", CodProposta));
            if (propAtual != null) {
                propAtual.Delete();
            }
            PropostaPlano propPlano = Session.FindObject<PropostaPlano>(CriteriaOperator.Parse("CodProposta = ?", CodProposta));
            if (propPlano != null) {
                propPlano.Delete();
            }
            base.OnDeleting();
            if (VersaoAnterior != null)
                VersaoAnterior.Delete();
        }

        protected override void OnSaved() {
            base.OnSaved();
            // The plan is refreshed only after a successful save, and only if it was loaded.
            // Otherwise the flag stays set for the next save.
            if (_AtualizarPlanoAoSalvar) {
                if (_Plano != null) {
                    _Plano.AtualizaPlano();
                    _AtualizarPlanoAoSalvar = false;
                }
            }
        }


        // Separates contract versions from proposal versions. It controls which pointer field
        // OnSaving updates and blocks the approval timestamp in OnChanged.
        bool _Contrato;
        [Browsable(false)]
        public bool Contrato {
            get { return _Contrato; }
            set { SetPropertyValue<bool>("Contrato", ref _Contrato, value); }
        }

        // Every OBJ under any item of this proposal, queried fresh by proposal key on each read.
        // ValorAFaturar and LegendaItens read it.
        public XPCollection<ItemOBJ> ItensOBJ {
            get {
                return new XPCollection<ItemOBJ>(this.Session, CriteriaOperator.Parse("CodItemProposta.CodProposta = ?", this.CodProposta));
            }
        }

        // Every association collection this object creates gets the change handler, but the
        // handler acts only on Itens.
        protected override XPCollection<T> CreateCollection<T>(XPMemberInfo property) {
            XPCollection<T> coll = base.CreateCollection<T>(property);
            coll.CollectionChanged += new XPCollectionChangedEventHandler(coll_CollectionChanged);
            return coll;
        }

        void coll_CollectionChanged(object sender, XPCollectionChangedEventArgs e) {
            // After an item is removed, the remaining items are renumbered so their order stays
            // consecutive.
            if (e.CollectionChangedType == XPCollectionChangedType.AfterRemove) {
                if (sender == Itens) {
                    CorrigeOrdemDosItens();
                }
            }
        }


        // Samples reached through order-service executions whose item chain leads back to this
        // proposal key. Returns null until a pointer record exists.
        public XPCollection<Amostra> Amostras {
            get {
                if (this.CodPropostaAtual != null) {
                    return new XPCollection<Amostra>(this.Session, CriteriaOperator.Parse(" OsItemOBJExecAmostras[CodOrdemServicoItemOBJ.NumItemOBJ.CodItemOBJ.CodItemProposta.CodProposta.CodProposta = ? ] ", this.CodProposta));
                }
                return null;
            }
        }

        Contato _CodContatoAprovacao;
        public Contato CodContatoAprovacao {
            get { return _CodContatoAprovacao; }
            set { SetPropertyValue<Contato>("CodContatoAprovacao", ref _CodContatoAprovacao, value); }
        }

        // Hidden while the status type is Aberta, since no decision has been made yet.
        DateTime? _DhAprovacao;
        [Appearance("caDhAprovacao-Enabled", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        [Appearance("caDhAprovacao-Visibility", Visibility = ViewItemVisibility.Hide, Criteria = "Status.TipoStatus='Aberta'")]
        public DateTime? DhAprovacao {
            get { return _DhAprovacao; }
            set { SetPropertyValue<DateTime?>("DhAprovacao", ref _DhAprovacao, value); }
        }

        string _ObsAprovacao;
        [Size(500)]
        public string ObsAprovacao {
            get { return _ObsAprovacao; }
            set { SetPropertyValue<string>("ObsAprovacao", ref _ObsAprovacao, value); }
        }

        ListaEventos _InfoEventos;
        [NonPersistent]
        public ListaEventos InfoEventos {
            get { return _InfoEventos; }
            set { _InfoEventos = value; }
        }

        // Sums ValorAFaturar over all OBJs in the database. A null result, for example when there
        // are no OBJs, becomes 0.
        [NonPersistent]
        public decimal ValorAFaturar {
            get {
                object val = this.Evaluate("ItensOBJ.Sum(NumItemOBJ.ValorAFaturar)");
                if (val != null) {
                    return Convert.ToDecimal(val);
                } else {
                    return 0;
                }
            }
        }

        // Same pattern as ValorAFaturar, summing the executed but not yet invoiced value.
        [NonPersistent]
        public decimal ValorExecutadoNaoFaturado {
            get {
                object val = this.Evaluate("ItensOBJ.Sum(NumItemOBJ.ValorExecutadoNaoFaturado)");
                if (val != null) {
                    return Convert.ToDecimal(val);
                } else {
                    return 0;
                }
            }
        }

        ResponsabilidadeFrete _Frete;
        [Appearance("caFrete", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public ResponsabilidadeFrete Frete {
            get { return _Frete; }
            set { SetPropertyValue<ResponsabilidadeFrete>("Frete", ref _Frete, value); }
        }


        // Returns the first day of the creation month: a proposal created on day 17 of month 5
        // maps to day 1 of month 5. The string form is abbreviated month/year in the current
        // culture.
        public DateTime DataCriacaoMes {
            get { return new DateTime(DataCriacao.Year, DataCriacao.Month, 1); }
        }

        public string DataCriacaoMesString {
            get { return DataCriacaoMes.ToString("MMM/yyyy"); }
        }


        AnaliseCritica _CodAnaliseCritica;
        // The unique index stops two proposals from referencing the same critical analysis.
        [Appearance("caCodAnaliseCritica", Visibility = ViewItemVisibility.Hide, Criteria = "IsNull(CodAnaliseCritica)"), Indexed(Unique = true)]
        public AnaliseCritica CodAnaliseCritica {
            get { return _CodAnaliseCritica; }
            set { SetPropertyValue<AnaliseCritica>("CodAnaliseCritica", ref _CodAnaliseCritica, value); }
        }

        [Appearance("caStatusAnaliseCritica", Visibility = ViewItemVisibility.Hide, Criteria = "not IsNull(CodAnaliseCritica)"), NonPersistent]
        public string StatusAnaliseCritica {
            get {
                // Shows the analysis status text, or "Não realizada" when no analysis is linked.
                if (CodAnaliseCritica != null) {
                    return CodAnaliseCritica.StatusText;
                } else {
                    return "Não realizada";
                }

            }
        }

        [NonPersistent]
        public string LegendaItens {
            // Adds the subcontracted-test footnote when at least one OBJ is an analysis marked as
            // outsourced. Once one is found, the rest are still iterated but no longer checked.
            // Otherwise it returns an empty string.
            get {
                bool achou = false;
                foreach (ItemOBJ itemobj in this.ItensOBJ) {
                    if (achou == false) {
                        if (itemobj.CodOBJComercial is OBJComercialAnalise) {
                            OBJComercialAnalise analise = (itemobj.CodOBJComercial as OBJComercialAnalise);
                            if (analise.EnsaioTerceirizado == true) {
                                achou = true;
                            }
                        }
                    }
                }

                string retorno = string.Empty;
                if (achou)
                    retorno = retorno + "* Ensaio será realizado por colaborador subcontratado" + Environment.NewLine;

                return retorno;
            }
        }

        // Sorts items by their current order and rewrites OrdemItemProposta as 1..n from each
        // item's position in that sorted list. Entries skipped as deleted still occupy a position.
        public void CorrigeOrdemDosItens() {
            this.Itens.Sorting.Clear();
            this.Itens.Sorting.Add(new SortProperty("OrdemItemProposta", SortingDirection.Ascending));
            List<ItemProposta> ListaItens = new List<ItemProposta>(Itens);

            for(int i = 0; i < ListaItens.Count; i++) {
                if(!ListaItens[i].IsDeleted) {
                    ListaItens[i].OrdemItemProposta = i + 1;
                    ListaItens[i].Save();
                }
            }
        }

        #region IComparable Members

        // Orders by year, then number, then version. Any object that is not a Proposta compares as
        // equal.
        int IComparable.CompareTo(object obj) {
            if (obj is Proposta) {
                Proposta prop = obj as Proposta;
                int resultCompare;
                resultCompare = this.AnoProposta.CompareTo(prop.AnoProposta);
                if (resultCompare == 0) resultCompare = this.NumProposta.CompareTo(prop.NumProposta);
                if (resultCompare == 0) resultCompare = this.VersaoNumero.CompareTo(prop.VersaoNumero);
                return resultCompare;
            }
            return 0;
        }

        #endregion

        string _ObservacaoPagamento;
        [Size(500)]
        public string ObservacaoPagamento {
            get { return _ObservacaoPagamento; }
            set { SetPropertyValue<string>("ObservacaoPagamento", ref _ObservacaoPagamento, value); }
        }


        // Reads a database function name from configuration and returns that function's result for
        // this proposal. The function is called only when the name is non-empty and matches the
        // pattern below.
        [NonPersistent]
        public string Legenda {
            get {
                string retorno = string.Empty;

                string nomeFuncao = CFGNetC.ObterValor(this.Session, "BELTATIA_FUNCAOLEGENDAPROPOSTA");

                // The name is placed into the SQL text, not bound as a parameter, so the pattern
                // limits it to letters, digits, '_', '$', '#' and '.'.
                if (!string.IsNullOrEmpty(nomeFuncao) && Regex.IsMatch(nomeFuncao, @"^[A-Za-z0-9_$#.]+$")) {
                    DbCommand cmd =
                        UniLIMSXPOOracleProvider.ObterComandoDaSessao(this.Session);
                    try {
                        cmd.CommandType = CommandType.Text;
                        // Oracle-style query: the function is called from dual with the proposal
                        // key bound as :pCodProposta.
                        cmd.CommandText =

                            "select " + nomeFuncao + "(:pCodProposta) from dual";

                        cmd.Parameters.Clear();
                        DbParameter param;

                        param = cmd.CreateParameter();
                        param.ParameterName = "pCodProposta";
                        param.Value = this.CodProposta;
                        cmd.Parameters.Add(param);

                        retorno = cmd.ExecuteScalar().ToString();
                    } finally {
                        // The command is disposed in finally, so it is released even when the
                        // query throws.
                        cmd.Dispose();
                    }
                }

                return retorno;
            }
        }

        // Changing this sets the flag that makes OnSaved refresh the plan.
        PLANOFINALIDADE _FinalidadeProcesso;
        [Appearance("appearProposta-FinalidadeProcesso", Enabled = false, Criteria = "VersaoStatus='Finalizada'")]
        public PLANOFINALIDADE FinalidadeProcesso {
            get { return _FinalidadeProcesso; }
            set { SetPropertyValue<PLANOFINALIDADE>("FinalidadeProcesso", ref _FinalidadeProcesso, value); }
        }

        PropostaPlano _Plano;
        [NonPersistent]
        public PropostaPlano Plano {
            // Finds the plan by proposal key. If none exists and the version is not finalized, a
            // new plan is created, and it is saved and committed at once only when the proposal
            // already has a key. Otherwise it stays pending in the session.
            get {
                if (_Plano == null) {
                    _Plano = Session.FindObject<PropostaPlano>(new BinaryOperator("CodProposta", CodProposta));
                    if ((_Plano == null) && (VersaoStatus != StatusVersao.Finalizada)) {
                        // Stops changes to non-persistent properties from marking objects in this
                        // session as modified. The setting applies to the whole session and stays
                        // false afterwards.
                        this.Session.IsObjectModifiedOnNonPersistentPropertyChange = false;
                        _Plano = new PropostaPlano(Session);
                        _Plano.CodProposta = this;
                        if (_Plano.CodProposta.CodProposta != 0) {
                            _Plano.Save();
                            // Commits every pending change in the proposal's object space, not
                            // only the new plan.
                            XPObjectSpace.FindObjectSpaceByObject(this).CommitChanges();
                        }
                    }
                }
                return _Plano;
            }
        }

        // Adds the Valor of each item in the given group. A null group returns 0.
        public decimal? Valortotalitensgrupo(Grupoitemproposta pcodgrupo) {

            decimal? retorno = 0;

            if (pcodgrupo != null) {
                foreach (ItemProposta itemProposta in Itens)
                    if (itemProposta.Codgrupoitemproposta != null && itemProposta.Codgrupoitemproposta == pcodgrupo)
                        retorno = retorno + itemProposta.Valor;
            }
            return retorno;
        }

        // Joins the matrix descriptions of the group's test items with ", " and then removes the
        // trailing separator, so A and B give "A, B". Duplicates are kept.
        public string Pegamatrizgrupo(Grupoitemproposta pcodgrupo) {
            string retorno = "";
            if (pcodgrupo != null) {
                foreach (ItemProposta itemProposta in Itens)
                    if (itemProposta.Codgrupoitemproposta != null && itemProposta.Codgrupoitemproposta == pcodgrupo && itemProposta.AsItemEnsaio != null)
                        retorno = retorno + itemProposta.AsItemEnsaio.CodMatriz.DescMatriz + ", ";

                if (retorno != "") {
                    int tamanho = retorno.Length - 2;
                    retorno = retorno.Remove(tamanho, 2);
                }
            }
            return retorno;
        }

        // Returns the longest Prazo among the group's test items whose test record points back to
        // the same item. It is 0 when none qualify or the group is null.
        public int Pegaprazogrupo(Grupoitemproposta pcodgrupo) {

            int retorno = 0;

            if (pcodgrupo != null) {
                foreach (ItemProposta itemProposta in Itens)
                    if (itemProposta.Codgrupoitemproposta != null && itemProposta.Codgrupoitemproposta == pcodgrupo && itemProposta.AsItemEnsaio != null && itemProposta.AsItemEnsaio.CodItemProposta == itemProposta.CodItemProposta && itemProposta.AsItemEnsaio.Prazo > retorno)
                        retorno = itemProposta.AsItemEnsaio.Prazo;
            }
            return retorno;
        }


        // Lists each test item's regulations followed by a line break. The final line break is
        // kept.
        public string Pegadescorggrupo(Grupoitemproposta pcodgrupo) {
            string retorno = "";
            if (pcodgrupo != null) {
                foreach (ItemProposta itemProposta in Itens)
                    if (itemProposta.Codgrupoitemproposta != null && itemProposta.Codgrupoitemproposta == pcodgrupo && itemProposta.AsItemEnsaio != null)
                        retorno = retorno + itemProposta.AsItemEnsaio.ListaRegulamentacoes + "\r\n";
            }
            return retorno;
        }

        // Joins the descriptions of the items in the group with ", " and removes the trailing
        // separator. A null or empty group returns "".
        public string Pegaitensgrupo(Grupoitemproposta pcodgrupo) {
            string retorno = "";
            if (pcodgrupo != null) {
                foreach (ItemProposta itemProposta in Itens)
                    if (itemProposta.Codgrupoitemproposta != null && itemProposta.Codgrupoitemproposta == pcodgrupo)
                        retorno = retorno + itemProposta.DescitemProposta + ", ";

                if (retorno != "") {
                    int tamanho = retorno.Length - 2;
                    retorno = retorno.Remove(tamanho, 2);
                }
            }
            return retorno;
        }
    }
}
