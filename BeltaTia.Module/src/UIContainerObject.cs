/*
 * Non-persistent holder for a single sample quantity, with a plain getter and setter and no change
 * notification.
 */
namespace BeltaTia.Module
{
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using DevExpress.ExpressApp;
    using DevExpress.Persistent.Base;
    using DevExpress.Persistent.BaseImpl;
    using DevExpress.ExpressApp.Model;
    using DevExpress.ExpressApp.SystemModule;
    using DevExpress.ExpressApp.Security;

    [NonPersistent()]
    public class UIContainerObject
    {
        private int _QTDAmostras;
        public int QTDAmostras
        {
            get { return _QTDAmostras; }
            set { _QTDAmostras = value; }
        }
    }
}
