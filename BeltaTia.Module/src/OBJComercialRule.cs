/*
 * Blocks saving an OBJComercial whose chain of parents loops back on itself. IsValidInternal
 * checks only objects the session is about to save. ReferenciaCircular follows CodOBJComercialPai
 * upward and records each CodObjComercial it sees. Meeting a code twice means a cycle, which fails
 * the rule with the folder-example message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    [CodeRule]
    public class OBJComercialRule : RuleBase<OBJComercial>
    {
        private bool ReferenciaCircular(OBJComercial target)
        {
            List<int> arrNaoPodeAdicionar = new List<int>();
            OBJComercial oobj = target;
            // Example: A (1) has parent B (2), whose parent is A. The list becomes [1, 2], the
            // next step reaches 1 again, and the method returns true. A chain that ends at a null
            // parent returns false.
            while (oobj != null)
            {
                if (arrNaoPodeAdicionar.IndexOf(oobj.CodObjComercial) >= 0)
                {
                    return true;
                }

                arrNaoPodeAdicionar.Add(oobj.CodObjComercial);
                oobj = oobj.CodOBJComercialPai;
            }

            return false;
        }

        protected override bool IsValidInternal(OBJComercial target, out string errorMessageTemplate)
        {
            errorMessageTemplate = "";
            if (target.Session.IsObjectToSave(target))
            {
                errorMessageTemplate = string.Empty;

                if (ReferenciaCircular(target))
                {
                    errorMessageTemplate = "Referência circular detectada, exemplo de uma referencia circular: pasta1\\pasta2\\pasta3 não se pode colocar a pasta1 dentro da pasta3 pois a pasta3 é uma filha indireta da pasta1";
                    return false;
                }
            }
            return true;
        }

        public override ReadOnlyCollection<string> UsedProperties
        {
            get
            {
                return new ReadOnlyCollection<string>(new string[] { "CodOBJComercialPai" });
            }
        }

        public OBJComercialRule()
            : base("ValidaCodOBJComercialPai", DefaultContexts.Save)
        {
            // With SkipNullOrEmptyValues on, the rule is skipped when CodOBJComercialPai is empty;
            // an object with no parent cannot form a cycle.
            Properties.SkipNullOrEmptyValues = true;
        }

        public OBJComercialRule(IRuleBaseProperties properties)
            : base(properties)
        {
            properties.SkipNullOrEmptyValues = true;
        }
    }
}
