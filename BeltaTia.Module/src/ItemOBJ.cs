/*
 * Abstract persistent line item that ties an OBJComercial to an ItemProposta, with quantity,
 * discounts, approval state and stored price values. RecalcularValorSubItem fills ValorUnitario,
 * Valor and ValorUnitarioDesconto in that order and saves. Versions of one item share an
 * ItemOBJAtual record: OnSaving creates that record for a new item, OnSaved moves its pointer to
 * the highest saved version, and OnDeleting moves the pointer back or deletes the record. Pricing
 * reaches Preco.CalculaPreco through IPreco, and package behaviour is read by casting to
 * ItemOBJPacote.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using TalnerenLib;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module {
    [OptimisticLocking(false), DeferredDeletion(false)]
    public abstract class ItemOBJ : XPCustomObject {
        public ItemOBJ(Session session) : base(session) { }
        /// <summary>
        /// New items created for a commercial object start with a quantity of one.
        /// </summary>
        public ItemOBJ(Session session, OBJComercial Obj)
            : base(session) {
            CodOBJComercial = Obj;
            Qtd = 1;
        }

        /// <summary>
        /// Editing the discount flag, the discount or the quantity resets approval to NaoAvaliado,
        /// so an approval never covers values that changed afterwards.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue) {
            base.OnChanged(propertyName, oldValue, newValue);

            if (propertyName == "AplicarDesconto" || propertyName == "Desconto" || propertyName == "Qtd") {
                ItemAprovado = EstadoAprovacao.NaoAvaliado;
            }
          
        }


        int _CodItemOBJ;
        [Browsable(false),Key(true)]
        public int CodItemOBJ {
            get { return _CodItemOBJ; }
            set { SetPropertyValue("CodItemOBJ", ref _CodItemOBJ, value); }
        }

        ItemProposta _CodItemProposta;
        [Association("ItemOBJ-ItemProposta")]
        public ItemProposta CodItemProposta {
            get { return _CodItemProposta; }
            set { SetPropertyValue("CodItemProposta", ref _CodItemProposta, value); }
        }

        OBJComercial _CodOBJComercial;
        [Association("ItemOBJ-OBJComercial")]
        public OBJComercial CodOBJComercial {
            get { return _CodOBJComercial; }
            set { SetPropertyValue("CodOBJComercial", ref _CodOBJComercial, value); }
        }

        int _Qtd;
        public int Qtd {
            get { return _Qtd; }
            set { SetPropertyValue("Qtd", ref _Qtd, value); }
        }

        decimal _Desconto;
        public decimal Desconto {
            get { return _Desconto; }
            set { SetPropertyValue("Desconto", ref _Desconto, value); }
        }

        decimal _DescontoConsiderado;
        public decimal DescontoConsiderado {
            get { return _DescontoConsiderado; }
            set { SetPropertyValue("DescontoConsiderado", ref _DescontoConsiderado, value); }
        }

        bool _AplicarDesconto;
        public bool AplicarDesconto {
            get { return _AplicarDesconto; }
            set { SetPropertyValue("AplicarDesconto", ref _AplicarDesconto, value); }
        }

        EstadoAprovacao _ItemAprovado;
        public EstadoAprovacao ItemAprovado {
            get { return _ItemAprovado; }
            set { SetPropertyValue("ItemAprovado", ref _ItemAprovado, value); }
        }

        Contato _CodContatoAprovacao;
        public Contato CodContatoAprovacao {
            get { return _CodContatoAprovacao; }
            set { SetPropertyValue("CodContatoAprovacao", ref _CodContatoAprovacao, value); }
        }

        DateTime _DhAprovacao;
        public DateTime DhAprovacao {
            get { return _DhAprovacao; }
            set { SetPropertyValue("DhAprovacao", ref _DhAprovacao, value); }
        }

        public bool PacoteIncompletoEDesconto {
            get {
                ItemOBJPacote pacote = this as ItemOBJPacote;
                //roda desconto por peso se o pacote estiver incompleto, com pacote completo usa desconto de todos itens.
                if (pacote != null && pacote.IncompletoUsarPrecoSubItens && pacote.AplicarDesconto && pacote.Objetos.Count != pacote.TodosObjetos.Count && CFGNetC.ObterValor(Session,"BELTATIA_DESCONTOPACOTEPORPESO") == "S")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Packages report their own minimoAtingido; every other item type gives false.
        /// </summary>
        public bool ValorMinimoAtingido
        {
            get
            {
                ItemOBJPacote pacote = this as ItemOBJPacote;
                if (pacote != null)
                    return  pacote.minimoAtingido;
                else
                    return false;
            }
        }

        /// <summary>
        /// Same test as PacoteIncompletoEDesconto, except that AplicarDesconto is not required.
        /// </summary>
        public bool PacoteIncompleto
        {
            get
            {
                ItemOBJPacote pacote = this as ItemOBJPacote;
                if (pacote != null && pacote.IncompletoUsarPrecoSubItens && pacote.Objetos.Count != pacote.TodosObjetos.Count && CFGNetC.ObterValor(Session, "BELTATIA_DESCONTOPACOTEPORPESO") == "S")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Margin after tax on the discounted price, for cost-based IPreco items. Example:
        /// ValorUnitarioDesconto 200 and Imposto 10 give a net of 180; with Custo 135, 1 - 135/180
        /// = 0.25, returned as 25. The result is null for non-IPreco items, other price modes, a
        /// missing discounted price, or a net of zero (for example Imposto 100), which avoids
        /// dividing by zero.
        /// </summary>
        public Decimal? MargemPosDesconto {
            get {
                if (this as IPreco != null) {
                    if ((this as IPreco).ModoPreco == BasePreco.Custo) {
                        if (ValorUnitarioDesconto != null) {
                            var valorLiquido = (Convert.ToDecimal(ValorUnitarioDesconto) * (1 - Imposto / 100));
                            if (valorLiquido != 0) {
                                var retorno = (1 - ((this as IPreco).Custo / valorLiquido));

                                return retorno * 100;
                            } else {
                                return null;
                            }
                        } else {
                            return null;
                        }
                    } else {
                        return null;
                    }
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Passes this item as IPreco; for a subclass that does not implement IPreco, the argument
        /// is null.
        /// </summary>
        public virtual decimal? CalcValorUnitario() {
            return Preco.CalculaPreco(this as IPreco);
        }

        /// <summary>
        /// Has a side effect: DescontoConsiderado is first overwritten with Desconto, and
        /// CalcValorUnitarioDesconto later reads that value for packages. Example: unit 50, Qtd 3
        /// and Desconto 10 with AplicarDesconto give 150 * 90 / 100 = 135. A null unit price makes
        /// the result null.
        /// </summary>
        public virtual decimal? CalcValor() {
            if (DescontoConsiderado != Desconto) {
                DescontoConsiderado = Desconto;
            }
            if (AplicarDesconto) {
                var x = CalcValorUnitario();
                var y = ((decimal)Qtd);
                var s = x * y;
                var desc = (100 - Desconto);
                var produto = s * desc;

                return produto / 100;
            } else {                
                    var x = CalcValorUnitario();
                    var y = ((decimal)Qtd);
                return x * y;
            }
        }

        /// <summary>
        /// Starts from the stored ValorUnitario, so that value must be current first. Up to three
        /// discounts then apply multiplicatively: the item's, the proposal item's and the
        /// proposal's. Example: 100 with 10%, 5% and 20% gives 90, then 85.5, then 68.4. The result
        /// is null when the item is deleted or has no proposal item or proposal.
        /// </summary>
        public virtual decimal? CalcValorUnitarioDesconto() {
            if (!IsDeleted) {
                
                if (CodItemProposta != null) {
                    if (CodItemProposta.CodProposta != null) {
                        var retorno = ValorUnitario;

                        if (AplicarDesconto) {
                            decimal desconto;
                            // Packages use DescontoConsiderado, which CalcValor has just
                            // synchronized; every other item type uses Desconto directly.
                            if (AsItemOBJPacote == null) {
                                desconto = Desconto;
                            } else {
                                desconto = DescontoConsiderado;
                            }
                            retorno = retorno * ((100 - (desconto)) / 100);
                        }
                        if (CodItemProposta.AplicarDesconto) {
                            var desconto = CodItemProposta.Desconto;
                            retorno = retorno * ((100 - (desconto)) / 100);
                        }
                        if (CodItemProposta.CodProposta.AplicarDesconto) {
                            var desconto = CodItemProposta.CodProposta.Desconto;
                            retorno = retorno * ((100 - (desconto)) / 100);
                        }
                        return retorno;
                    } else {
                        return null;
                    }
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }

        decimal? _Valor;
        public decimal? Valor
        {
            get { return _Valor; }
            set { SetPropertyValue("Valor", ref _Valor, value); }
        }

        decimal? _ValorUnitario;
        public decimal? ValorUnitario
        {
            get { return _ValorUnitario; }
            set { SetPropertyValue("ValorUnitario", ref _ValorUnitario, value); }
        }

        decimal? _ValorUnitarioDesconto;
        public decimal? ValorUnitarioDesconto
        {
            get { return _ValorUnitarioDesconto; }
            set { SetPropertyValue("ValorUnitarioDesconto", ref _ValorUnitarioDesconto, value); }
        }

        /// <summary>
        /// Undiscounted total, computed from the stored unit price on each read and not saved.
        /// </summary>
        [NonPersistent]
        public decimal? ValorTotal {
            get {
                var x = ValorUnitario;
                var y = ((decimal)Qtd);
                return x * y;
            }
        }

        decimal? _ValorDoItem;
        /// <summary>
        /// Reads through to Valor; the getter does not read the field that the setter writes.
        /// </summary>
        public decimal? ValorDoItem {
            get {
                return Valor;
            }
            set { SetPropertyValue("ValorDoItem", ref _ValorDoItem, value); }
        }
        
        /// <summary>
        /// Only an item without an ItemOBJAtual, that is, a new item, gets a new shared record and
        /// version 1. Later versions keep the VersaoNumero that was assigned to them.
        /// </summary>
        protected override void OnSaving() {
            if (NumItemOBJ == null) {
                NumItemOBJ = new ItemOBJAtual(Session);
                VersaoNumero = 1;
            }
            base.OnSaving();
        }
        /// <summary>
        /// Runs after the save, so this item is already stored when the shared record is pointed at
        /// it.
        /// </summary>
        protected override void OnSaved() {
            AtualizaItemAtual();
            base.OnSaved();
        }
        /// <summary>
        /// AfterConstruction runs only for newly created objects, so loaded items keep their stored
        /// ItemPorDemanda value; the default comes from the BELTATIA_SUBITEMPORDEMANDADEFAULT
        /// setting.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();

            string prodDemanda = CFGNetC.ObterValor(Session, "BELTATIA_SUBITEMPORDEMANDADEFAULT");
            if (prodDemanda == "S")
            {
                ItemPorDemanda = true;
            }
        }

        /// <summary>
        /// Atualiza o cache de itens atual
        /// </summary>
        public void AtualizaItemAtual() {
            // Requires CodItemProposta and NumItemOBJ to be set. Items of contract proposals use
            // the CodItemOBJContrato slot, and all other items use CodItemOBJ. The pointer moves
            // only when the slot is empty or holds a lower version: if it points at version 2,
            // saving version 3 moves it, but saving version 2 again does not.
            if (CodItemProposta.CodProposta != null) {
                if (CodItemProposta.CodProposta.Contrato) {
                    if (NumItemOBJ.CodItemOBJContrato == null || NumItemOBJ.CodItemOBJContrato.VersaoNumero < VersaoNumero) {
                        NumItemOBJ.CodItemOBJContrato = this;
                        NumItemOBJ.Save();
                        // Commits only when the session is not already saving objects. During a
                        // commit, the pointer change is saved with that commit instead.
                        if (!Session.IsObjectsSaving) {
                            Session.CommitTransaction();
                        }
                    }
                } else {
                    if (NumItemOBJ.CodItemOBJ == null || NumItemOBJ.CodItemOBJ.VersaoNumero < VersaoNumero) {
                        NumItemOBJ.CodItemOBJ = this;
                        NumItemOBJ.Save();
                        if (!Session.IsObjectsSaving) {
                            Session.CommitTransaction();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The order matters: CalcValorUnitarioDesconto reads the ValorUnitario just set, and for
        /// packages it reads the DescontoConsiderado that CalcValor has just synchronized.
        /// </summary>
        public void RecalcularValorSubItem() {
            ValorUnitario = CalcValorUnitario();
            Valor = CalcValor();
            ValorUnitarioDesconto = CalcValorUnitarioDesconto();
                Save();
        }

        protected override void OnDeleting() {
            // Items of a contract proposal cannot be deleted on their own, only while the proposal
            // itself is being deleted. CodItemProposta and its proposal must be non-null here.
            if ((CodItemProposta.CodProposta.Contrato) && CodItemProposta.CodProposta.IsDeleted == false) {
                throw new Exception("Não é possivel apagar itens de um contrato");
            }
            // Unless a newer version exists, moves the current pointer back to the previous
            // version. When there is none, the shared current-item record goes too.
            ItemOBJ it = Session.FindObject<ItemOBJ>(CriteriaOperator.Parse("NumItemOBJ = ? and VersaoNumero = ?", NumItemOBJ.NumItemOBJ, (VersaoNumero - 1)));
            ItemOBJ newer = Session.FindObject<ItemOBJ>(CriteriaOperator.Parse("NumItemOBJ = ? and VersaoNumero > ?", NumItemOBJ.NumItemOBJ, VersaoNumero));
            // Example with versions 1, 2 and 3: deleting 3 points the record at 2. Deleting 2
            // while 3 exists leaves the pointer alone. Deleting the only version, 1, deletes the
            // record.
            if (it != null && newer == null) {
                NumItemOBJ.CodItemOBJ = it;
            } else if (newer == null) {
                NumItemOBJ.Delete();
            }
            base.OnDeleting();
        }

        /// <summary>
        /// Each concrete item type supplies its own way of copying data from its commercial object.
        /// </summary>
        public abstract void CopiaDadosOBJComercial();

        /// <summary>
        /// This and the two casts below return null when the item is a different subtype.
        /// </summary>
        public ItemOBJPacote AsItemOBJPacote {
            get { return this as ItemOBJPacote; }
        }

        public ItemOBJAnalise AsItemOBJAnalise {
            get { return this as ItemOBJAnalise; }
        }

        public ItemOBJGenerico AsItemOBJGenerico {
            get { return this as ItemOBJGenerico; }
        }

        ItemOBJAtual _NumItemOBJ;
        public ItemOBJAtual NumItemOBJ {
            get { return _NumItemOBJ; }
            set { SetPropertyValue("NumItemOBJ", ref _NumItemOBJ, value); }
        }

        int _VersaoNumero;
        public int VersaoNumero {
            get { return _VersaoNumero; }
            set { SetPropertyValue("VersaoNumero", ref _VersaoNumero, value); }
        }

        decimal _Imposto;
        public decimal Imposto {
            get { return _Imposto; }
            set { SetPropertyValue("Imposto", ref _Imposto, value); }
        }

        bool _ItemPorDemanda;
        public bool ItemPorDemanda {
            get { return _ItemPorDemanda; }
            set { SetPropertyValue("ItemPorDemanda", ref _ItemPorDemanda, value); }
        }

        /// <summary>
        /// Virtual so that subclasses can supply their own grid text; without a commercial object
        /// it returns an empty string.
        /// </summary>
        public virtual string GetDetalheGrid() {
            if (CodOBJComercial == null) {
                return "";
            } else {
                return CodOBJComercial.DetalheGrid;
            }
        }

        [NonPersistent]
        public string DetalheGrid {
            get { return GetDetalheGrid(); }
        }

        /// <summary>
        /// Flattens items into commercial objects, keeping their order and any duplicates. Each
        /// package is followed by its members, so analysis A and package P holding X and Y give A,
        /// P, X, Y. An item with no commercial object adds null.
        /// </summary>
        public static System.Collections.Generic.IList<OBJComercial> ListaProdutos(IList<ItemOBJ> vItens) {
            var retorno = new System.Collections.Generic.List<OBJComercial>();
            foreach (ItemOBJ oitem in vItens) {
                retorno.Add(oitem.CodOBJComercial);
                if (oitem is ItemOBJPacote) {
                    foreach (ItemOBJPacoteOBJ oPacote in oitem.AsItemOBJPacote.Objetos) {
                        retorno.Add(oPacote.CodObjComercial);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Virtual. It falls back to an empty string when no commercial object is set.
        /// </summary>
        public virtual string DescItemOBJ {
            get {
                if (CodOBJComercial != null) {
                    return CodOBJComercial.DescOBJComercial;
                } else {
                    return "";
                }
            }
        }
    }
}
