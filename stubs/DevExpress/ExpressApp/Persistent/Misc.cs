// Stand-in for Tracer and the read-only criteria parameters: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DevExpress.Persistent.Base
{
    public interface IParameter
    {
        string Name { get; }
        Type Type { get; }
        object CurrentValue { get; }
        bool IsReadOnly { get; }
    }

    public abstract class ReadOnlyParameter : IParameter
    {
        protected ReadOnlyParameter(string name, Type valueType) { Name = name; Type = valueType; }
        public string Name { get; private set; }
        public Type Type { get; private set; }
        public abstract object CurrentValue { get; }
        public bool IsReadOnly { get { return true; } }
        public override string ToString() { return Name; }
    }

    // '@Name' constants in criteria resolve to the registered parameter's CurrentValue.
    public static class ParametersFactory
    {
        static readonly Dictionary<string, IParameter> parameters = new Dictionary<string, IParameter>(StringComparer.OrdinalIgnoreCase);
        static ParametersFactory() { HookEvaluator(); }
        public static void RegisterParameter(IParameter parameter)
        {
            lock (parameters) parameters[parameter.Name] = parameter;
            HookEvaluator();
        }
        public static IParameter FindParameter(string name)
        {
            IParameter p;
            lock (parameters) return name != null && parameters.TryGetValue(name.TrimStart('@'), out p) ? p : null;
        }
        public static IEnumerable<string> GetRegisteredParameterNames() { lock (parameters) return new List<string>(parameters.Keys); }
        static void HookEvaluator()
        {
            DevExpress.Data.Filtering.Helpers.EvaluatorHooks.ResolveParameter = name =>
            {
                IParameter p = FindParameter(name);
                return p == null ? null : p.CurrentValue;
            };
        }
    }
}

namespace DevExpress.Persistent.Base.Tracing
{
    // Writes to the file named by Tracer.LogFileName (default: <AppName>.log in the temp folder) and to Trace.
    public static class Tracer
    {
        static readonly object sync = new object();
        public static string LogFileName { get; set; }
        static string FileName
        {
            get
            {
                // XAF's own Tracer names its default file eXpressAppFramework.log; this stub takes
                // the name from the application domain's friendly name instead.
                if (string.IsNullOrEmpty(LogFileName))
                    LogFileName = Path.Combine(Path.GetTempPath(), AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "") + ".log");
                return LogFileName;
            }
        }
        public static void LogText(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + text;
            Trace.WriteLine(line);
            lock (sync)
            {
                try { File.AppendAllText(FileName, line + Environment.NewLine); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
        public static void LogText(string format, params object[] args) { LogText(string.Format(format, args)); }
        public static void LogSeparator(string text) { LogText("============ " + text + " ============"); }
        public static void LogSubSeparator(string text) { LogText("------------ " + text + " ------------"); }
        public static void LogError(Exception exception)
        {
            if (exception == null) return;
            LogText("Error: " + exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
            if (exception.InnerException != null) { LogText("Inner exception:"); LogError(exception.InnerException); }
        }
        public static void LogValue(string name, object value) { LogText(name + ": " + (value ?? "null")); }
    }
}
