// Stand-in for the report preview localizer that the module exports to the model: written from the callers in BeltaTia.
namespace DevExpress.ExpressApp.Localization { public class PreviewControlLocalizer { } }
