/*
 * Persists one sample matrix through XPO. It holds a generated key, a required description,
 * distribution component and class checked by validation on save, an optional sample type and an
 * integer term. Per-analysis prices reach it through an association collection, and a read-only
 * label is derived from the description.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module {
    /// <summary>
    /// Sample matrix. Description, distribution component and class are required on save.
    /// </summary>
    [DefaultClassOptions]
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class Matriz : XPCustomObject {
        /// <summary>
        /// Key(true) makes XPO generate this integer on insert, so new objects never set it
        /// themselves.
        /// </summary>
        int _CodMatriz;
        [Key(true), Browsable(false)]
        public int CodMatriz {
            get { return _CodMatriz; }
            set { SetPropertyValue("CodMatriz", ref _CodMatriz, value); }
        }

        private string _descmatriz;
        [RuleRequiredField("", DefaultContexts.Save)]
        public string DescMatriz {
            get { return _descmatriz; }
            set { SetPropertyValue("DescMatriz", ref _descmatriz, value); }
        }

        private COMPDIST _codcompdist;
        [RuleRequiredField("", DefaultContexts.Save)]
        public COMPDIST CodCompDist {
            get { return _codcompdist; }
            set { SetPropertyValue("CodCompDist", ref _codcompdist, value); }
        }

        private TCLASSE _cdclasse;
        [RuleRequiredField("", DefaultContexts.Save)]
        public TCLASSE CdClasse {
            get { return _cdclasse; }
            set { SetPropertyValue("CdClasse", ref _cdclasse, value); }
        }

        /// <summary>
        /// Per-analysis prices for this matrix. They are hidden here and edited from the price
        /// objects that own the association.
        /// </summary>
        [Association("OBJPrecoAnaliMatriz-Matriz", typeof(OBJAnaliPrecoMatriz)), Browsable(false)]
        public XPCollection<OBJAnaliPrecoMatriz> PrecoAnali {
            // XPO builds and caches this collection on first read. With no setter, callers add or
            // remove items in the returned collection instead of replacing it.
            get { return GetCollection<OBJAnaliPrecoMatriz>("PrecoAnali"); }
            
        }

        TipoAmostra _CodTipoAmostra;
        public TipoAmostra CodTipoAmostra
        {
            get { return _CodTipoAmostra; }
            // No required-field rule here, so a matrix can be saved with this left null.
            set { SetPropertyValue("CodTipoAmostra", ref _CodTipoAmostra, value); }
        }

        int _Prazo;
        public int Prazo
        {
            get { return _Prazo; }
            set { SetPropertyValue("Prazo", ref _Prazo, value); }
        }

        /// <summary>
        /// Display-only label, not stored. It is built from DescMatriz on every read.
        /// </summary>
        [NonPersistent,Browsable(false)]
        public string Identificacao {
            // String.Format writes a null DescMatriz as empty, giving "Mastriz()"; a description
            // "X" gives "Mastriz(X)".
            get { return String.Format("Mastriz({0})", DescMatriz); }
        }

        /// <summary>
        /// XPO calls this constructor when it loads rows, and new objects are created with it
        /// inside a session.
        /// </summary>
        public Matriz(Session session) : base(session) { }
    }
}
