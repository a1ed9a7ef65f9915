/*
 * Persists an ANALISE and METODO pair attached to an EventoPlanejamentoOBJ event. The copy
 * constructor lets any IAnaliMetodo source seed a new row, leaving the event link empty.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
namespace BeltaTia.Module
{
    public class EventoAnaliMetodo : XPLiteObject, IAnaliMetodo
    {
        int _CodOBJAnaliMetodo;
        [Key(true)]
        public int CodOBJAnaliMetodo
        {
            get { return _CodOBJAnaliMetodo; }
            set { SetPropertyValue<int>("CodOBJAnaliMetodo", ref _CodOBJAnaliMetodo, value); }
        }
        EventoPlanejamentoOBJ _CodEvento;
        /// <summary>
        /// One side of the EventoPlanejamentoOBJ-EventoAnaliMetodo association; setting it attaches
        /// this row to that event.
        /// </summary>
        [Association("EventoPlanejamentoOBJ-EventoAnaliMetodo")]
        public EventoPlanejamentoOBJ CodEvento
        {
            get { return _CodEvento; }
            set { SetPropertyValue<EventoPlanejamentoOBJ>("CodEvento", ref _CodEvento, value); }
        }        
        ANALISE _Analise;
        public ANALISE Analise
        {
            get { return _Analise; }
            set { SetPropertyValue<ANALISE> ("Analise", ref _Analise, value); }
        }
        METODO _Metodo;
        public METODO Metodo
        {
            get { return _Metodo; }
            set { SetPropertyValue<METODO >("Metodo",ref _Metodo, value); }
        }
        public EventoAnaliMetodo(Session session) : base(session) { }
        /// <summary>
        /// Copies only Analise and Metodo from src, so the key stays database-generated and
        /// CodEvento stays null. A null src throws NullReferenceException.
        /// </summary>
        public EventoAnaliMetodo(Session session, IAnaliMetodo src)
            : base(session)
        {
            Analise = src.Analise;
            Metodo = src.Metodo;            
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
