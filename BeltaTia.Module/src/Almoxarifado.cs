/*
 * Almoxarifado is a persistent record that holds a decimal code and a description. Views show the
 * description as the object's display text. Its key is not generated, so every new object needs
 * its own code set before it is saved.
 */
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using System.ComponentModel;

namespace BeltaTia.Module
{
  [DefaultProperty("DescAlmoxarif")]
  public class Almoxarifado : XPLiteObject
  {
    public Almoxarifado(Session session)
      : base(session)
    {
    }

    decimal fCodAlmoxarifado;
    [Key]
    [Browsable(false)]
    public decimal CodAlmoxarifado
    {
      get { return fCodAlmoxarifado; }
      set { SetPropertyValue("CodAlmoxarifado", ref fCodAlmoxarifado, value); }
    }

    string fDescAlmoxarif;
    public string DescAlmoxarif
    {
      get { return fDescAlmoxarif; }
      set { SetPropertyValue("DescAlmoxarif", ref fDescAlmoxarif, value); }
    }
  }
}
