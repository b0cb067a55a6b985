// Stand-in for the GeneXus .NET runtime: data stores and cursors, running the SQL that was generated
// for SQL Server as it is on SQLite, less the hint " WITH (UPDLOCK)".
using System.Globalization;
using GeneXus.Application;
using GeneXus.Data.NTier.ADO;
using Microsoft.Data.Sqlite;

namespace GeneXus.Data
{
   public interface IGxDataStore
   {
      GxSmartCacheProvider SmartCacheProvider { get; }
   }

   // There is no query cache here: it only records the updated tables.
   public class GxSmartCacheProvider
   {
      public readonly HashSet<string> Updated = new();
      public void SetUpdated(string table) => Updated.Add(table);
   }

   // Connects on first use, to GX_CONNECTION_<NAME> or else <Name>.db, always inside a transaction.
   public class GxDataStore : IGxDataStore
   {
      readonly string name;
      SqliteConnection connection;
      SqliteTransaction transaction;
      public GxDataStore(string name) { this.name = name; }
      public GxSmartCacheProvider SmartCacheProvider { get; } = new();

      public SqliteCommand CreateCommand(string sql)
      {
         if (connection == null)
         {
            connection = new SqliteConnection(Environment.GetEnvironmentVariable("GX_CONNECTION_" + name.ToUpperInvariant()) ?? $"Data Source={name}.db");
            connection.Open();
         }
         var command = connection.CreateCommand();
         command.Transaction = transaction ??= connection.BeginTransaction();
         command.CommandText = sql;
         return command;
      }

      public void Commit() { transaction?.Commit(); transaction = null; }

      public void Close() // what is not committed is rolled back
      {
         transaction?.Dispose();
         connection?.Dispose();
         (transaction, connection) = (null, null);
      }
   }
}

namespace GeneXus.Data.NTier
{
   public static class GxErrorMask { public const int GX_NOMASK = 1, GX_MASKLOOPLOCK = 2; }

   public static class GxCacheFrequency { public const int OFF = 0; }

   public static class DataStoreUtil
   {
      public static void LoadDataStores(IGxContext context) { } // a data store is made when it is first asked for
   }

   public class CursorDef
   {
      public readonly string Stmt;
      public readonly object[] Parms;
      /// <summary>
      /// This stub keeps only the statement and the parameter list and drops the other settings,
      /// such as fetch size and cache frequency, which the GeneXus runtime's CursorDef keeps.
      /// </summary>
      public CursorDef(string name, string stmt, bool currentOf, int errorMask, bool hasNested, IDataStoreHelper helper, object[] parms, int fetchSize, int cacheFrequency, bool hold, bool blockRead)
         : this(name, stmt, errorMask, parms) { }
      public CursorDef(string name, string stmt, int errorMask, object[] parms)
      {
         Stmt = stmt.Replace(" WITH (UPDLOCK)", "");
         Parms = parms;
      }
   }

   public interface ICursor { }

   public abstract class Cursor : ICursor
   {
      public readonly CursorDef Def;
      protected Cursor(CursorDef def) { Def = def; }
      public abstract void Run(GxFields fields);
   }

   public class ForEachCursor : Cursor
   {
      public ForEachCursor(CursorDef def) : base(def) { }
      public override void Run(GxFields fields) => fields.Reader = fields.Command.ExecuteReader();
   }

   public class UpdateCursor : Cursor
   {
      public UpdateCursor(CursorDef def) : base(def) { }
      public override void Run(GxFields fields) => fields.Command.ExecuteNonQuery();
   }

   public interface IFieldGetter
   {
      string getString(int i, int size);
      string getVarchar(int i);
      DateTime getGXDate(int i);
      DateTime getGXDateTime(int i);
      int getInt(int i);
      bool wasNull(int i);
   }

   public interface IFieldSetter
   {
      void SetParameter(int i, string value);
      void SetParameter(int i, DateTime value);
      void SetParameter(int i, int value);
      void SetParameterDatetime(int i, DateTime value);
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors();
      void getResults(int cursor, IFieldGetter rslt, object[] buf);
      void setParameters(int cursor, IFieldSetter stmt, object[] parms);
   }

   public abstract class DataStoreHelperBase { }

   public interface IDataStoreProvider
   {
      void execute(int cursor, object[] parms);
      int getStatus(int cursor);
      void readNext(int cursor);
      void close(int cursor);
   }

   // Every helper here runs on the Default data store.
   public class DataStoreProvider : IDataStoreProvider
   {
      readonly IGxContext context;
      readonly IDataStoreHelper helper;
      readonly ICursor[] cursors;
      readonly object[][] buffers;
      readonly GxFields[] open;
      readonly int[] status;

      public DataStoreProvider(IGxContext context, IDataStoreHelper helper, object[][] buffers)
      {
         (this.context, this.helper, this.buffers) = (context, helper, buffers);
         cursors = helper.getCursors();
         open = new GxFields[cursors.Length];
         status = new int[cursors.Length];
      }

      public void execute(int cursor, object[] parms)
      {
         var current = (Cursor)cursors[cursor];
         var fields = open[cursor] = new GxFields(((GxDataStore)context.GetDataStore("Default")).CreateCommand(current.Def.Stmt), current.Def.Parms);
         helper.setParameters(cursor, fields, parms);
         current.Run(fields);
         status[cursor] = 0;
         if (fields.Reader != null) readNext(cursor);
      }

      public int getStatus(int cursor) => status[cursor];

      public void readNext(int cursor)
      {
         if (open[cursor].Reader.Read()) helper.getResults(cursor, open[cursor], buffers[cursor]);
         else status[cursor] = 101;
      }

      public void close(int cursor)
      {
         open[cursor]?.Dispose();
         open[cursor] = null;
      }
   }
}

namespace GeneXus.Data.NTier.ADO
{
   // Binds a cursor's parameters by the names in its CursorDef and reads its row; a NULL reads as "", MinValue or 0.
   public class GxFields : IFieldGetter, IFieldSetter, IDisposable
   {
      public readonly SqliteCommand Command;
      public SqliteDataReader Reader;
      readonly object[] parms;
      public GxFields(SqliteCommand command, object[] parms) { Command = command; this.parms = parms; }

      void Set(int i, object value) => Command.Parameters.AddWithValue((string)((object[])parms[i - 1])[0], value);
      public void SetParameter(int i, string value) => Set(i, value);
      public void SetParameter(int i, int value) => Set(i, value);
      public void SetParameter(int i, DateTime value) => Set(i, value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
      public void SetParameterDatetime(int i, DateTime value) => Set(i, value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

      public bool wasNull(int i) => Reader.IsDBNull(i - 1);
      public string getString(int i, int size) => getVarchar(i);
      public string getVarchar(int i) => wasNull(i) ? "" : Reader.GetString(i - 1);
      public DateTime getGXDate(int i) => getGXDateTime(i).Date;
      public DateTime getGXDateTime(int i) => wasNull(i) ? DateTime.MinValue : Reader.GetDateTime(i - 1);
      public int getInt(int i) => wasNull(i) ? 0 : Reader.GetInt32(i - 1);

      public void Dispose()
      {
         Reader?.Dispose();
         Command.Dispose();
      }
   }
}
