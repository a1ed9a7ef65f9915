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
  [DefaultProperty("NmUsuario")]
  [Appearance("caHideActions", AppearanceItemType = "Action", TargetItems = "New, Edit, Delete, SwitchToEditMode", Visibility = ViewItemVisibility.Hide)]
  public class m_Usuario : XPLiteObject
  {
    public m_Usuario(Session session)
      : base(session)
    {
    }

    int fCdUsuario;
    [Browsable(false)]
    [Key(true)]
    public int CdUsuario
    {
      get { return fCdUsuario; }
      set { SetPropertyValue("CdUsuario", ref fCdUsuario, value); }
    }

    string fNmUsuario;
    /// <summary>
    /// Size sets the column length, so longer names do not fit the stored field.
    /// </summary>
    [Size(100)]
    public string NmUsuario
    {
      get { return fNmUsuario; }
      set { SetPropertyValue("NmUsuario", ref fNmUsuario, value); }
    }

    string fLogin;
    [Size(20)]
    public string Login
    {
      get { return fLogin; }
      set { SetPropertyValue("Login", ref fLogin, value); }
    }
  }
}
