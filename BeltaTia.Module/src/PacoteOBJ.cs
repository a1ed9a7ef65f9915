/*
 * Persists one entry of a commercial package: the package it belongs to, the commercial object it
 * holds and an optional group label. Only the package link is a two-way association; the object
 * link is a plain reference.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;

namespace BeltaTia.Module
{
    /// <summary>
    /// Links a commercial object to a commercial package, with an optional group description.
    /// </summary>
    [DefaultProperty("CodObjComercial")]
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class PacoteOBJ : XPCustomObject
    {
      public PacoteOBJ(Session session) : base(session) { }

      private int _CodPacoteOBJ;
      /// <summary>
      /// The database generates this key when the object is saved, and the key is hidden from
      /// views.
      /// </summary>
      [Key(true)]
      [Browsable(false)]
      public int CodPacoteOBJ
      {
          get
          {
              return _CodPacoteOBJ;
          }
          set
          {
              SetPropertyValue("CodPacoteOBJ", ref _CodPacoteOBJ, value);
          }
      }

      private OBJComercialPacote _CodObjComercialPacote;
      /// <summary>
      /// The explicit type names OBJComercialPacote as the other end of the
      /// PacoteOBJ-OBJComercialPacote association, which ties this entry to its package.
      /// </summary>
      [Association("PacoteOBJ-OBJComercialPacote", typeof(OBJComercialPacote))]
      public OBJComercialPacote CodObjComercialPacote
      {
          get
          {
              return _CodObjComercialPacote;
          }
          set
          {
              SetPropertyValue<OBJComercialPacote>("CodObjComercialPacote", ref _CodObjComercialPacote, value);
          }
      }

      private OBJComercial _CodObjComercial;
      /// <summary>
      /// Also serves as the default display property, so lists show the commercial object. Because
      /// it sits outside any association, it has no reverse collection.
      /// </summary>
      public OBJComercial CodObjComercial
      {
          get
          {
              return _CodObjComercial;
          }
          set
          {
              SetPropertyValue<OBJComercial>("CodObjComercial", ref _CodObjComercial, value);
          }
      }

      private string _DescGrupo;
      [Size(500)]
      public string DescGrupo
      {
          get
          {
              return _DescGrupo;
          }
          set
          {
              SetPropertyValue<string>("DescGrupo", ref _DescGrupo, value);
          }
      }
    }
}
