/*
 * Reschedules the activity rows of one event to a new date and time window after a schedule check,
 * and reports the outcome as an error code and a message. The public entry points copy their
 * arguments into fields and run executePrivate, either inline or on a thread-pool worker.
 * executePrivate calls pract_validar_horario first. It then reads the event's rows through cursor
 * 0 of the helper class and writes each row back through cursor 1, checking the new date against
 * limits taken from the joined catalog row. On success it submits an audit record, and cleanup
 * commits the default data store.
 */
using System;
using System.Data;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using GeneXus.Http;
using GeneXus.Procedure;
using GeneXus.Utils;
namespace GeneXus.Programs {
   /// <summary>
   /// A call's inputs, cursor buffers and results all live in fields of one instance: execute or
   /// executeSubmit fills the AV fields, initialize builds the buffers, and executePrivate reads
   /// and writes both.
   /// </summary>
   public class pract_actualizar_actividad : GXProcedure
   {
      /// <summary>
      /// Standalone use: creates its own context and data stores, so IsMain is true and cleanup
      /// closes the connections.
      /// </summary>
      public pract_actualizar_actividad( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsAFPrivado = context.GetDataStore("AFPrivado");
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("TemaAdminLTE");
      }

      /// <summary>
      /// Nested use: shares the caller's context, so IsMain is false and cleanup leaves the
      /// caller's connections open.
      /// </summary>
      public pract_actualizar_actividad( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsAFPrivado = context.GetDataStore("AFPrivado");
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      /// <summary>
      /// Synchronous entry: sets the code to 0 and the message to empty, runs initialize and
      /// executePrivate, then copies both results to the out parameters. Code 0 means the rows were
      /// written; 1 comes from a date outside the allowed range, and any other value comes from the
      /// schedule check.
      /// </summary>
      public void execute( string aP0_ActEventId ,
                           DateTime aP1_FECHA ,
                           DateTime aP2_HORA_INI ,
                           DateTime aP3_HORA_FIN ,
                           out int aP4_CODERROR ,
                           out string aP5_MSGERROR )
      {
         this.AV13ActEventId = aP0_ActEventId;
         this.AV14FECHA = aP1_FECHA;
         this.AV12HORA_INI = aP2_HORA_INI;
         this.AV11HORA_FIN = aP3_HORA_FIN;
         this.AV9CODERROR = 0 ;
         this.AV10MSGERROR = "" ;
         initialize();
         executePrivate();
         aP4_CODERROR=this.AV9CODERROR;
         aP5_MSGERROR=this.AV10MSGERROR;
      }

      /// <summary>
      /// Same as execute, but returns the message as the result and sets the code through its out
      /// parameter.
      /// </summary>
      public string executeUdp( string aP0_ActEventId ,
                                DateTime aP1_FECHA ,
                                DateTime aP2_HORA_INI ,
                                DateTime aP3_HORA_FIN ,
                                out int aP4_CODERROR )
      {
         execute(aP0_ActEventId, aP1_FECHA, aP2_HORA_INI, aP3_HORA_FIN, out aP4_CODERROR, out aP5_MSGERROR);
         return AV10MSGERROR ;
      }

      /// <summary>
      /// Runs the work on a thread-pool worker using a fresh instance with its own context,
      /// configured from this one by SetSubmitInitialConfig; the call returns before the update
      /// finishes.
      /// </summary>
      public void executeSubmit( string aP0_ActEventId ,
                                 DateTime aP1_FECHA ,
                                 DateTime aP2_HORA_INI ,
                                 DateTime aP3_HORA_FIN ,
                                 out int aP4_CODERROR ,
                                 out string aP5_MSGERROR )
      {
         pract_actualizar_actividad objpract_actualizar_actividad;
         objpract_actualizar_actividad = new pract_actualizar_actividad();
         objpract_actualizar_actividad.AV13ActEventId = aP0_ActEventId;
         objpract_actualizar_actividad.AV14FECHA = aP1_FECHA;
         objpract_actualizar_actividad.AV12HORA_INI = aP2_HORA_INI;
         objpract_actualizar_actividad.AV11HORA_FIN = aP3_HORA_FIN;
         objpract_actualizar_actividad.AV9CODERROR = 0 ;
         objpract_actualizar_actividad.AV10MSGERROR = "" ;
         objpract_actualizar_actividad.context.SetSubmitInitialConfig(context);
         objpract_actualizar_actividad.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem(PropagateCulture(new System.Threading.WaitCallback( executePrivateCatch )),objpract_actualizar_actividad);
         aP4_CODERROR=this.AV9CODERROR;
         aP5_MSGERROR=this.AV10MSGERROR;
      }

      /// <summary>
      /// Worker body: logs any exception to the event log under "Design" and rethrows it.
      /// </summary>
      private void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((pract_actualizar_actividad)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("Design", e);
            throw;
         }
      }

