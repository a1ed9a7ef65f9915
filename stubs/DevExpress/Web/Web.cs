// Stand-in for the few XAF Web types the BeltaTia module calls (no ASP.NET host needed): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.SessionState;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Templates;

namespace DevExpress.ExpressApp.Web
{
    // The page error of the current request: SetPageError records it for the page to show.
    public class ErrorHandling
    {
        static readonly ErrorHandling instance = new ErrorHandling();
        public static ErrorHandling Instance { get { return instance; } }
        public Exception PageError { get; private set; }
        public void SetPageError(Exception error) { PageError = error; }
    }

    // A web control that can take the focus; the focused one is kept.
    public class WebControl
    {
        public static WebControl FocusedControl { get; private set; }
        public string ID { get; set; }
        public bool Focused { get { return FocusedControl == this; } }
        public void Focus() { FocusedControl = this; }
        public override string ToString() { return GetType().Name + " " + ID; }
    }

    // Data source of a web control: the objects of a type in an object space.
    public class WebDataSource : IListSource, IEnumerable
    {
        public WebDataSource(IObjectSpace objectSpace, ITypeInfo typeInfo, IList list)
        {
            ObjectSpace = objectSpace; TypeInfo = typeInfo; List = list;
        }
        public IObjectSpace ObjectSpace { get; private set; }
        public ITypeInfo TypeInfo { get; private set; }
        public IList List { get; private set; }
        public bool ContainsListCollection { get { return false; } }
        public IList GetList() { return List; }
        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }
}

namespace DevExpress.ExpressApp.Web.Templates
{
    // A page used as a frame template. Session is the request's session, or (no host) the page's own.
    public class BaseXafPage : System.Web.UI.Page, IFrameTemplate
    {
        readonly List<IActionContainer> containers = new List<IActionContainer> { new ActionContainer("View") };
        HttpSessionState ownSession;
        public System.Web.UI.Control TemplateContent { get; set; }
        public View View { get; private set; }
        public ICollection<IActionContainer> GetContainers() { return containers; }
        public IActionContainer DefaultContainer { get { return containers[0]; } }
        public void SetView(View view) { View = view; }
        public override HttpSessionState Session
        {
            get
            {
                if (HttpContext.Current != null && HttpContext.Current.Session != null) return HttpContext.Current.Session;
                if (ownSession == null)
                {
                    var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
                    SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString(),
                        new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                    ownSession = context.Session;
                }
                return ownSession;
            }
        }
    }
}

namespace DevExpress.ExpressApp.Web.Editors
{
    // Property editor of a web detail view; its control is the Editor.
    public class WebPropertyEditor : PropertyEditor
    {
        public WebPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public WebControl Editor { get { return Control as WebControl; } }
        protected override object CreateControlCore() { return new WebControl { ID = Id }; }
    }
}

namespace DevExpress.ExpressApp.Web.Editors.ASPx
{
    public class ASPxLookupDropDownEdit : WebControl
    {
        public ASPxLookupDropDownEdit() { DropDown = new WebControl(); }
        public WebControl DropDown { get; private set; }
    }

    // Lookup editor: its control is a drop-down edit whose DropDown takes the focus.
    public class ASPxLookupPropertyEditor : WebPropertyEditor
    {
        public ASPxLookupPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public ASPxLookupDropDownEdit DropDownEdit { get { return Control as ASPxLookupDropDownEdit; } }
        protected override object CreateControlCore() { return new ASPxLookupDropDownEdit { ID = Id }; }
    }
}
