/*
 * Folder kind of OBJComercial that carries only a required DescPasta. It answers the inherited
 * display members with fixed folder values: the type PASTA, empty strings for price and detail,
 * and the IconePasta image.
 */
using System;
using System.Drawing;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    public class OBJComercialPasta:OBJComercial
    {
        private String descpasta;
        public OBJComercialPasta(Session session)
            : base(session)
        {
        }

        
        /// <summary>
        /// Required on save, so a folder cannot be stored without a description even though the
        /// display falls back to a default.
        /// </summary>
        [RuleRequiredField("", DefaultContexts.Save)]
        public String DescPasta
        {
            get { return descpasta; }
            set { SetPropertyValue("descpasta", ref descpasta, value); }
        }

        
        public override string DescOBJComercial
        {
            get
            {
                // Until DescPasta is filled, the folder shows as "Nova Pasta", which Identificacao
                // then renders as "Pasta(Nova Pasta)".
                if (DescPasta == null)
                    return "Nova Pasta";
                return DescPasta;
            }
        }

        public override string Detalhe
        {
            get
            {
                return "";
            }
        }

        
        public override string DescPreco
        {
            get{ return "";}
        }

        public override String Tipo
        {
            get
            {
                // Every folder instance reports the same fixed type tag.
                return "PASTA";
            }
        }

        public override string DescCabecalhoGrid
        {
            get { return ""; }
        }

        public override string DetalheGrid
        {
            get { return ""; }
        }

        /// <summary>
        /// GetImage and ImageUrl resolve the same IconePasta entry from ImageLoader, so the image
        /// and its URL point at the same icon.
        /// </summary>
        public override System.Drawing.Image GetImage(out string imageName)
        {
            imageName = "IconePasta";
            return ImageLoader.Instance.GetImageInfo(imageName).Image;
        }
        /// <summary>
        /// Necessário para apresentar a imagem correta no grid de testes externo do filho (DataGrid compartilhado)
        /// </summary>
        public override string ImageUrl
        {
            get
            {
                string imageName = "IconePasta";
                return ImageLoader.Instance.GetImageInfo(imageName).ImageUrl;
            }
        }

        public override String Identificacao
        {
            get
            {
                return "Pasta(" + DescOBJComercial + ")";
            }
        }
    }
}