      void executePrivate( )
      {
         AV9CODERROR = 0 ;
         // The user code is read from the web session, so the schedule check runs for the user
         // logged into this context.
         AV15ActRegUseCod = AV16WEBSESSION.Get("SES_CODIGO_USUARIO");
         // The validator returns its code as a short, so the code passes through GXt_int1 and is
         // widened back into AV9CODERROR.
         GXt_int1 = (short)AV9CODERROR;
         new pract_validar_horario(context ).execute(  AV13ActEventId,  AV14FECHA,  AV12HORA_INI,  AV11HORA_FIN,  AV15ActRegUseCod, out  AV10MSGERROR, out  GXt_int1) ;
         AV9CODERROR = GXt_int1;
         // Rows are touched only when the schedule check passed; otherwise its code and message
         // are returned unchanged.
         if ( AV9CODERROR == 0 )
         {
            /* Using cursor P001Z2 */
            pr_default.execute(0, new Object[] {AV13ActEventId});
            // Cursor 0 selects each activity of the event joined to its catalog row, ordered by
            // ActNro, and status 101 ends the loop when no rows remain. An event with no rows
            // therefore updates nothing and keeps code 0 with the validator's message.
            while ( (pr_default.getStatus(0) != 101) )
            {
               // Each fetch fills the one-element buffers, and index 0 holds the current row.
               A1CActCod = P001Z2_A1CActCod[0];
               A163ActEventId = P001Z2_A163ActEventId[0];
               n163ActEventId = P001Z2_n163ActEventId[0];
               A221CActFchIni = P001Z2_A221CActFchIni[0];
               n221CActFchIni = P001Z2_n221CActFchIni[0];
               A38ActFch = P001Z2_A38ActFch[0];
               A39ActHorIni = P001Z2_A39ActHorIni[0];
               A40ActHorFin = P001Z2_A40ActHorFin[0];
               A224CActFchRepr = P001Z2_A224CActFchRepr[0];
               n224CActFchRepr = P001Z2_n224CActFchRepr[0];
               A219CActFchFin = P001Z2_A219CActFchFin[0];
               n219CActFchFin = P001Z2_n219CActFchFin[0];
               A33ActNro = P001Z2_A33ActNro[0];
               // Derives the last allowed date. With no reprogram date (MinValue) it is the
               // catalog end date; a reprogram date on or after the end date replaces it; a
               // reprogram date before the end date gives MinValue. Example: end day 10 with
               // reprogram day 15 gives limit day 15; with reprogram day 5 it gives MinValue.
               if ( DateTime.MinValue == A224CActFchRepr )
               {
                  A223CActFchLim = A219CActFchFin;
               }
               else if ( A219CActFchFin <= A224CActFchRepr )
               {
                  A223CActFchLim = A224CActFchRepr;
               }
               else
               {
                  A223CActFchLim = DateTime.MinValue;
               }
               // Both bounds are inclusive; inside them the new date and times replace the row's
               // values. Example: start day 1 and limit day 15 accept day 12 but reject day 16.
               if ( ( A221CActFchIni <= AV14FECHA ) && ( AV14FECHA <= A223CActFchLim ) )
               {
                  A38ActFch = AV14FECHA;
                  A39ActHorIni = AV12HORA_INI;
                  A40ActHorFin = AV11HORA_FIN;
                  AV10MSGERROR = "Se ha actualizado la actividad para el " + StringUtil.Trim( context.localUtil.DToC( AV14FECHA, 2, "/")) + " desde " + StringUtil.Trim( context.localUtil.TToC( AV12HORA_INI, 0, 5, 0, 3, "/", ":", " ")) + " hasta " + StringUtil.Trim( context.localUtil.TToC( AV11HORA_FIN, 0, 5, 0, 3, "/", ":", " "));
               }
               else
               {
                  // Outside the range the code becomes 1 and stays 1 for the rest of the loop, and
                  // the row keeps the values just read. Later rows are still processed, so the
                  // final message describes the last row.
                  AV9CODERROR = 1;
                  AV10MSGERROR = "La actividad solo puede ser programada desde " + StringUtil.Trim( context.localUtil.DToC( A221CActFchIni, 2, "/")) + " hasta " + StringUtil.Trim( context.localUtil.DToC( A223CActFchLim, 2, "/"));
               }
               /* Using cursor P001Z3 */
               pr_default.execute(1, new Object[] {A38ActFch, A39ActHorIni, A40ActHorFin, A33ActNro});
               // The update just run writes the date and times back by ActNro for every row,
               // changed or not; closing cursor 1 here lets it run again for the next row.
               pr_default.close(1);
               // Marks ACTACTI10 as changed so the smart cache does not serve stale rows of that
               // table.
               dsDefault.SmartCacheProvider.SetUpdated("ACTACTI10");
               // Advances cursor 0; after the last row the loop test sees status 101.
               pr_default.readNext(0);
            }
            pr_default.close(0);
            // Audits only when every row was in range, recording the last success message under
            // this program's name and description; executeSubmit runs it on a worker.
            if ( AV9CODERROR == 0 )
            {
               AV19AActUsu = AV16WEBSESSION.Get("SES_CODIGO_USUARIO");
               AV18AActUsuNom = AV16WEBSESSION.Get("SES_NOMBRE_USUARIO");
               new pract_guardar_auditoria(context ).executeSubmit( AV19AActUsu,  AV18AActUsuNom,  AV23Pgmname,  AV24Pgmdesc,  AV10MSGERROR) ;
            }
         }
         // Runs on every path, including a failed schedule check, so the data store is committed
         // either way.
         cleanup();
      }

