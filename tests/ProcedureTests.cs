/*
 * Runs the reschedule and audit procedures against a fresh SQLite file seeded with one catalogue
 * row and four activities, then checks the returned code and message and what the tables hold
 * afterward. xUnit builds a new instance for each test, so each test gets its own database file
 * through GX_CONNECTION_DEFAULT, and the session user is set before any procedure runs. Activities
 * and Audit read the tables back over a separate connection, so they see only committed rows.
 */
using GeneXus.Application;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Xunit;

// One class: the session and the environment belong to the process.
public class ProcedureTests
{
   readonly string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

   // EV1 has two activities of U01, one already on 15/12 that its own reschedule may overlap;
   // U01 has EV2 from 11:00 to 12:00 on 15/12, and U02 an activity that overlaps every slot below.
   public ProcedureTests()
   {
      Environment.SetEnvironmentVariable("GX_CONNECTION_DEFAULT", "Data Source=" + db);
      var session = new GxContext().GetSession();
      session.Set("SES_CODIGO_USUARIO", "U01");
      session.Set("SES_NOMBRE_USUARIO", "Ana");
      Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + @"
         INSERT INTO ACMACTI10 VALUES ('C1', '2026-12-01', '2026-12-31', NULL);
         INSERT INTO ACTACTI10 VALUES
         (1, 'C1', 'EV1', '2026-12-10', '2026-12-10 08:00:00', '2026-12-10 09:00:00', 'U01'),
         (2, 'C1', 'EV1', '2026-12-15', '2026-12-15 09:00:00', '2026-12-15 10:00:00', 'U01'),
         (3, 'C1', 'EV2', '2026-12-15', '2026-12-15 11:00:00', '2026-12-15 12:00:00', 'U01'),
         (4, 'C1', 'EV3', '2026-12-15', '2026-12-15 08:00:00', '2026-12-15 13:00:00', 'U02');");
   }

   string Sql(string sql)
   {
      using var connection = new SqliteConnection("Data Source=" + db);
      connection.Open();
      using var command = connection.CreateCommand();
      command.CommandText = sql;
      return command.ExecuteScalar()?.ToString();
   }

   string Activities => Sql("SELECT group_concat(ActFch || ' ' || ActHorIni || ' ' || ActHorFin, ';') FROM ACTACTI10 WHERE ActEventId = 'EV1'");

   /// <summary>
   /// group_concat gives NULL when there are no rows, ExecuteScalar returns that as DBNull, and
   /// DBNull's ToString is "", so an empty audit table reads as "".
   /// </summary>
   string Audit => Sql("SELECT group_concat(AActUsu || '|' || AActUsuNom || '|' || AActPgmNom || '|' || AActPgmDes || '|' || AActDes, ';') FROM AUDACTI10");

   static (int, string) Reschedule(string date, string start, string end)
   {
      var day = DateTime.Parse(date);
      new pract_actualizar_actividad().execute("EV1", day, day + TimeSpan.Parse(start), day + TimeSpan.Parse(end), out int code, out string message);
      return (code, message);
   }

   [Fact]
   public void ReschedulesTheEventAndAuditsIt()
   {
      const string done = "Se ha actualizado la actividad para el 15/12/26 desde 09:00 hasta 10:30";
      Assert.Equal((0, done), Reschedule("2026-12-15", "09:00", "10:30"));
      // Both EV1 rows are expected to move to the new slot. Neither EV1's own 09:00 row on 15/12
      // nor U02's 08:00 to 13:00 activity blocks the move.
      Assert.Equal("2026-12-15 2026-12-15 09:00:00 2026-12-15 10:30:00;2026-12-15 2026-12-15 09:00:00 2026-12-15 10:30:00", Activities);
      Assert.Equal("U01|Ana|PRACT_ACTUALIZAR_ACTIVIDAD|Actualizar Actividad|" + done, Audit);
   }

   [Fact]
   public void AuditWritesItsEntry()
   {
      new pract_guardar_auditoria().execute("U02", "Luis", "PGM", "Programa", "Texto");
      Assert.Equal("U02|Luis|PGM|Programa|Texto", Audit);
   }

   [Fact]
   public void DateMustLieInsideTheCatalogueWindow()
   {
      var before = Activities;
      Assert.Equal((1, "La actividad solo puede ser programada desde 01/12/26 hasta 31/12/26"), Reschedule("2027-01-05", "09:00", "10:30"));
      Assert.Equal(before, Activities);
      Assert.Equal("", Audit);
      // Setting CActFchRepr past the requested date is expected to widen the allowed window, so
      // the same request then succeeds.
      Sql("UPDATE ACMACTI10 SET CActFchRepr = '2027-01-10'");
      Assert.Equal(0, Reschedule("2027-01-05", "09:00", "10:30").Item1);
      Assert.StartsWith("2027-01-05 ", Activities);
   }

   [Fact]
   public void ValidationRefusesABadSlot()
   {
      var before = Activities;
      // A start equal to the end fails the first check. 10:30 to 11:30 overlaps EV2's 11:00 to
      // 12:00, which is the range the message reports.
      Assert.Equal((1, "La hora de inicio debe ser menor que la hora de fin"), Reschedule("2026-12-15", "10:30", "10:30"));
      Assert.Equal((1, "El horario se cruza con otra actividad desde 11:00 hasta 12:00"), Reschedule("2026-12-15", "10:30", "11:30"));
      Assert.Equal(before, Activities);
      Assert.Equal("", Audit);
   }
}
