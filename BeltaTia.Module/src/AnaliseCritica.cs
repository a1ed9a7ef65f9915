/*
 * AnaliseCritica is a persistent, versioned review record tied to a Proposta. Versions share one
 * NumAnaliseCritica and differ by VersaoNumero. The first save takes a number from a database
 * sequencer, marks the record as the latest version and fills in the registering user. Deleting a
 * version whose proposal has a current snapshot makes the next lower version the latest and points
 * the snapshot at it, and any delete of a linked record detaches the proposal. The linked Proposta
 * is found by a reverse lookup and cached, and it feeds the Identificacao text.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Xpo;

namespace BeltaTia.Module
{
  [DefaultClassOptions]
  [CreatableItem(false)]
  public class AnaliseCritica : XPLiteObject
  {
    public AnaliseCritica(Session session)
      : base(session)
    { 
    }

    int _CodAnaliseCritica;
    [Key(true)]
    [Browsable(false)]
    public int CodAnaliseCritica {
        get { return _CodAnaliseCritica; }
        set { SetPropertyValue("CodAnaliseCritica", ref _CodAnaliseCritica, value); }
    }

    int _NumAnaliseCritica;
    /// <summary>
    /// Zero means the record has not been numbered yet, and OnSaving uses that value to detect a
    /// first save.
    /// </summary>
    [Indexed]
    public int NumAnaliseCritica {
      get { return _NumAnaliseCritica; }
      set { SetPropertyValue("NumAnaliseCritica", ref _NumAnaliseCritica, value); }
    }

    int _VersaoNumero;
    public int VersaoNumero {
      get { return _VersaoNumero; }
      set { SetPropertyValue("VersaoNumero", ref _VersaoNumero, value); }
    }

    DateTime _DhAnaliseCritica;
    public DateTime DhAnaliseCritica {
        get { return _DhAnaliseCritica; }
        set { SetPropertyValue("DhAnaliseCritica", ref _DhAnaliseCritica, value); }
    }

    /// <summary>
    /// Set on the first save, and set again on the previous version when the current latest version
    /// is deleted.
    /// </summary>
    private bool _UltimaVersao;
    [Browsable(false)]
    public bool UltimaVersao
    {
      get { return _UltimaVersao; }
      set { SetPropertyValue<bool>("UltimaVersao", ref _UltimaVersao, value); }
    }

    AnaliseCriticaStatus _Status;
    public AnaliseCriticaStatus Status {
      get { return _Status; }
      set { SetPropertyValue<AnaliseCriticaStatus>("Status", ref _Status, value); }
    }

    Usuario _Registro;
    /// <summary>
    /// Hidden while empty; OnSaving fills it with the logged-in user, so it shows once the record
    /// has been saved.
    /// </summary>
    [Appearance("caRegistroVisible", Visibility = ViewItemVisibility.Hide, Criteria = "IsNull(Registro)")]
    public Usuario Registro {
      get { return _Registro; }
      set { SetPropertyValue<Usuario>("Registro", ref _Registro, value); }
    }

    Usuario _RegistroRespondeu;
    [Appearance("caAnaliseCritica_RegistroRespondeu_Enable", Enabled = false)]
    public Usuario RegistroRespondeu
    {
      get { return _RegistroRespondeu; }
      set { SetPropertyValue<Usuario>("RegistroRespondeu", ref _RegistroRespondeu, value); }
    }

    DateTime _DHRegistroRespondeu;
    [Appearance("caAnaliseCritica_DHRegistro_Enable", Enabled = false)]
    public DateTime DHRegistroRespondeu
    {
      get { return _DHRegistroRespondeu; }
      set { SetPropertyValue("DHRegistroRespondeu", ref _DHRegistroRespondeu, value); }
    }

    public override void AfterConstruction()
    {
      base.AfterConstruction();
      // XPO calls AfterConstruction only for newly created objects, not loaded ones, so this
      // stamps the creation time once.
      DhAnaliseCritica = DateTime.Now;
    }

    private Proposta _CodProposta;
    public Proposta CodProposta
    {
      get
      {
        // Finds the Proposta whose CodAnaliseCritica points at this object and caches it. The
        // lookup is skipped while XPO is loading. A miss leaves the field null, so the query runs
        // again on the next read.
        if (!IsLoading && (_CodProposta == null))
        {
          _CodProposta = Session.FindObject<Proposta>(CriteriaOperator.Parse("CodAnaliseCritica = ?", this));
        }
        return _CodProposta;
      }
      set { SetPropertyValue<Proposta>("CodProposta", ref _CodProposta, value); }
    }

    /// <summary>
    /// Aggregated makes the responses part of this object, so they are saved and deleted along with
    /// it.
    /// </summary>
    [Association("AnaliseCriticaResposta-AnaliseCritica"), Aggregated]
    public XPCollection<AnaliseCriticaResposta> Respostas
    {
      get
      {
        return GetCollection<AnaliseCriticaResposta>("Respostas");
      }
    }

    private ModeloEmail _CodModeloEmail;
    public ModeloEmail CodModeloEmail
    {
      get { return _CodModeloEmail; }
      set { SetPropertyValue<ModeloEmail>("CodModeloEmail", ref _CodModeloEmail, value); }
    }

    private bool _EmailEnviado;
    public bool EmailEnviado
    {
      get { return _EmailEnviado; }
      set { SetPropertyValue<bool>("EmailEnviado", ref _EmailEnviado, value); }
    }

    public string Identificacao
    {
      get
      {
        // With proposal number "P-10", the result is "P-10 " followed by the status caption; with
        // no proposal it starts with a single space.
        string lid = (CodProposta != null ? CodProposta.NumeroProposta : "");
        return lid + " " + StatusText;
      }
    }

    protected override void OnDeleting()
    {
      if (CodProposta != null)
      {
        // Version repair happens only when the proposal has a current snapshot.
        if (CodProposta.CodPropostaAtual != null)
        {
          // Earlier versions of the same group are sorted highest first, so item 0 is the direct
          // predecessor: deleting version 3 while 1 and 2 exist picks 2.
          DevExpress.Xpo.XPCollection<AnaliseCritica> versoesAnteriores = new DevExpress.Xpo.XPCollection<AnaliseCritica>
              (Session, CriteriaOperator.Parse("NumAnaliseCritica = ? and VersaoNumero < ?",
                                                NumAnaliseCritica, VersaoNumero),
                                       new DevExpress.Xpo.SortProperty("VersaoNumero",
                                                                        DevExpress.Xpo.DB.SortingDirection.Descending));
          AnaliseCritica lac = null;
          if (versoesAnteriores.Count > 0)
          {
            lac = versoesAnteriores[0];
          }

          if (lac != null)
          {
            lac.UltimaVersao = true;
            lac.Save();
          }
          // With no earlier version, lac is null, so the snapshot loses its review link.
          CodProposta.CodPropostaAtual.CodAnaliseCritica = lac;
          CodProposta.CodPropostaAtual.Save();
        }
        // The proposal is detached before the base delete runs, so it no longer references the
        // deleted record.
        CodProposta.CodAnaliseCritica = null;
        CodProposta.Save();
      }
      base.OnDeleting();
    }

    protected override void OnSaving()
    {
      base.OnSaving();
      if (NumAnaliseCritica == 0)
      {
        // The sequence value comes from XpoSequencer under the name "ANALISECRITICA". Because this
        // block runs only while the number is still 0, later saves keep the number and leave
        // UltimaVersao and EmailEnviado alone.
        NumAnaliseCritica = UserFriendlyID.XpoSequencer.GetNextValue(Session.DataLayer, "ANALISECRITICA");
        UltimaVersao = true;
        EmailEnviado = false;
      }
      if (Registro == null)
      {
        // Finds the Usuario whose Registro matches the logged-in user's Registro, read through a
        // cast of SecuritySystem.CurrentUser.
        Registro = Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
      }
    }

    public string StatusText
    {
      get
      {
        // Returns the caption that EnumDescriptor gives for the current Status value, not the raw
        // enum name.
        EnumDescriptor ed = new EnumDescriptor(typeof(AnaliseCriticaStatus));
        return ed.GetCaption(Status);
      }
    }
  }
}