      /// <summary>
      /// Commits the work on pr_default, closes the connections only for a standalone instance,
      /// then calls exitApplication.
      /// </summary>
      public override void cleanup( )
      {
         context.CommitDataStores( "pract_actualizar_actividad",pr_default);
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// Must run before executePrivate: it fetches the session and builds the buffers that
      /// pr_default fills.
      /// </summary>
      public override void initialize( )
      {
         AV15ActRegUseCod = "";
         AV16WEBSESSION = context.GetSession();
         // One-element arrays serve as fetch buffers. Their order in the array passed to
         // DataStoreProvider below must match the buf indexes used by getResults.
         P001Z2_A1CActCod = new string[] {""} ;
         P001Z2_A163ActEventId = new string[] {""} ;
         P001Z2_n163ActEventId = new bool[] {false} ;
         P001Z2_A221CActFchIni = new DateTime[] {DateTime.MinValue} ;
         P001Z2_n221CActFchIni = new bool[] {false} ;
         P001Z2_A38ActFch = new DateTime[] {DateTime.MinValue} ;
         P001Z2_A39ActHorIni = new DateTime[] {DateTime.MinValue} ;
         P001Z2_A40ActHorFin = new DateTime[] {DateTime.MinValue} ;
         P001Z2_A224CActFchRepr = new DateTime[] {DateTime.MinValue} ;
         P001Z2_n224CActFchRepr = new bool[] {false} ;
         P001Z2_A219CActFchFin = new DateTime[] {DateTime.MinValue} ;
         P001Z2_n219CActFchFin = new bool[] {false} ;
         P001Z2_A33ActNro = new int[1] ;
         A1CActCod = "";
         A163ActEventId = "";
         A221CActFchIni = DateTime.MinValue;
         A38ActFch = DateTime.MinValue;
         A39ActHorIni = DateTime.MinValue;
         A40ActHorFin = DateTime.MinValue;
         A224CActFchRepr = DateTime.MinValue;
         A219CActFchFin = DateTime.MinValue;
         A223CActFchLim = DateTime.MinValue;
         AV19AActUsu = "";
         AV18AActUsuNom = "";
         AV23Pgmname = "";
         AV24Pgmdesc = "";
         // The second buffer set is empty because cursor 1 is an UPDATE and returns no rows.
         pr_default = new DataStoreProvider(context, new pract_actualizar_actividad__default(),
            new Object[][] {
                new Object[] {
               P001Z2_A1CActCod, P001Z2_A163ActEventId, P001Z2_n163ActEventId, P001Z2_A221CActFchIni, P001Z2_n221CActFchIni, P001Z2_A38ActFch, P001Z2_A39ActHorIni, P001Z2_A40ActHorFin, P001Z2_A224CActFchRepr, P001Z2_n224CActFchRepr,
               P001Z2_A219CActFchFin, P001Z2_n219CActFchFin, P001Z2_A33ActNro
               }
               , new Object[] {
               }
            }
         );
         // This program name and description are what the audit record stores.
         AV24Pgmdesc = "Actualizar Actividad";
         AV23Pgmname = "PRACT_ACTUALIZAR_ACTIVIDAD";
         context.Gx_err = 0;
      }

      private short GXt_int1 ;
      private int AV9CODERROR ;
      private int A33ActNro ;
      private string A1CActCod ;
      private string AV23Pgmname ;
      private string AV24Pgmdesc ;
      private DateTime AV12HORA_INI ;
      private DateTime AV11HORA_FIN ;
      private DateTime A39ActHorIni ;
      private DateTime A40ActHorFin ;
      private DateTime AV14FECHA ;
      private DateTime A221CActFchIni ;
      private DateTime A38ActFch ;
      private DateTime A224CActFchRepr ;
      private DateTime A219CActFchFin ;
      private DateTime A223CActFchLim ;
      private bool n163ActEventId ;
      private bool n221CActFchIni ;
      private bool n224CActFchRepr ;
      private bool n219CActFchFin ;
      private string AV13ActEventId ;
      private string AV10MSGERROR ;
      private string AV15ActRegUseCod ;
      private string A163ActEventId ;
      private string AV19AActUsu ;
      private string AV18AActUsuNom ;
      private IGxSession AV16WEBSESSION ;
      private IGxDataStore dsAFPrivado ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private string[] P001Z2_A1CActCod ;
      private string[] P001Z2_A163ActEventId ;
      private bool[] P001Z2_n163ActEventId ;
      private DateTime[] P001Z2_A221CActFchIni ;
      private bool[] P001Z2_n221CActFchIni ;
      private DateTime[] P001Z2_A38ActFch ;
      private DateTime[] P001Z2_A39ActHorIni ;
      private DateTime[] P001Z2_A40ActHorFin ;
      private DateTime[] P001Z2_A224CActFchRepr ;
      private bool[] P001Z2_n224CActFchRepr ;
      private DateTime[] P001Z2_A219CActFchFin ;
      private bool[] P001Z2_n219CActFchFin ;
      private int[] P001Z2_A33ActNro ;
      private string aP5_MSGERROR ;
   }

