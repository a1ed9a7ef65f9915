// Stand-in for the SimpleObject sample's CloneIXPSimpleObjectHelper (deep copy between sessions): written from the callers in BeltaTia.
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace SimpleObject
{
    public class CloneIXPSimpleObjectHelper
    {
        readonly Dictionary<object, XPBaseObject> clones = new Dictionary<object, XPBaseObject>(RefEq.Instance);
        readonly Session targetSession;

        public CloneIXPSimpleObjectHelper(Session source, Session target) { targetSession = target; }

        public T Clone<T>(T source) { return Clone(source, true); }

        // A new object in the target session with the source's persistent values; aggregated parts are
        // copied too. Other references go to the target's object with the same key when synchronize is
        // set (copied when there is none), and are copied when it is not.
        public T Clone<T>(T source, bool synchronize) { return (T)(object)CloneCore(source as XPBaseObject, synchronize); }

        XPBaseObject CloneCore(XPBaseObject source, bool sync)
        {
            if (source == null) return null;
            XPBaseObject copy;
            if (clones.TryGetValue(source, out copy)) return copy;
            var ci = targetSession.GetClassInfo(source.GetType());
            copy = (XPBaseObject)ci.CreateNewObject(targetSession);
            clones[source] = copy;
            foreach (var m in ci.PersistentProperties)
            {
                if (m.IsKey && m.IsAutoGenerate) continue;
                var v = m.GetValue(source);
                if (m.ReferenceType != null) v = MapReference(m.IsAggregated, v as XPBaseObject, sync);
                m.SetValue(copy, v);
            }
            foreach (var m in ci.AssociationListProperties)
            {
                if (!m.IsAggregated && !(sync && m.IsManyToMany)) continue;
                var target = (XPCollection)m.GetValue(copy);
                foreach (var e in ((XPCollection)m.GetValue(source)).Cast<XPBaseObject>().ToList())
                {
                    var c = m.IsAggregated ? CloneCore(e, sync) : MapReference(false, e, sync);
                    if (c != null && !target.Contains(c)) target.Add(c);
                }
            }
            return copy;
        }

        XPBaseObject MapReference(bool aggregated, XPBaseObject value, bool sync)
        {
            if (value == null) return null;
            XPBaseObject copy;
            if (clones.TryGetValue(value, out copy)) return copy;
            if (!aggregated && sync && !value.Session.IsNewObject(value))
            {
                var existing = targetSession.GetObjectByKey(targetSession.GetClassInfo(value.GetType()), value.ClassInfo.KeyProperty.GetValue(value)) as XPBaseObject;
                if (existing != null) return existing;
            }
            return CloneCore(value, sync);
        }
    }
}
