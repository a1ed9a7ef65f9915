/*
 * Persistent XPO record holding the price, limit, notation and rounding settings of one analysis
 * item, plus a routine that fills them from template records. CopiaDadosOBJComercial takes the
 * matrix from the linked proposal item and looks up a matrix price record and a sample-type
 * record. It copies values from whichever of those it finds, and falls back to the
 * OBJComercialAnalise itself for any lookup that finds nothing. Most setters go through
 * SetPropertyValue so XPO raises change notifications. CasasDecimais keeps its own field
 * separately.
 */
using System;
using DevExpress.Xpo;


namespace BeltaTia.Module
{
    /// <summary>
    /// With DeferredDeletion off, deleting removes the row rather than marking it, and with
    /// OptimisticLocking off, saves do not check a lock field.
    /// </summary>
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class ItemOBJAnalise : ItemOBJ, IPreco
    {
        private BasePreco _modoPreco;
        private decimal _PrecoFixo;
        private decimal _Custo;
        private int _Margem;
        private bool _EnsaioTerceirizado;
        private int _Prazo;
        private double? _LIQ;
        private double? _LSQ;
        private double? _LID;
        private double? _LSD;
        private NotEng _CodEng;
        private string _UnidEng;
        /// <summary>
        /// The stored value may be negative; the nSignif getter hides the sign.
        /// </summary>
        private int? _nSignif;
        private bool _Acreditado;
        private bool? _CasasDecimais;

        public ItemOBJAnalise(Session session)
            : base(session)
        {
        }
        public ItemOBJAnalise(Session session, OBJComercialAnalise Obj)
            : base(session, Obj)
        {
        }

        public BasePreco ModoPreco
        {
            get { return _modoPreco; }
            set { SetPropertyValue("ModoPreco", ref _modoPreco, value); }
        }

        public decimal PrecoFixo
        {
            get { return _PrecoFixo; }
            set { SetPropertyValue("PrecoFixo", ref _PrecoFixo, value); }
        }

        public decimal Custo
        {
            get { return _Custo; }
            set { SetPropertyValue("Custo", ref _Custo, value); }
        }

        public int Margem
        {
            get { return _Margem; }
            set { SetPropertyValue("Margem", ref _Margem, value); }
        }

        public bool EnsaioTerceirizado
        {
            get { return _EnsaioTerceirizado; }
            set { SetPropertyValue("EnsaioTerceirizado", ref _EnsaioTerceirizado, value); }
        }

        public int Prazo
        {
            get { return _Prazo; }
            set { SetPropertyValue("Prazo", ref _Prazo, value); }
        }

        public double? LIQ
        {
            get { return _LIQ; }
            set { SetPropertyValue("LIQ", ref _LIQ, value); }
        }

        public double? LSQ
        {
            get { return _LSQ; }
            set { SetPropertyValue("LSQ", ref _LSQ, value); }
        }

        public double? LID
        {
            get { return _LID; }
            set { SetPropertyValue("LID", ref _LID, value); }
        }

        public double? LSD
        {
            get { return _LSD; }
            set { SetPropertyValue("LSD", ref _LSD, value); }
        }

        public NotEng CodEng
        {
            get { return _CodEng; }
            set { SetPropertyValue("CodEng", ref _CodEng, value); }
        }

        public string UnidEng
        {
            get { return _UnidEng; }
            set { SetPropertyValue("UnidEng", ref _UnidEng, value); }
        }

        public int? nSignif
        {
            get
            {
                // A non-null value is returned as its absolute value, so a stored -3 reads as 3,
                // while null passes through unchanged.
                if (_nSignif != null)
                    return Math.Abs(_nSignif.Value);
                else
                    return _nSignif;
            }
            set { SetPropertyValue("nSignif", ref _nSignif, value); }
        }

        /// <summary>
        /// Precondition: CodItemProposta must be an ItemPropostaEnsaio. The as-cast on the next
        /// lines is dereferenced without a null check.
        /// </summary>
        public override void CopiaDadosOBJComercial()
        {
            int? CodMatriz = null;
            OBJAnaliPrecoMatriz Modelo = null;
            RelObjAnaliseTipoAmostra AmostraModelo = null;
            if ((CodItemProposta as ItemPropostaEnsaio).CodMatriz != null)
                CodMatriz = (CodItemProposta as ItemPropostaEnsaio).CodMatriz.CodMatriz;

            // Only an OBJComercialAnalise is copied from; for any other commercial object the item
            // keeps its current values.
            if (CodOBJComercial is OBJComercialAnalise)
            {
                // Without a matrix, both lookups are skipped, Modelo and AmostraModelo stay null,
                // and every value below comes from the commercial object.
                if (CodMatriz != null)
                {

                    // The price record is matched on both the matrix code and this item's
                    // commercial object code. FindObject yields null when none matches.
                    Modelo = Session.FindObject<OBJAnaliPrecoMatriz>(
                        DevExpress.Data.Filtering.CriteriaOperator.Parse("Codmatriz = ? and Codobjcomercial = ?", CodMatriz, this.CodOBJComercial.CodObjComercial));

                    // The sample-type record must belong to this commercial object and have a
                    // Matriz entry whose CodTipoAmostra equals this record's and whose CodMatriz
                    // is the chosen matrix; ^ refers to the outer record.
                    AmostraModelo = Session.FindObject<RelObjAnaliseTipoAmostra>(
                        DevExpress.Data.Filtering.CriteriaOperator.Parse("CodObjComercial = ? and [<Matriz>][^.CodTipoAmostra = CodTipoAmostra and CodMatriz = ?]", this.CodOBJComercial, CodMatriz));

                }


                // A matrix record supplies both the price and the accreditation flag.
                // EnsaioTerceirizado and Prazo still come from the commercial object in every
                // case.
                if (Modelo != null)
                {
                    Preco.Copy(Modelo, this);

                    this.Acreditado = Modelo.Acreditado;
                }
                else
                {
                    Preco.Copy(this.CodOBJComercial as OBJComercialAnalise, this);

                    this.Acreditado = (this.CodOBJComercial as OBJComercialAnalise).Acreditado;
                }
                this.EnsaioTerceirizado = (this.CodOBJComercial as OBJComercialAnalise).EnsaioTerceirizado;


                // Limits, notation, unit, significant digits and decimal setting are taken as one
                // group from a single source, never mixed.
                if (AmostraModelo != null)
                {
                    this.LIQ = AmostraModelo.LIQ;
                    this.LSQ = AmostraModelo.LSQ;
                    this.LID = AmostraModelo.LID;
                    this.LSD = AmostraModelo.LSD;
                    this.CodEng = AmostraModelo.CodEng;
                    this.UnidEng = AmostraModelo.UnidEng;
                    this.nSignif = AmostraModelo.nSignif;
                    this.CasasDecimais = AmostraModelo.CasasDecimais;
                }
                else
                {
                    this.LIQ = (this.CodOBJComercial as OBJComercialAnalise).LIQ;
                    this.LSQ = (this.CodOBJComercial as OBJComercialAnalise).LSQ;
                    this.LID = (this.CodOBJComercial as OBJComercialAnalise).LID;
                    this.LSD = (this.CodOBJComercial as OBJComercialAnalise).LSD;
                    // The notation is fetched again by its key in this item's own Session. If the
                    // commercial object has none, CodEng keeps its previous value instead of being
                    // cleared.
                    if ((this.CodOBJComercial as OBJComercialAnalise).CodEng != null)
                        this.CodEng = Session.FindObject<NotEng>(
                            DevExpress.Data.Filtering.CriteriaOperator.Parse("CodEng = ?", (this.CodOBJComercial as OBJComercialAnalise).CodEng.CodEng));
                    this.UnidEng = (this.CodOBJComercial as OBJComercialAnalise).UnidEng;
                    this.nSignif = (this.CodOBJComercial as OBJComercialAnalise).nSignif;
                    this.CasasDecimais = (this.CodOBJComercial as OBJComercialAnalise).CasasDecimais;
                }
                this.Prazo = (this.CodOBJComercial as OBJComercialAnalise).Prazo;
            }
        }

        public bool Acreditado
        {
            get { return _Acreditado; }
            set { SetPropertyValue("Acreditado", ref _Acreditado, value); }
        }

        /// <summary>
        /// Always returns this class's own type, whatever the runtime subtype.
        /// </summary>
        public Type TipoItemProposta()
        {
            return typeof(ItemOBJAnalise);
        }
        public override string DescItemOBJ
        {
            get {
                // Without a commercial object the description is an empty string; otherwise it
                // depends on this item's Acreditado flag.
                if (this.CodOBJComercial != null)
                    return this.CodOBJComercial.AsAnalise.FormatDescAnali(this.Acreditado);
                else
                    return ""; }
        }
         
        public bool? CasasDecimais
        {
            get
            {
                return _CasasDecimais;
            }
            set
            {
                // The field keeps the nullable value as given, so the getter can return null.
                _CasasDecimais = value;
                // A null value counts as false, so setting null passes 0 to SetPropertyValue while
                // the field stays null.
                if (value ?? false)
                {
                    SetPropertyValue("CasasDecimais", 1);
                }
                else
                {
                    SetPropertyValue("CasasDecimais", 0);
                }
            }
        }
    }

}