   /// <summary>
   /// Cursor helper for the procedure: index 0 is the locked SELECT and index 1 the UPDATE, and
   /// executePrivate passes these indexes to pr_default.
   /// </summary>
   public class pract_actualizar_actividad__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new UpdateCursor(def[1])
      };
   }

   /// <summary>
   /// Static, so the definitions are built once on the first getCursors call and shared by all
   /// instances.
   /// </summary>
   private static CursorDef[] def;
   private void cursorDefinitions( )
   {
      if ( def == null )
      {
         Object[] prmP001Z2;
         prmP001Z2 = new Object[] {
         new Object[] {"@AV13ActEventId",SqlDbType.NVarChar,20,0}
         };
         Object[] prmP001Z3;
         prmP001Z3 = new Object[] {
         new Object[] {"@ActFch",SqlDbType.DateTime,8,0} ,
         new Object[] {"@ActHorIni",SqlDbType.DateTime,0,5} ,
         new Object[] {"@ActHorFin",SqlDbType.DateTime,0,5} ,
         new Object[] {"@ActNro",SqlDbType.Int,8,0}
         };
         // The UPDLOCK hint holds the selected rows for update until the transaction ends, and the
         // UPDATE matches rows by ActNro alone.
         def = new CursorDef[] {
             new CursorDef("P001Z2", "SELECT T1.[CActCod], T1.[ActEventId], T2.[CActFchIni], T1.[ActFch], T1.[ActHorIni], T1.[ActHorFin], T2.[CActFchRepr], T2.[CActFchFin], T1.[ActNro] FROM ([ACTACTI10] T1 WITH (UPDLOCK) INNER JOIN [ACMACTI10] T2 ON T2.[CActCod] = T1.[CActCod]) WHERE T1.[ActEventId] = @AV13ActEventId ORDER BY T1.[ActNro] ",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP001Z2,1, GxCacheFrequency.OFF ,true,false )
            ,new CursorDef("P001Z3", "UPDATE [ACTACTI10] SET [ActFch]=@ActFch, [ActHorIni]=@ActHorIni, [ActHorFin]=@ActHorFin  WHERE [ActNro] = @ActNro", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmP001Z3)
         };
      }
   }

   /// <summary>
   /// Copies one row of cursor 0 into the buffers: columns 1–9 map to slots 0–12, with a null flag
   /// after the event id, start, reprogram and end columns. CActCod is read as a 16-character
   /// string.
   /// </summary>
   public void getResults( int cursor ,
                           IFieldGetter rslt ,
                           Object[] buf )
   {
      switch ( cursor )
      {
            case 0 :
               ((string[]) buf[0])[0] = rslt.getString(1, 16);
               ((string[]) buf[1])[0] = rslt.getVarchar(2);
               ((bool[]) buf[2])[0] = rslt.wasNull(2);
               ((DateTime[]) buf[3])[0] = rslt.getGXDate(3);
               ((bool[]) buf[4])[0] = rslt.wasNull(3);
               ((DateTime[]) buf[5])[0] = rslt.getGXDate(4);
               ((DateTime[]) buf[6])[0] = rslt.getGXDateTime(5);
               ((DateTime[]) buf[7])[0] = rslt.getGXDateTime(6);
               ((DateTime[]) buf[8])[0] = rslt.getGXDate(7);
               ((bool[]) buf[9])[0] = rslt.wasNull(7);
               ((DateTime[]) buf[10])[0] = rslt.getGXDate(8);
               ((bool[]) buf[11])[0] = rslt.wasNull(8);
               ((int[]) buf[12])[0] = rslt.getInt(9);
               return;
      }
   }

   /// <summary>
   /// Binds parameters by position: cursor 0 takes the event id, and cursor 1 takes the date, start
   /// time, end time and ActNro in the order of the UPDATE's placeholders.
   /// </summary>
   public void setParameters( int cursor ,
                              IFieldSetter stmt ,
                              Object[] parms )
   {
      switch ( cursor )
      {
            case 0 :
               stmt.SetParameter(1, (string)parms[0]);
               return;
            case 1 :
               stmt.SetParameter(1, (DateTime)parms[0]);
               stmt.SetParameterDatetime(2, (DateTime)parms[1]);
               stmt.SetParameterDatetime(3, (DateTime)parms[2]);
               stmt.SetParameter(4, (int)parms[3]);
               return;
      }
   }

}

}
