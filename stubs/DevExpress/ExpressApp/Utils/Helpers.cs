// Stand-in for XAF CaptionHelper, EnumDescriptor, ImageLoader and ReflectionHelper: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;

namespace DevExpress.ExpressApp.Utils
{
    public static class CaptionHelper
    {
        static readonly Dictionary<string, string> actionCaptions = new Dictionary<string, string>();
        public static IModelApplication ApplicationModel { get; private set; }
        public static void Setup(IModelApplication model) { ApplicationModel = model; }

        public static string GetLocalizedText(string groupPath, string itemName, params object[] args)
        {
            string text = FindLocalizedText(groupPath, itemName) ?? itemName;
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }
        public static string GetLocalizedText(string groupPath, string itemName) { return GetLocalizedText(groupPath, itemName, null); }
        static string FindLocalizedText(string groupPath, string itemName)
        {
            if (ApplicationModel == null || groupPath == null) return null;
            IModelNode node = ApplicationModel.Localization;
            foreach (string part in groupPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                node = node.GetNode(part);
                if (node == null) return null;
            }
            IModelLocalizationItem item = node.GetNode(itemName) as IModelLocalizationItem;
            return item == null ? null : item.Value;
        }

        public static string GetClassCaption(string classFullName)
        {
            IModelClass c = ApplicationModel == null ? null : ApplicationModel.BOModel[classFullName];
            if (c != null) return c.Caption;
            ITypeInfo ti = XafTypesInfo.Instance.FindTypeInfo(classFullName);
            return ModelCaptions.ClassCaption(ti, (classFullName ?? "").Split('.').Last());
        }
        public static string GetClassCaption(Type type) { return type == null ? "" : GetClassCaption(type.FullName); }

        public static string GetMemberCaption(Type objectType, string memberName)
        {
            return GetMemberCaption(XafTypesInfo.Instance.FindTypeInfo(objectType), memberName);
        }
        public static string GetMemberCaption(ITypeInfo typeInfo, string memberName)
        {
            if (typeInfo == null || string.IsNullOrEmpty(memberName)) return memberName;
            if (memberName.Contains("."))
            {
                int dot = memberName.IndexOf('.');
                IMemberInfo first = typeInfo.FindMember(memberName.Substring(0, dot));
                if (first != null) return GetMemberCaption(first.MemberTypeInfo, memberName.Substring(dot + 1));
            }
            IModelClass c = ApplicationModel == null ? null : ApplicationModel.BOModel[typeInfo.FullName];
            IModelMember m = c == null ? null : c.AllMembers.FirstOrDefault(x => x.Name == memberName);
            if (m != null) return m.Caption;
            return ModelCaptions.MemberCaption(typeInfo.FindMember(memberName), memberName);
        }

        public static string GetDisplayText(object value)
        {
            if (value == null) return "";
            if (value is string) return (string)value;
            if (value is Enum) return new EnumDescriptor(value.GetType()).GetCaption(value);
            ITypeInfo ti = XafTypesInfo.Instance.FindTypeInfo(value.GetType());
            // The model class's default property (the type's default member unless the model sets one), else the key.
            IModelClass c = ApplicationModel == null ? null : ApplicationModel.BOModel[ti.FullName];
            IMemberInfo dm = c == null ? ti.DefaultMember : ti.FindMember(c.DefaultProperty ?? "");
            if (dm == null) dm = ti.KeyMember;
            if (dm != null)
            {
                object v = dm.GetValue(value);
                return v == null ? "" : GetDisplayText(v);
            }
            return value.ToString();
        }

