/*
 * Persists a record with a generated integer key, a link to a Municipio and a description of at
 * most 70 characters, plus an unsaved label built from that description.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using UnicorpLib;
using DevExpress.Persistent.Base;
using System.ComponentModel;

namespace BeltaTia.Module
{
    /// <summary>
    /// With deferred deletion off, a delete removes the row at once; with optimistic locking off,
    /// saves do no version check.
    /// </summary>
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class Bairro : XPCustomObject
    {
        public Bairro(Session session) : base(session) { }
        [Key(true), Browsable(false)]
        public Int32 CodBairro
        {
            get{return codBairro;}
            set{SetPropertyValue("CodBairro", ref codBairro, value);}
        }

        public Municipio CodMunicipio
        {
            get{return codMunicipio;}
            set{SetPropertyValue<Municipio>("CodMunicipio", ref codMunicipio, value);}
        }

        [Size(70)]
        public string DescBairro
        {
            get{return descBairro;}
            set{SetPropertyValue<string>("DescBairro", ref descBairro, value);}
        }

        [NonPersistent, Browsable(false)]
        public string Identificacao
        {
            // Built on each read: a description "Centro" gives "Bairro(Centro)", and a null one
            // gives "Bairro()".
            get
            {
                return string.Format("Bairro({0})", DescBairro);
            }
        }

        private Int32 codBairro;
        private Municipio codMunicipio;
        private string descBairro;
    }
}
