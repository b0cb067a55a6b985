// Stand-in for the GeneXus .NET runtime: the context, the procedure base class, the session and the utilities
// that the generated procedures call, written from those calls alone.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Http;
using GeneXus.Utils;

namespace GeneXus.Application
{
   public interface IGxContext
   {
      short Gx_err { get; set; }
      LocalUtil localUtil { get; }
      IGxDataStore GetDataStore(string name);
      void CommitDataStores(string name, IDataStoreProvider provider);
      void CloseConnections();
      IGxSession GetSession();
      void SetSubmitInitialConfig(IGxContext submitter);
      void SetDefaultTheme(string theme);
   }

   public class GxContext : IGxContext
   {
      // Outside a web request one session serves the whole process, submitted work included.
      static readonly IGxSession session = new GxSession();
      readonly Dictionary<string, GxDataStore> dataStores = new();
      public short Gx_err { get; set; }
      public LocalUtil localUtil { get; } = new LocalUtil();
      public IGxDataStore GetDataStore(string name)
      {
         if (!dataStores.TryGetValue(name, out var dataStore)) dataStores[name] = dataStore = new GxDataStore(name);
         return dataStore;
      }
      public void CommitDataStores(string name, IDataStoreProvider provider) { foreach (var ds in dataStores.Values) ds.Commit(); }
      public void CloseConnections() { foreach (var ds in dataStores.Values) ds.Close(); }
      public IGxSession GetSession() => session;
      public void SetSubmitInitialConfig(IGxContext submitter) { } // the session is already shared
      public void SetDefaultTheme(string theme) { } // no pages are drawn here
   }
}

namespace GeneXus.Procedure
{
   public class GXProcedure
   {
      static readonly object submittedWork = new();
      static int pending;
      [ThreadStatic] static bool runningSubmitted;
      public IGxContext context;
      public bool IsMain;
      public virtual void initialize() { }
      public virtual void cleanup() { }

      // Runs the submitted work under the submitter's culture and counts it until it has ended.
      protected WaitCallback PropagateCulture(WaitCallback callback)
      {
         var culture = CultureInfo.CurrentCulture;
         lock (submittedWork) pending++;
         return state =>
         {
            CultureInfo.CurrentCulture = culture;
            runningSubmitted = true;
            try { callback(state); }
            finally
            {
               runningSubmitted = false;
               lock (submittedWork) { pending--; Monitor.PulseAll(submittedWork); }
            }
         };
      }

      // A main program waits for the work it submitted before it exits.
      protected void exitApplication()
      {
         if (IsMain && !runningSubmitted)
            lock (submittedWork) while (pending > 0) Monitor.Wait(submittedWork);
      }
   }
}

namespace GeneXus.Http
{
   public interface IGxSession
   {
      string Get(string key);
      void Set(string key, string value);
   }

   public class GxSession : IGxSession
   {
      readonly ConcurrentDictionary<string, string> values = new();
      public string Get(string key) => values.GetValueOrDefault(key, "");
      public void Set(string key, string value) => values[key] = value;
   }
}

namespace GeneXus.Utils
{
   public class LocalUtil
   {
      // Picture 2: day, month and two-digit year.
      public string DToC(DateTime date, int picture, string separator) =>
         date == DateTime.MinValue ? $"  {separator}  {separator}  " : date.ToString($"dd'{separator}'MM'{separator}'yy", CultureInfo.InvariantCulture);

      // No date digits and five time digits: the 24-hour HH:mm.
      public string TToC(DateTime dateTime, int dateDigits, int timeDigits, int ampm, int datePicture, string dateSeparator, string timeSeparator, string separator) =>
         dateTime == DateTime.MinValue ? $"  {timeSeparator}  " : dateTime.ToString($"HH'{timeSeparator}'mm", CultureInfo.InvariantCulture);
   }

   public static class StringUtil
   {
      public static string Trim(string text) => text.Trim();
   }

   public static class GXUtil
   {
      public static void SaveToEventLog(string source, Exception e) => Console.Error.WriteLine($"{source}: {e}");
   }
}

namespace GeneXus.Metadata
{
   public static class ClassLoader
   {
      public static void Execute(string assemblyName, string nameSpace, string className, object[] constructorArgs, string method, object[] args)
      {
         var name = nameSpace + "." + className;
         var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? Assembly.Load(assemblyName).GetType(name, true);
         type.GetMethod(method).Invoke(Activator.CreateInstance(type, constructorArgs), args);
      }
   }
}