        internal static void RegisterActionCaption(string id, string caption)
        {
            if (string.IsNullOrEmpty(id)) return;
            lock (actionCaptions) actionCaptions[id] = caption;
        }
        public static string GetActionCaption(string actionId)
        {
            IModelNode design = ApplicationModel == null ? null : ApplicationModel.GetNode("ActionDesign");
            IModelNode actions = design == null ? null : design.GetNode("Actions");
            IModelNode action = actions == null ? null : actions.GetNode(actionId);
            string caption = action == null ? null : action.GetValue<string>("Caption");
            if (!string.IsNullOrEmpty(caption)) return caption;
            lock (actionCaptions) if (actionCaptions.TryGetValue(actionId ?? "", out caption) && caption != null) return caption;
            return ModelCaptions.SplitName(actionId);
        }
    }

    public class EnumDescriptor
    {
        public EnumDescriptor(Type enumType) { EnumType = Nullable.GetUnderlyingType(enumType) ?? enumType; }
        public Type EnumType { get; private set; }
        public Array Values { get { return Enum.GetValues(EnumType); } }
        public string GetCaption(object value)
        {
            if (value == null) return "";
            string name = Enum.GetName(EnumType, value);
            if (name == null) return value.ToString();
            FieldInfo field = EnumType.GetField(name);
            var d = (System.ComponentModel.DisplayNameAttribute)Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DisplayNameAttribute));
            if (d != null && !string.IsNullOrEmpty(d.DisplayName)) return d.DisplayName;
            var desc = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            if (desc != null && !string.IsNullOrEmpty(desc.Description)) return desc.Description;
            return CaptionHelper.GetLocalizedText("Enums\\" + EnumType.FullName, name);
        }
        public object ParseCaption(string caption)
        {
            foreach (object v in Values) if (GetCaption(v) == caption) return v;
            return null;
        }
    }

    public class ImageInfo
    {
        public static readonly ImageInfo Empty = new ImageInfo(null, null, null);
        public ImageInfo(string imageName, Image image, string imageUrl) { ImageName = imageName; Image = image; ImageUrl = imageUrl; }
        public string ImageName { get; private set; }
        public Image Image { get; private set; }
        public string ImageUrl { get; private set; }
        public bool IsEmpty { get { return Image == null; } }
    }

    // Looks for an embedded "Images/<name>.png" (or .gif/.jpg/.ico/.bmp) in the loaded assemblies.
    public class ImageLoader
    {
        static readonly ImageLoader instance = new ImageLoader();
        static readonly string[] extensions = { ".png", ".gif", ".jpg", ".ico", ".bmp" };
        readonly Dictionary<string, ImageInfo> cache = new Dictionary<string, ImageInfo>(StringComparer.OrdinalIgnoreCase);
        public static ImageLoader Instance { get { return instance; } }
        public ImageInfo GetImageInfo(string imageName)
        {
            if (string.IsNullOrEmpty(imageName)) return ImageInfo.Empty;
            lock (cache)
            {
                ImageInfo info;
                if (cache.TryGetValue(imageName, out info) && !info.IsEmpty) return info;
                info = Load(imageName);
                cache[imageName] = info;
                return info;
            }
        }
        ImageInfo Load(string imageName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                string[] names;
                try { names = a.GetManifestResourceNames(); } catch (Exception) { continue; }
                foreach (string ext in extensions)
                {
                    string suffix = "Images." + imageName + ext;
                    string res = names.FirstOrDefault(n => n.Equals(suffix, StringComparison.OrdinalIgnoreCase) || n.EndsWith("." + suffix, StringComparison.OrdinalIgnoreCase));
                    if (res == null) continue;
                    using (Stream s = a.GetManifestResourceStream(res))
                    {
                        var ms = new MemoryStream();
                        s.CopyTo(ms);
                        ms.Position = 0;
                        Image image = ext == ".ico" ? new Icon(ms).ToBitmap() : Image.FromStream(ms);
                        return new ImageInfo(imageName, image, "Images/" + imageName + ext);
                    }
                }
            }
            return new ImageInfo(imageName, null, null);
        }
    }

    public static class ReflectionHelper
    {
        public static object CreateObject(Type type, params object[] args) { return Activator.CreateInstance(type, args); }
        public static Type FindType(string typeName) { return ReflectionUtils.FindType(typeName); }
    }
}
