/*
 * OsItemOBJExecAmostra is an execution step linked to a sample (Amostra). Its description is
 * computed from the sample number and collection status, and the value assigned to Descricao is
 * ignored. The rule with criteria 0=0 is always true, so DhExecutado is always disabled for these
 * steps.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp;

namespace BeltaTia.Module
{
  [Appearance("caDhExecutado", AppearanceItemType = "ViewItem", Criteria = "0=0", TargetItems = "DhExecutado", Enabled = false)]
  [DevExpress.Persistent.Base.VisibleInReports(true)]
  public class OsItemOBJExecAmostra : OsItemOBJExec
	{
    public OsItemOBJExecAmostra(Session session) : base(session) { }

    private Amostra _Amostra;
    [Association("OsItemOBJExecAmostra-Amostra")]
    [Appearance("caAmostra", Enabled = false)]
    [Size(15)]
    public Amostra Amostra 
    {
      get { return _Amostra; }
      set { SetPropertyValue<Amostra>("Amostra", ref _Amostra, value); }
    }

    [Appearance("caDescricao", Visibility = ViewItemVisibility.Hide)]
    new public string Descricao
    {
      get 
      {
        if (this.Amostra != null)
        {
          // Sample 57 with status "A" gives "Amostra: 57 (Não coletada)"; any other status gives
          // "Amostra: 57". With no sample the result is empty.
          if (this.Amostra.STATUSAMO != "A")
          {
            return "Amostra: " + this.Amostra.NumAmostra;
          }
          else
          {
            return string.Format("Amostra: {0} (Não coletada)", this.Amostra.NumAmostra);
          }
        }
        return string.Empty;
      }
      // Assigned values are discarded so that the text is always derived from the sample.
      set
      {   
      }
    }
	}
}
