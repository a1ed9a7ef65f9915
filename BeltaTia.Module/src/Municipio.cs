/*
 * Persistent municipality record linked to an Estado, with a name, a hidden integer ConsLibLogra
 * and a computed display string. OnSaving sets ConsLibLogra to 1 on every save, so any value
 * assigned earlier is overwritten.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module {
  [OptimisticLocking(false)]
  [DeferredDeletion(false)]
  [VisibleInReports()]
  public class Municipio : XPCustomObject {
    public Municipio(Session session) : base(session) { }

    int codMunicipio;

    [Key(true)]
    [Browsable(false)]
    public int CodMunicipio
    {
      get { return codMunicipio; }
      set { SetPropertyValue("CodMunicipio", ref codMunicipio, value); }

    }

    Estado _CodEstado;

    public Estado CodEstado
    {
      get { return _CodEstado; }
      set { SetPropertyValue<Estado>("CodEstado", ref _CodEstado, value); }
    }

    
    string descMunicipio;

    
    public string DescMunicipio
    {
      get { return descMunicipio; }
      set { SetPropertyValue<string>("DescMunicipio", ref descMunicipio, value); }
    }

    int consLibLogra;

      
    [Browsable(false)]
    public int ConsLibLogra
    {
      get { return consLibLogra; }
      set { SetPropertyValue("ConsLibLogra", ref consLibLogra, value); }
    }

    protected override void OnSaving() {
      base.OnSaving();

      // Runs after base.OnSaving on each insert or update, so a value set through the property
      // only lasts until the next save.
      ConsLibLogra = 1;
    }
        
        [NonPersistent]
        [Browsable(false)]
        public string Identificacao
        {
            get
            {
                // Built on each read. A null DescMunicipio yields "Municpio()" because string
                // concatenation treats null as empty.
                return "Municpio(" + DescMunicipio + ")";
            }
        }
    }
    
}
