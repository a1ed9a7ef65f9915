/*
 * Stores a supply sector as an integer key and a description of up to 50 characters, and shows the
 * description as the object's display text. Deletes remove the row at once, and updates skip the
 * lock check.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using System.ComponentModel;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
	[DefaultProperty("DESCSETORABAST")]
	[OptimisticLocking(false)]
	[DeferredDeletion(false)]
	public class SetorAbast : XPCustomObject {
		private int _CODSETORABAST;
		private string _DESCSETORABAST;

		public SetorAbast(DevExpress.Xpo.Session session) : base(session) { }

	[Browsable(false)]
	[SelectMax()]
	[Key(true)]
	public int CODSETORABAST {
		get {
			return _CODSETORABAST;
		}
		set {
			SetPropertyValue<int>("CODSETORABAST", ref _CODSETORABAST, value);
		}
	}

	[Size(50)]
	public string DESCSETORABAST {
		get {
			return _DESCSETORABAST;
		}
		set {
			SetPropertyValue<string>("DESCSETORABAST", ref _DESCSETORABAST, value);
		}
	}
  }
}
