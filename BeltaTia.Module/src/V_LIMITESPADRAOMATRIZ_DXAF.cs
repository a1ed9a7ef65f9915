/*
 * Maps a record keyed by a string PK. It holds references to ANALISE, ORGREGULA, COMPDIST and
 * TCLASSE objects, lower and upper limits, a multiplier, a unit, a limit text, a count of
 * significant digits and a decimal-places flag. Every property except CasasDecimais stores through
 * SetPropertyValue with its backing field. CasasDecimais keeps a nullable bool in its field but
 * reports an int to SetPropertyValue.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{

	public class V_LIMITESPADRAOMATRIZ_DXAF : XPLiteObject
    {
		public V_LIMITESPADRAOMATRIZ_DXAF(Session session) : base(session) { }
		
		private string _PK;
		/// <summary>
		/// Key(false) turns off key generation, so PK must be supplied by the creating code.
		/// </summary>
		[Key(false)]
		public string PK
		{
			get { return _PK; }
			set { SetPropertyValue<string>("PK", ref _PK, value); }
		}

		private string _DescGruPort;
		public string DescGruPort
		{
			get { return _DescGruPort; }
			set { SetPropertyValue<string>("DescGruPort", ref _DescGruPort, value); }
		}

		private int _GruPort;
		public int GruPort
		{
			get { return _GruPort; }
			set { SetPropertyValue("GruPort", ref _GruPort, value); }
		}

		private ANALISE _CodAnali;
		public ANALISE CodAnali
		{
			get { return _CodAnali; }
			set { SetPropertyValue<ANALISE>("CodAnali", ref _CodAnali, value); }
		}

		private ORGREGULA _CodOrg;
		public ORGREGULA CodOrg
		{
			get { return _CodOrg; }
			set { SetPropertyValue<ORGREGULA>("CodOrg", ref _CodOrg, value); }
		}

		private COMPDIST _CodCompDist;
		public COMPDIST CodCompDist
		{
			get { return _CodCompDist; }
			set { SetPropertyValue<COMPDIST>("CodCompDist", ref _CodCompDist, value); }
		}

		private TCLASSE _CdClasse;
		public TCLASSE CdClasse
		{
			get { return _CdClasse; }
			set { SetPropertyValue<TCLASSE>("CdClasse", ref _CdClasse, value); }
		}

		/// <summary>
		/// The limits and multiplier are nullable, so a missing value stays distinct from 0.
		/// </summary>
		private Nullable<double> _LimInf;
		public Nullable<double> LimInf
		{
			get { return _LimInf; }
			set { SetPropertyValue<Nullable<double>>("LimInf", ref _LimInf, value); }
		}

		private Nullable<double> _LimSup;
		public Nullable<double> LimSup
		{
			get { return _LimSup; }
			set { SetPropertyValue<Nullable<double>>("LimSup", ref _LimSup, value); }
		}

		private Nullable<double> _MultEng;
		public Nullable<double> MultEng
		{
			get { return _MultEng; }
			set { SetPropertyValue<Nullable<double>>("MultEng", ref _MultEng, value); }
		}

		private string _UnidEng;
		public string UnidEng
		{
			get { return _UnidEng; }
			set { SetPropertyValue<string>("UnidEng", ref _UnidEng, value); }
		}

		private string _LimiteTxt;
		/// <summary>
		/// Caps the stored limit text at 30 characters.
		/// </summary>
		[Size(30)]
		public string LimiteTxt
		{
			get { return _LimiteTxt; }
			set { SetPropertyValue<string>("LimiteTxt", ref _LimiteTxt, value); }
		}

		private int _NSignif;
		public int NSignif
		{
			get { return _NSignif; }
			set { SetPropertyValue("NSignif", ref _NSignif, value); }
		}

		private Nullable<System.Boolean> _CasasDecimais;
		public Nullable<System.Boolean> CasasDecimais
		{
			get 
			{ 
				return _CasasDecimais; 
			}
			set
			{
                // The getter reads only this field, so a value set to null reads back as null,
                // even though 0 is reported below.
                _CasasDecimais = value;
                // Null counts as false: true reports 1, while false or null reports 0.
                if (value ?? false)
                {
                    SetPropertyValue<int>("CasasDecimais", 1);
                }
                else
                {
                    SetPropertyValue<int>("CasasDecimais", 0);
                }
            }
		}

    }
}
