/*
 * Settings of an OBJComercialAnalise for one TipoAmostra. Each row holds four nullable doubles
 * (LIQ, LSQ, LID, LSD), a NotEng reference, UnidEng text, an integer Prazo, nSignif and
 * CasasDecimais. The unique index on CodObjComercial plus CodTipoAmostra allows one row per pair.
 * nSignif reads back non-negative, and CasasDecimais keeps a bool? while handing XPO 1 or 0.
 */
using System;
using TalnerenLib;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;


namespace BeltaTia.Module
{
    /// <summary>
    /// XPLiteObject: no optimistic-lock column and no deferred deletion.
    /// </summary>
    public class RelObjAnaliseTipoAmostra : XPLiteObject
    {
        public RelObjAnaliseTipoAmostra(DevExpress.Xpo.Session session) : base(session) { }

        int _CodRelObjAnaliseTipoAmostra;

        [Browsable(false)]
        [Key(true)]
        public int CodRelObjAnaliseTipoAmostra
        {
            get { return _CodRelObjAnaliseTipoAmostra; }
            set { SetPropertyValue("CodRelObjAnaliseTipoAmostra", ref _CodRelObjAnaliseTipoAmostra, value); }
        }

        OBJComercialAnalise _CodObjComercial;
        /// <summary>
        /// The unique index spans this reference and CodTipoAmostra, so a second row for the same
        /// pair is rejected at save.
        /// </summary>
        [Association("RelObjAnaliseTipoAmostra-OBJComercialAnalise")]
        [Indexed("CodTipoAmostra", Unique = true, Name = "IDX_RELOBJANALISETIPOAMOSTRA")]
        public OBJComercialAnalise CodObjComercial
        {
            get { return _CodObjComercial; }
            set { SetPropertyValue<OBJComercialAnalise>("CodObjComercial", ref _CodObjComercial, value); }
        }

        TipoAmostra _CodTipoAmostra;
        public TipoAmostra CodTipoAmostra
        {
            get { return _CodTipoAmostra; }
            set { SetPropertyValue<TipoAmostra>("CodTipoAmostra", ref _CodTipoAmostra, value); }
        }

        /// <summary>
        /// The four limits are nullable, so an unset value stays null instead of 0.
        /// </summary>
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

        int _Prazo;
        public int Prazo
        {
            get { return _Prazo; }
            set { SetPropertyValue("Prazo", ref _Prazo, value); }
        }

        int? _nSignif;
        public int? nSignif
        {
            // The stored sign is ignored on read: -3 reads as 3 and null stays null. The setter
            // keeps the raw value, so the field may still hold -3.
            get { return (_nSignif != null) ? (int?)Math.Abs((int)_nSignif) : _nSignif; }
            set { SetPropertyValue<int?>("nSignif", ref _nSignif, value); }
        }

        bool? _CasasDecimais;
        public bool? CasasDecimais
        {
            get { return _CasasDecimais; }
            set
            {
                // The backing field keeps the bool? for the getter. The SetPropertyValue overload
                // without ref is given an int under the same property name: true gives 1, and
                // false and null both give 0.
                _CasasDecimais = value;
                if (value == true)
                {
                    SetPropertyValue<int>("CasasDecimais", 1);//verdadeiro
                }
                else
                {
                    SetPropertyValue<int>("CasasDecimais", 0);//falso
                }
            }
        }
    }
}
