/*
 * Contract for an object that returns an XafApplication from RestartApplication.
 */
namespace BeltaTia.Module
{
    using DevExpress.ExpressApp;

    public interface IRestartApplication
    {
        XafApplication RestartApplication();
    }
}
