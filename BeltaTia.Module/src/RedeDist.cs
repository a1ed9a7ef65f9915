/*
 * Distribution network entity belonging to a COMPDIST, with a description of at most 50
 * characters. The static Localiza finds the network in a given COMPDIST whose description equals a
 * company's Identificacao, cut to the same 50 characters as the column, so long names can still
 * match.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering.Helpers;
using System.ComponentModel;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.DC;


namespace BeltaTia.Module
{
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [DefaultProperty("DESCREDEDIST")]
    public class RedeDist : XPCustomObject
    {

        public RedeDist(Session session) : base(session) { }

        int _CODREDEDIST;

        [Key(true)]
        [Browsable(false)]
        public int CODREDEDIST
        {
            get { return _CODREDEDIST; }
            set { SetPropertyValue("CODREDEDIST", ref _CODREDEDIST, value); }
        }

        COMPDIST _CODCOMPDIST;

        public COMPDIST CODCOMPDIST
        {
            get
            {
                return _CODCOMPDIST;
            }
            set
            {
                SetPropertyValue("CODCOMPDIST", ref _CODCOMPDIST, value);

            }
        }

        String _DESCREDEDIST;
        /// <summary>
        /// Size(50) matches the truncation length that Localiza uses when comparing names.
        /// </summary>
        [Size(50)]
        public String DESCREDEDIST
        {
            get { return _DESCREDEDIST; }
            set { SetPropertyValue<String>("DESCREDEDIST", ref _DESCREDEDIST, value); }
        }


        /// <summary>
        /// Localiza uma rede de distribuição através do nome de uma empresa. 
        /// 
        /// A rede de distribuição é comparada através dos 50 caracteres do nome da empresa.
        /// 
        /// </summary>
        /// <param name="ObjSpace"></param>
        /// <param name="CompDist"></param>
        /// <param name="Empresa"></param>
        /// <returns>A rede de distribuição encontrada ou null</returns> 
        public static RedeDist Localiza(XPObjectSpace ObjSpace, COMPDIST CompDist, BeltatiaPessoa Empresa)
        {
            // Rejects a blank name; because of Trim, a name made only of spaces also throws.
            if (Empresa.Identificacao.Trim() == String.Empty)
                throw new Exception("Nome do cliente não informado para localizar a rede de distribuição");

            // A 60-character name is compared by its first 50 characters, and a 30-character name
            // is compared whole. The description must match exactly, and COMPDIST is matched by
            // its key.
            XPCollection<RedeDist> redes = new XPCollection<RedeDist>(ObjSpace.Session, CriteriaOperator.Parse("DESCREDEDIST =  ? and CODCOMPDIST.CODCOMPDIST= ?", Empresa.Identificacao.Substring(0, Math.Min(50, Empresa.Identificacao.Length)), CompDist.CODCOMPDIST));
            // With several matches, the first loaded row is returned; the collection has no
            // sorting, so which one is not fixed.
            if (redes.Count > 0)
                return redes[0];

            return null;
        }
    }
}
