// Plays the part of the GeneXus web application that calls these procedures: it puts the logged-in user
// into the session, reschedules one event and prints the code and the message.
// Arguments: user code, user name, event id, date (yyyy-MM-dd), start and end (HH:mm).
using System.Globalization;
using GeneXus.Application;
using GeneXus.Programs;

// The user code and name go into the session before the procedure runs, since its audit entry
// takes them from there.
var session = new GxContext().GetSession();
session.Set("SES_CODIGO_USUARIO", args[0]);
session.Set("SES_NOMBRE_USUARIO", args[1]);
var date = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
// Start and end are the parsed date plus a time of day, so all three share one day. A date not in
// yyyy-MM-dd form throws FormatException.
new pract_actualizar_actividad().execute(args[2], date, date + TimeSpan.Parse(args[4]), date + TimeSpan.Parse(args[5]), out int code, out string message);
Console.WriteLine(code);
Console.WriteLine(message);
