namespace BeltaTia.Module {
	using DevExpress.ExpressApp;
	using DevExpress.ExpressApp.Actions;
	using DevExpress.Persistent.Base;
	using DevExpress.Data.Filtering;
}
