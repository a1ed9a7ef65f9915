/*
 * Persists a holiday table in which each row is keyed by its date, so there is at most one
 * description per date. Optimistic locking and deferred deletion are off, so rows carry no lock
 * field and deletes remove rows at once.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module
{
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    public class Feriados : XPCustomObject
    {
        public Feriados(Session session) : base(session) { }

        /// <summary>
        /// The "d" format shows the date in the current culture's short date pattern.
        /// </summary>
        [Custom("DisplayFormat", "d")]
        DateTime _FERIADO;
        [Key]
        public DateTime FERIADO
        {
            get { return _FERIADO; }
            set { SetPropertyValue<DateTime>("FERIADO", ref _FERIADO, value); }
        }
        string _DESCFERIADO;
        public string DESCFERIADO
        {
            get { return _DESCFERIADO; }
            set { SetPropertyValue<string>("DESCFERIADO", ref _DESCFERIADO, value); }
        }
    }
}
