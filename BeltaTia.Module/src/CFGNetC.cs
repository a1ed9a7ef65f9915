/*
 * CFGNetC stores configuration as a key/value table, keyed by parameter name. Static helpers read
 * a value by name from a Session or XPObjectSpace and return an empty string when the parameter is
 * missing. AsPonto reads the value as an integer point number and caches the matching PontoColeta.
 * OnChanged clears that cache when the value is edited. ObterRotuloPropriedade uses the table to
 * replace editor captions with configured labels.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Web;
using System.Web.UI;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Web.Editors.ASPx;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
  [DefaultProperty("PARAMNETC")]
  [DeferredDeletion(false), OptimisticLocking(false)] 
  public partial class CFGNetC : XPCustomObject
  {
      public CFGNetC(Session session) : base(session) {
      }
    
    private string _PARAMNETC;
    /// <summary>
    /// The parameter name itself is the primary key, so parameters can be fetched with
    /// GetObjectByKey.
    /// </summary>
    [Key]
    public string PARAMNETC
    {
      get
      {
        return _PARAMNETC;
      }
      set
      {
        SetPropertyValue("PARAMNETC", ref _PARAMNETC, value);
      }
    }
    private string _VALORNETC;
    public string VALORNETC
    {
      get
      {
        return _VALORNETC;
      }
      set
      {
        SetPropertyValue("VALORNETC", ref _VALORNETC, value);
      }
    }
  }
    
    public partial class CFGNetC
    {
        public static string ObterValor(XPObjectSpace ObjSpace, string Parametro)
        {
            return ObterValor(ObjSpace.Session, Parametro);
        }

        public static string ObterValor(Session session, string Parametro)
        {
            CFGNetC cfg = session.GetObjectByKey<CFGNetC>(Parametro);
            if (cfg == null)
            {
                // A missing parameter gives the same result as an empty value, so callers cannot
                // tell the two apart.
                return string.Empty;
            }
            return cfg.VALORNETC;
        }

        private PontoColeta _AsPonto;
        public PontoColeta AsPonto
        {
            get
            {
                if (_AsPonto == null)
                {
                    int p = -1;
                    // A value of "12" loads the PontoColeta with PONTO = 12. A value that is not
                    // an integer leaves the cache null, so parsing is tried again on each read.
                    if (int.TryParse(VALORNETC, out p))
                    {
                        _AsPonto = Session.FindObject<PontoColeta>(CriteriaOperator.Parse("PONTO = ?", p));
                    }
                }
                return _AsPonto;
            }
        }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (propertyName == "VALORNETC")
            {
                // Dropping the cache makes the next AsPonto read parse the new value.
                _AsPonto = null;
            }
        }

        public static void ObterRotuloPropriedade(ObjectView View, string Propriedade)
        {
            PropertyEditor editor = View.FindItem(Propriedade) as PropertyEditor;
            if (editor != null)
            {
                // For type Amostra and property NumAmostra the key is "LABEL_AMOSTRA.NUMAMOSTRA".
                // If no label is found, the editor keeps its default caption.
                string strLabel = ObterValor(View.ObjectSpace as XPObjectSpace, ("LABEL_" + View.ObjectTypeInfo.Name + "." + editor.PropertyName).ToUpper());
                if (!string.IsNullOrEmpty(strLabel))
                {
                    editor.Caption = strLabel;
                }
            }
        }
    }
}
