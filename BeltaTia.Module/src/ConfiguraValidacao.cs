/*
 * Persists a named validation setting: an identifier key, the object name it applies to, its text
 * and an on/off flag. All four properties go through SetPropertyValue, so the owning session
 * tracks each change.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using BeltaTia.Module;
namespace BeltaTia.Module
{
    public class ConfiguraValidacao : XPLiteObject
    {
      /// <summary>
      /// This constructor takes no session, so XPO places objects built this way in its default
      /// session.
      /// </summary>
      public ConfiguraValidacao()
      {
      }


      public ConfiguraValidacao(Session session) : base(session) { }

      public override void AfterConstruction()
      {
          base.AfterConstruction();
      }
      private string _IdValidacao;

      /// <summary>
      /// The string key is not generated, so each record must be given its own IdValidacao of up to
      /// 500 characters before it is saved.
      /// </summary>
      [Key, Size(500)]
      [Browsable(false)]
      public string IdValidacao
      {
          get
          {
              return _IdValidacao;
          }
          set
          {
              SetPropertyValue<String>("IdValidacao", ref _IdValidacao, value);
          }
      }

      private string _NomeObjeto;
      [Size(255)]
      public string NomeObjeto
      {
          get { return _NomeObjeto; }
          set { SetPropertyValue<string>("NomeObjeto", ref _NomeObjeto, value); }
      }
      private string _TextoValidacao;
      /// <summary>
      /// Unlimited size stores the validation text in an unbounded text column.
      /// </summary>
      [Size(SizeAttribute.Unlimited)]
      public string TextoValidacao
      {
          get
          {
              return _TextoValidacao;
          }
          set
          {
              SetPropertyValue<string>("TextoValidacao", ref _TextoValidacao, value);
          }
      }
      private bool _Habilitada;
      public bool Habilitada
      {
          get
          {
              return _Habilitada;
          }
          set
          {
              SetPropertyValue<bool>("Habilitada", ref _Habilitada, value);
          }
      }

    }
}
