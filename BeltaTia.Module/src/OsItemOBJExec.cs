/*
 * OsItemOBJExec is a persistent execution step attached to an OrdemServicoItemOBJ. It records
 * whether the step was executed and whether it was billed, each with a date. The dates stay
 * read-only until their flag is set. Both flags post back at once, so the appearance rules react
 * as soon as they change. The OsItemOBJExecAmostra subclass supplies a computed description, which
 * Descricao returns for those instances even when the object is typed as the base class.
 */
using System;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Editors;
using DevExpress.Xpo;
using DevExpress.ExpressApp;

namespace BeltaTia.Module
{
  /// <summary>
  /// The New and Delete actions are hidden, and rows whose description is empty are drawn with a
  /// Gainsboro background.
  /// </summary>
  [Appearance("caOsItemOBJExec_HideActions", AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = ViewItemVisibility.Hide)]
  [Appearance("caOsItemOBJExec_BackColor", BackColor = "Gainsboro", Criteria = "IsNullOrEmpty(Descricao)", TargetItems = "*")]
  public class OsItemOBJExec : XPLiteObject
	{
    public OsItemOBJExec(Session session) : base(session) { }

    int _CodOsItemOBJExec;
    [Browsable(false)]
    [Key(true)]
    public int CodOsItemOBJExec 
    {
      get { return _CodOsItemOBJExec; }
      set { SetPropertyValue("CodOsItemOBJExec", ref _CodOsItemOBJExec, value); }
    }

    int _NumOperacao;
    [Appearance("caNumOperacao", Enabled = false)]
    public int NumOperacao
    {
      get { return _NumOperacao; }
      set { SetPropertyValue("NumOperacao", ref _NumOperacao, value); }
    }

    /// <summary>
    /// Many-side link to the service-order item; the association name must match the one on
    /// OrdemServicoItemOBJ.
    /// </summary>
    [Association("OsItemOBJExec-OrdemServicoItemOBJ")]
    public OrdemServicoItemOBJ CodOrdemServicoItemOBJ 
    {
      get { return _CodOrdemServicoItemOBJ; }
      set { SetPropertyValue<OrdemServicoItemOBJ>("CodOrdemServicoItemOBJ", ref _CodOrdemServicoItemOBJ, value); }
    }
    private OrdemServicoItemOBJ _CodOrdemServicoItemOBJ;

    public string Descricao 
    {
      get 
      {
        // The subclass hides Descricao with new instead of overriding it, so this check sends
        // base-typed access to the subclass's computed text.
        if (this is OsItemOBJExecAmostra)
        {
          return AsOsItemOBJExecAmostra.Descricao;
        }
        return _Descricao; 
      }
      set { SetPropertyValue<string>("Descricao", ref _Descricao, value); }
    }
    private string _Descricao;

    [Size(SizeAttribute.Unlimited)]
    public string Observacao
    {
      get { return _Observacao; }
      set { SetPropertyValue<string>("Observacao", ref _Observacao, value); }
    }
    private string _Observacao;

    /// <summary>
    /// The execution date can be edited only once Executado is true.
    /// </summary>
    [Appearance("caDhExecutado", Enabled = false, Criteria = "! Executado")]
    public DateTime DhExecutado
    {
      get { return _DhExecutado; }
      set { SetPropertyValue("DhExecutado", ref _DhExecutado, value); }
    }
    private DateTime _DhExecutado;

    [Appearance("caDhFaturado", Enabled = false, Criteria = "! Faturado")]
    public DateTime DhFaturado
    {
      get { return _DhFaturado; }
      set { SetPropertyValue("DhFaturado", ref _DhFaturado, value); }
    }
    private DateTime _DhFaturado;

    [DevExpress.Persistent.Base.ImmediatePostData(true)]
    public bool Executado 
    {
      get { return _Executado; }
      set { SetPropertyValue<bool>("Executado", ref _Executado, value); }
    }
    private bool _Executado;

    [DevExpress.Persistent.Base.ImmediatePostData(true)]
    public bool Faturado
    {
      get { return _Faturado; }
      set { SetPropertyValue<bool>("Faturado", ref _Faturado, value); }
    }
    private bool _Faturado;

    [Appearance("caAsOsItemOBJExecAmostra", Visibility = ViewItemVisibility.Hide)]
    public OsItemOBJExecAmostra AsOsItemOBJExecAmostra 
    {
      // Returns null for plain OsItemOBJExec instances, which is why the Descricao getter checks
      // the type first.
      get { return this as OsItemOBJExecAmostra; }
    }
    
    public override void AfterConstruction()
    {
      base.AfterConstruction();
      // New objects start with both flags false, so both dates start read-only.
      Executado = false;
      Faturado = false;
    }
  }
}
