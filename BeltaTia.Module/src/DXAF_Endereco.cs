/*
 * Holds an XPO persistent address. The user can either pick existing state, municipality,
 * neighbourhood and street records, or type new names. The non-persistent CriarMunicipio,
 * CriarBairro and CriarLogra flags choose the mode for each level, and the class-level appearance
 * rules switch the matching actions on and off. OnChanged cascades edits downward (state, then
 * locality, then neighbourhood) unless BeginChange has suspended it. OnSaving assigns a key when
 * needed and calls CriaEndereco, which finds or creates the Estado, Municipio, Bairro and
 * Logradouro rows behind the typed text. The PreencheCEP overloads prefill the object from a
 * postal-code row or from another stored address.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using Microsoft.SqlServer.Server;
using System.ComponentModel;
using DevExpress.Persistent.Base;


namespace BeltaTia.Module
{
    /// <summary>
    /// DeferredDeletion(false) makes Delete remove rows outright instead of marking them. Each
    /// Appearance rule hides its action while its criteria holds. Each Novo/Selec pair therefore
    /// behaves as a toggle: for streets exactly one of saNovoLogra and saSelecLogra is visible.
    /// Both municipality actions are hidden while CodUF is null.
    /// </summary>
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [AppearanceAttribute("caActionSelecMunicipio", TargetItems = "saSelecMunicipio", AppearanceItemType = "Action", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide,
    Criteria = "CriarMunicipio==false  || IsNull(CodUF)")]
    [AppearanceAttribute("caActionNovoLogra", TargetItems = "saNovoLogra", AppearanceItemType = "Action", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide,
    Criteria = "CriarLogra==true")]
    [AppearanceAttribute("caActionNovoBairro", TargetItems = "saNovoBairro", AppearanceItemType = "Action", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide,
    Criteria = "CriarBairro || (IsNull(CodLocalidade) && !CriarMunicipio)")]
    [AppearanceAttribute("caActionSelecBairro", TargetItems = "saSelecBairro", AppearanceItemType = "Action", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide,
    Criteria = "CriarBairro==false || (IsNull(CodLocalidade) && !CriarMunicipio)")]
    [AppearanceAttribute("caActionNovoMunicipio", TargetItems = "saNovoMunicipio", AppearanceItemType = "Action", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide,
    Criteria = "CriarMunicipio==true || IsNull(CodUF)")]
    [AppearanceAttribute("caActionSelecLogra", TargetItems = "saSelecLogra", AppearanceItemType = "Action", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide,
    Criteria = "CriarLogra==false")]
    public class DXAF_Endereco : XPCustomObject
    {
        #region Private Variables
        int codEndereco;
        Cep_UFs _CodUF;
        Cep_Localidades _CodLocalidade;
        bool _CriarMunicipio;
        string _DescMunicipio;
        bool _CriarBairro;
        string _DescBairro;
        Bairro codBairro;

        Logradouro codLogra;
        bool _CriarLogra;
        string descLogra;
        TitLogra codTitLogra;
        TpoLogra codTpoLogra;
        Preposicao codPrep;
        Estado codEstado;
        string cep;
        string complemento;
        int numero;
        /// <summary>
        /// Set by BeginChange and cleared by EndChange. While it is true, OnChanged runs only the
        /// base handling and skips every cascade below.
        /// </summary>
        bool ignoreChanged;
        #endregion
        public DXAF_Endereco(Session session) : base(session) { }

        #region Propriedades publicas

        [Browsable(false)]
        [Key(true)]
        public int CodEndereco
        {
            get { return codEndereco; }
            set { SetPropertyValue("CodEndereco", ref codEndereco, value); }
        }

        /// <summary>
        /// ImmediatePostData posts each selection at once, so the CodUF cascade in OnChanged runs
        /// while the user edits, not only on save.
        /// </summary>
        [NonPersistent]
        [RuleRequiredField("", DefaultContexts.Save)]
        [ImmediatePostData]
        public Cep_UFs CodUF
        {
            // CodUF is not persistent. It is derived lazily from CodEstado by matching Sigla to
            // AbrevEstado (again after CodEstado changes), and stays null when no Cep_UFs record
            // has that abbreviation.
            get
            {
                if (_CodUF == null && CodEstado != null)
                {
                    _CodUF = Session.FindObject<Cep_UFs>(new BinaryOperator("Sigla", CodEstado.AbrevEstado));
                }
                return _CodUF;
            }
            set { SetPropertyValue<Cep_UFs>("CodUF", ref _CodUF, value); 
                
            }
        }

        /// <summary>
        /// The lookup lists only localities of the currently selected CodUF. Because the property
        /// is non-persistent, it is empty after a load until SetupInterface or the user fills it.
        /// </summary>
        [NonPersistent]
        [DataSourceCriteria("CodUF = '@This.CodUF'")]
        [ImmediatePostData]
        [AppearanceAttribute("caCodLocalidade_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarMunicipio=true || IsNull(CodUF)")]
        public Cep_Localidades CodLocalidade
        {
            get { return _CodLocalidade; }
            set { SetPropertyValue<Cep_Localidades>("CodLocalidade", ref _CodLocalidade, value); }
        }
        /// <summary>
        /// Rebuilds the non-persistent locality state for a record that has a neighbourhood but no
        /// CodLocalidade. It matches a Cep_Localidades by the neighbourhood's municipality name. If
        /// one is found, the record goes to select mode. If not, the name is copied into
        /// DescMunicipio and create mode is used. BeginChange is needed because the CodLocalidade
        /// cascade would otherwise null CodBairro, and the CriarMunicipio cascade would undo the
        /// locality just found. The finally block re-enables cascades even when a lookup throws.
        /// </summary>
        public void SetupInterface()
        {
            BeginChange();
            try
            {
                if (CodLocalidade == null && CodBairro != null)
                {
                    CodLocalidade = Session.FindObject<Cep_Localidades>(new BinaryOperator("Descricao", CodBairro.CodMunicipio.DescMunicipio));

                    if (CodLocalidade == null)
                    {
                        DescMunicipio = CodBairro.CodMunicipio.DescMunicipio;
                        CriarMunicipio = true;
                    }
                    else
                    {
                        CriarMunicipio = false;
                    }
                }
            }
            finally
            {
                EndChange();
            }
        }
        /// <summary>
        /// Fixed hint text. Its appearance rule shows it according to whether a state is selected.
        /// </summary>
        [AppearanceAttribute("caCodLocalidade_DisableMsg_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "! IsNull(CodUF)")]
        public string CodLocalidade_DisableMsg
        {
            get
            {
                return "É necessário selecionar o estado";
            }
        }
        [AppearanceAttribute("caCodBairro_DisableMsg_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "(! IsNull(CodLocalidade)) || CriarMunicipio")]
        public string CodBairro_DisableMsg
        {
            get
            {
                return "É necessário selecionar o municipio";
            }
        }
        /// <summary>
        /// True when the municipality is typed into DescMunicipio rather than chosen from
        /// CodLocalidade. Any change to it clears CodLocalidade through OnChanged.
        /// </summary>
        [NonPersistent]
        [Browsable(false)]
        public bool CriarMunicipio
        {
            get { return _CriarMunicipio; }
            set { SetPropertyValue<bool>("CriarMunicipio", ref _CriarMunicipio, value); }
        }
        /// <summary>
        /// The setter writes the field directly, so assigning DescMunicipio raises no change
        /// notification and no cascade. Its value also filters the CodBairro lookup list.
        /// </summary>
        [NonPersistent]
        [RuleRequiredField("rqDXAF_Endereco_DescMunicipio", DefaultContexts.Save, TargetCriteria = "CriarMunicipio==true")]
        [AppearanceAttribute("caDescMunicipio_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarMunicipio==false || IsNull(CodUF)")]
        public string DescMunicipio
        {
            get { return _DescMunicipio; }
            set { _DescMunicipio = value; }
        }

        [NonPersistent]
        [Browsable(false)]
        public bool CriarBairro
        {
            get { return _CriarBairro; }
            set { SetPropertyValue<bool>("CriarBairro", ref _CriarBairro, value);}
        }
                
        [RuleRequiredField("rqDXAF_EnderecoDescBairro", DefaultContexts.Save, TargetCriteria = "CriarBairro==true")]
        [AppearanceAttribute("caDescBairro_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "(CriarBairro==false)")]
        [NonPersistent]
        [Size(70)]
        public string DescBairro
        {
            // In create mode, or with no neighbourhood chosen, this returns the typed text.
            // Otherwise it returns the selected Bairro's own name and ignores _DescBairro. For
            // example, with CriarBairro false and a Bairro named "Centro", it returns "Centro"
            // whatever was typed.
            get 
            {
                if (CriarBairro || codBairro == null)
                {
                    return _DescBairro;
                }
                else
                {
                    return CodBairro.DescBairro;
                }
            }
            set { _DescBairro = value; }
        }
                
        /// <summary>
        /// Required only in select mode. The lookup matches neighbourhoods by municipality name
        /// equal to DescMunicipio, not by municipality key.
        /// </summary>
        [RuleRequiredField("rqDXAF_EnderecoCodBairro", DefaultContexts.Save, TargetCriteria = "CriarBairro==false")]
        [DataSourceCriteria("CodMunicipio.DescMunicipio = '@This.DescMunicipio'")]
        [ImmediatePostData]
        [AppearanceAttribute("caCodBairro_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarBairro || (IsNull(CodLocalidade) && !CriarMunicipio)")]
        public Bairro CodBairro
        {
            get { return codBairro; }
            set { SetPropertyValue<Bairro>("CodBairro", ref codBairro, value); }
        }      
        
        /// <summary>
        /// The persisted street reference. OnLoaded copies its parts into the non-persistent fields
        /// below.
        /// </summary>
        [RuleRequiredField("rqDXAF_EnderecoCodLogra", DefaultContexts.Save, TargetCriteria = "CriarLogra==false")]
        [AppearanceAttribute("caCodLogra_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarLogra==true")]
        public Logradouro CodLogra
        {
            get { return codLogra; }
            set { SetPropertyValue<Logradouro>("CodLogra", ref codLogra, value); }
        }
        
        [NonPersistent]
        [Browsable(false)]
        public bool CriarLogra
        {
            get { return _CriarLogra; }
            set { SetPropertyValue<bool>("CriarLogra", ref _CriarLogra, value); }
        }
        
        /// <summary>
        /// DescLogra, CodTitLogra, CodTpoLogra and CodPrep are the editable parts of a street.
        /// CriaEndereco uses them to find an existing Logradouro or build a new one when CriarLogra
        /// is true.
        /// </summary>
        [RuleRequiredField("rqDXAF_EnderecoDescLogra", DefaultContexts.Save, TargetCriteria = "CriarLogra==true")]
        [NonPersistent]
        [Size(75)]
        [AppearanceAttribute("caDescLogra_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarLogra==false")]
        public string DescLogra
        {
            get { return descLogra; }
            set { SetPropertyValue<string>("DescLogra", ref descLogra, value);}
        }
        
        [NonPersistent]
        [AppearanceAttribute("caCodTitLogra_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarLogra==false")]
        public TitLogra CodTitLogra
        {
            get { return codTitLogra; }
            set { SetPropertyValue<TitLogra>("CodTitLogra", ref codTitLogra, value); }
        }      
        
        [NonPersistent]
        [AppearanceAttribute("caCodTpoLogra_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarLogra==false")]
        public TpoLogra CodTpoLogra
        {
            get { return codTpoLogra; }
            set { SetPropertyValue<TpoLogra>("CodTpoLogra", ref codTpoLogra, value); }
        }
        
        [NonPersistent]
        [AppearanceAttribute("caCodPrep_Visible", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show, Criteria = "CriarLogra==false")]
        public Preposicao CodPrep
        {
            get { return codPrep; }
            set { SetPropertyValue<Preposicao>("CodPrep", ref codPrep, value);}
        }
        
        [ImmediatePostData]
        public Estado CodEstado
        {
            get { return codEstado; }
            // SetPropertyValue returns true only on a real change. Clearing _CodUF then makes the
            // CodUF getter re-derive the UF from the new state. The field is cleared directly, so
            // the CodUF cascade in OnChanged does not run.
            set { if (SetPropertyValue<Estado>("CodEstado", ref codEstado, value)) _CodUF = null; }
        }

        public string Cep
        {
            get { return cep; }
            set { SetPropertyValue<string>("Cep", ref cep, value);}
        }
        
        public string Complemento
        {
            get { return complemento; }
            set { SetPropertyValue<string>("Complemento", ref complemento, value);}
        }
        
        public int Numero
        {
            get { return numero; }
            set { SetPropertyValue<int>("Numero", ref numero, value);}
        }
        /// <summary>
        /// Short label that truncates the full street name to its first 8 characters. "Rua das
        /// Flores" becomes "Endereço(Rua das ...)"; names of 8 characters or fewer are shown whole.
        /// </summary>
        [Browsable(false)]
        [NonPersistent]
        public string Identificacao
        {
            get
            {
                if (CodLogra != null)
                {
                    string strLogra;

                    if (CodLogra.LograCompleto.Length > 8)
                    {
                        strLogra = CodLogra.LograCompleto.Substring(0, 8) + "...";
                    }
                    else
                    {
                        strLogra = CodLogra.LograCompleto;
                    }

                    return "Endereço(" + strLogra + ")";
                }
                else
                {
                    return "Endereço";
                }
            }
        }

        /// <summary>
        /// Builds "street, number complement, neighbourhood, city/state" plus a CEP suffix. Missing
        /// parts leave empty slots, while the commas and the slash stay in place.
        /// </summary>
        [NonPersistent]
        public string EnderecoCompleto
        {
            get
            {
                string Bairro = "";
                string Logra = "";
                string Cidade = "";
                string DescEstado = "";
                string sCep = "";
                string sNumero = "";

                // The suffix is added whenever cep differs from the empty string.
                if (cep != "")
                {
                    sCep = " CEP: " + cep;
                }
                if (CodLogra != null)
                {
                    Logra = CodLogra.LograCompleto;
                }
                // The number is always printed, so 0 appears as "0".
                sNumero = numero.ToString() + " " + complemento;

                if (CodBairro != null)
                {
                    Bairro = CodBairro.DescBairro;
                    if (CodBairro.CodMunicipio != null)
                    {
                        // The city comes from the neighbourhood's municipality, not from
                        // CodLocalidade or DescMunicipio.
                        Cidade = CodBairro.CodMunicipio.DescMunicipio;
                    }
                }
                if (CodEstado != null)
                {
                    DescEstado = CodEstado.DescEstado;
                }

                return String.Format("{0}, {1}, {2}, {3}/{4}{5}", Logra,sNumero, Bairro, Cidade, DescEstado,sCep);
            }
        }
        /// <summary>
        /// IsLoading skips the cascades while XPO fills properties from the database. Assignments
        /// made here re-enter OnChanged. For example, nulling CodBairro inside the CodLocalidade
        /// branch runs the CodBairro branch too, so one user edit can clear several levels.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (!IsLoading && !ignoreChanged)
            {
                if (propertyName == "CodLocalidade")
                {
                    // A new locality invalidates any neighbourhood picked for the previous one.
                    CodBairro = null;
                    DescBairro = "";
                    if (newValue != null)
                    {
                        DescMunicipio = CodLocalidade.Descricao;
                    }
                    else
                    {
                        DescMunicipio = "";
                    }
                }
                if (propertyName == "CodBairro")
                {
                    if (newValue != null)
                    {
                        DescBairro = CodBairro.DescBairro;
                    }
                    else
                    {
                        // oldValue is the neighbourhood being deselected, and the check that
                        // follows may delete it.
                        Bairro cb = oldValue as Bairro;
                        if (cb != null)
                        {
                            if (cb.CodBairro == 0)
                            {
                                // Caso o bairro marcado esteja em branco, exclui;                                
                                cb.Delete();
                            }
                        }
                        DescBairro = "";
                    }
                }

                if (propertyName == "CriarMunicipio")
                {
                    // Switching between typing and picking a municipality, in either direction,
                    // drops the selected locality. That in turn clears the neighbourhood and
                    // DescMunicipio.
                    CodLocalidade = null;
                }
                if (propertyName == "CodUF")
                {
                    // A new state resets every lower level. Clearing the state also clears
                    // CodEstado, whose setter then empties the cached _CodUF.
                    CriarMunicipio = false;
                    CodBairro = null;
                    CodLocalidade = null;
                    DescMunicipio = "";
                    if (newValue == null)
                    {
                        CodEstado = null;
                    }                    
                }
            }
        }
        /// <summary>
        /// A single boolean, not a counter, so nested Begin/End pairs are not supported: the inner
        /// EndChange re-enables cascades early.
        /// </summary>
        public void BeginChange()
        {
            ignoreChanged = true;
        }
        public void EndChange()
        {
            ignoreChanged = false;
        }
        /// <summary>
        /// Writes the backing fields directly, so nothing raised here triggers the OnChanged
        /// cascades. A record with a municipality name but no locality is reopened in create mode.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (CodLogra != null)
            {
                codTitLogra = CodLogra.CodTitLogra;
                codTpoLogra = CodLogra.CodTpoLogra;
                codPrep = CodLogra.CodPrep;
                descLogra = CodLogra.DescLogra;
            }
            if ((CodLocalidade == null) && (DescMunicipio != null))
            {
                _CriarMunicipio = true;
            }
        }
        #endregion

        /// <summary>
        /// When the integration flag is off and no key is set, the key becomes the highest stored
        /// CodEndereco plus 1 (max 41 gives 42). On an empty table Evaluate yields null,
        /// Convert.ToInt32 turns it into 0, and the first key is 1. CriaEndereco runs on every
        /// save.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
            if (Beltatia.IntegracaoUnilims == false && CodEndereco == 0)
            {
                int c = Convert.ToInt32(Session.Evaluate<DXAF_Endereco>(CriteriaOperator.Parse("Max(CodEndereco)"), null));
                CodEndereco = c + 1;
            }
            CriaEndereco();
        }

        /// <summary>
        /// Reloads the postal-code row in this object's session by its CodLogradouro, then puts all
        /// three levels into create mode with the row's text. The flags and descriptions are set
        /// after SelecionaEstado because assigning CodUF there runs the CodUF cascade, which resets
        /// CriarMunicipio and DescMunicipio.
        /// </summary>
        public void PreencheCEP(VCEP pCEP)
        {
            VCEP localCEP = Session.GetObjectByKey<VCEP>(pCEP.CodLogradouro);

            CodBairro = null;
            SelecionaEstado(localCEP.SiglaUF);
            CriarBairro = true;
            CriarMunicipio = true;
            CriarLogra = true;
            DescMunicipio = localCEP.Localidade;
            DescBairro = localCEP.Bairro;
            DescLogra = localCEP.Logradouro;
            // Street types are matched by abbreviation. A missing one is created and saved at once
            // from the row's type name and abbreviation.
            CodTpoLogra = Session.FindObject<TpoLogra>(CriteriaOperator.Parse("AbrevTpoLogra = ?", localCEP.AbrevTipoLogradouro));
            if (CodTpoLogra == null)
            {
                CodTpoLogra = new TpoLogra(Session);
                CodTpoLogra.DescTpoLogra = localCEP.TipoLogradouro;
                CodTpoLogra.AbrevTpoLogra = localCEP.AbrevTipoLogradouro;
                CodTpoLogra.Save();
            }
            // Inserts a hyphen after the fifth character, so "12345678" becomes "12345-678".
            Cep = localCEP.CEP.Insert(5, "-");
        }

        /// <summary>
        /// Copies the location from another stored address, reloaded by key in this session, and
        /// switches every level to select mode. CodUF is assigned before CodBairro and CodLogra
        /// because its cascade nulls CodBairro; assigning afterwards keeps the copied values.
        /// </summary>
        public void PreencheCEP(DXAF_Endereco pCEP)
        {
            DXAF_Endereco localCEP = Session.GetObjectByKey<DXAF_Endereco>(pCEP.CodEndereco);

            CriarBairro = false;
            CriarLogra = false;
            CriarMunicipio = false;
            CodUF = localCEP.CodUF;
            CodEstado = localCEP.CodEstado;
            CodBairro = localCEP.CodBairro;
            CodLogra = localCEP.CodLogra;
            Cep = localCEP.Cep;
        }
        /// <summary>
        /// Dereferences CodUF.Sigla, so a UF must be set (the Save rule on CodUF requires it). When
        /// the neighbourhood is missing or in create mode, Municipio is found by name and state and
        /// Bairro by name and municipality. Each one is created and saved only if the lookup finds
        /// nothing. The result is stored in the field, bypassing the CodBairro cascade.
        /// </summary>
        public void CriaEndereco()
        {
            SelecionaEstado(CodUF.Sigla);

            if ((CodBairro == null) || CriarBairro || CriarMunicipio)
            {
                Municipio mun = Session.FindObject<Municipio>(CriteriaOperator.Parse("DescMunicipio = ? and CodEstado = ?", DescMunicipio, CodEstado));
                if (mun == null)
                {
                    mun = new Municipio(Session);
                    mun.DescMunicipio = DescMunicipio;
                    mun.CodEstado = CodEstado;
                    mun.Save();
                }

                Bairro bairro = Session.FindObject<Bairro>(CriteriaOperator.Parse("DescBairro = ? and CodMunicipio = ?", DescBairro, mun));
                if (bairro == null)
                {
                    bairro = new Bairro(Session);
                    bairro.CodMunicipio = mun;
                    bairro.DescBairro = DescBairro;
                    bairro.Save();
                }

                codBairro = bairro;
            }

            // In street create mode, a current Logradouro that is still pending save is deleted
            // first. Its title, type and preposition are remembered so they can be discarded below
            // if the new street does not reuse them.
            if (CriarLogra)
            {
                TitLogra ftitLogra = null;
                TpoLogra ftpoLogra = null;
                Preposicao fPrep = null;

                if (codLogra != null)
                {
                    if (codLogra.Session.IsObjectToSave(codLogra, true))
                    {
                        ftitLogra = codLogra.CodTitLogra;
                        ftpoLogra = codLogra.CodTpoLogra;
                        fPrep = codLogra.CodPrep;
                        codLogra.Delete();
                    }
                }

                // Falls back to the street type whose abbreviation is "R" when none was chosen or
                // filled from a CEP.
                if (CodTpoLogra == null)
                {
                    CodTpoLogra = Session.FindObject<TpoLogra>(new BinaryOperator("AbrevTpoLogra", "R"));
                }

                string sFiltroLogra = "DescLogra = ? and CodTpoLogra = ?";
                // Title and preposition keys are embedded as literals. A null part adds IsNull, so
                // a street with no title matches only stored streets that also have no title.
                sFiltroLogra += (CodTitLogra != null ? " and CodTitLogra = " + CodTitLogra.CodTitLogra.ToString() : " and IsNull(CodTitLogra)");
                sFiltroLogra += (CodPrep != null ? " and CodPrep = " + CodPrep.CodPrep.ToString() : " and IsNull(CodPrep)");

                // Assigned to the field so the lookup result replaces the old street without a
                // change notification.
                codLogra = Session.FindObject<Logradouro>(CriteriaOperator.Parse(sFiltroLogra, DescLogra, CodTpoLogra));
            
                if (codLogra == null)
                {
                    CodLogra = new Logradouro(Session);

                    if (ftitLogra != null)
                    {
                        // Only objects still pending save that the new street does not reference
                        // are deleted. This keeps a title chosen by the user from being removed.
                        if (ftitLogra.Session.IsObjectToSave(ftitLogra, true) && !ReferenceEquals(ftitLogra, CodTitLogra))
                        {                            
                            ftitLogra.Delete();
                        }
                    }

                    if (ftpoLogra != null)
                    {
                        if (ftpoLogra.Session.IsObjectToSave(ftpoLogra, true) && !ReferenceEquals(ftpoLogra, CodTpoLogra))
                        {
                            ftpoLogra.Delete();
                        }
                    }

                    if (fPrep != null)
                    {
                        if (fPrep.Session.IsObjectToSave(fPrep, true) && !(ReferenceEquals(fPrep, CodPrep)))
                        {
                            fPrep.Delete();
                        }
                    }

                    codLogra.CodTitLogra = CodTitLogra;
                    codLogra.CodTpoLogra = CodTpoLogra;
                    codLogra.CodPrep = CodPrep;
                    codLogra.DescLogra = DescLogra;
                    codLogra.Save();
                }
            }

        }

        /// <summary>
        /// Resolves CodEstado from a state abbreviation and creates the Estado under country "BR"
        /// when it is missing. This throws if that country is not registered. CodUF is looked up
        /// when it is empty or names another state.
        /// </summary>
        private void SelecionaEstado(string sSigla)
        {
            Pais localPais = Session.FindObject<Pais>(CriteriaOperator.Parse("AbrevPais = ?", "BR"));
            if (localPais == null)
            {
                throw new Exception("País \"BR\" não cadastrado");
            }

            if (CodUF == null || CodUF.Sigla != sSigla)
            {
                CodUF = Session.FindObject<Cep_UFs>(new BinaryOperator("Sigla", sSigla));
            }
            Estado localEstado = Session.FindObject<Estado>(new BinaryOperator("AbrevEstado", sSigla));
            if (localEstado == null)
            {
                localEstado = new Estado(Session);
                localEstado.CodPais = localPais;
                localEstado.AbrevEstado = this.CodUF.Sigla;
                localEstado.DescEstado = this.CodUF.Descricao;
                localEstado.Save();
            }
            CodEstado = localEstado;
        }


    }
}
