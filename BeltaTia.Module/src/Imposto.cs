/*
 * Defines a persistent tax record with a generated, hidden integer key and a required description
 * that also serves as its display text. DeferredDeletion(false) makes deletes remove the row
 * instead of marking it. Optimistic locking is off, so concurrent edits are not checked against
 * each other.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    [DefaultClassOptions]
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [DefaultProperty("DescImposto")]
    public class Imposto : XPCustomObject
    {


        int _CodImposto;
        [Key(true)]
        [Browsable(false)]
        public int CodImposto
        {
            get { return _CodImposto; }
            set { SetPropertyValue("CodImposto", ref _CodImposto, value); }
        }

        string _DescImposto;
        [RuleRequiredField]
        public String DescImposto
        {
            get { return _DescImposto; }
            set { SetPropertyValue<String>("DescImposto", ref _DescImposto, value); }
        }

        public Imposto(Session session) : base(session) { }

    }
}
