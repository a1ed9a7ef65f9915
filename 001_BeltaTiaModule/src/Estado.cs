namespace BeltaTia.Module
{
    using System.Security.Permissions;
    using DevExpress.ExpressApp.ConditionalAppearance;
    using DevExpress.ExpressApp.DC;
    using DevExpress.Xpo;
    using DevExpress.ExpressApp.Security;
    using DevExpress.Persistent.Validation;

}
