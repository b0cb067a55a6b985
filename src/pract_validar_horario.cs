/*
 * Decides whether a user may hold a time slot on a date. It returns code 1 and a Spanish message
 * if the start is not before the end, or if another activity of the same user on that date
 * overlaps. Otherwise it returns code 0 and an empty message. execute copies the arguments into
 * fields, initialize binds two one-row DateTime arrays to the provider, and executePrivate walks
 * the query rows through those arrays, stopping at the first overlap. Only the time of day of the
 * start and end takes part in the comparisons; the date argument alone selects the rows.
 */
using System;
using System.Data;
using GeneXus.Application;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Utils;
namespace GeneXus.Programs {
   public class pract_validar_horario : GXProcedure
   {
      public pract_validar_horario( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      /// <summary>
      /// The outputs start as "" and 0, which mean the slot is accepted; only executePrivate
      /// changes them.
      /// </summary>
      public void execute( string aP0_ActEventId ,
                           DateTime aP1_FECHA ,
                           DateTime aP2_HORA_INI ,
                           DateTime aP3_HORA_FIN ,
                           string aP4_ActRegUseCod ,
                           out string aP5_MSGERROR ,
                           out short aP6_CODERROR )
      {
         this.AV8ActEventId = aP0_ActEventId;
         this.AV9FECHA = aP1_FECHA;
         this.AV10HORA_INI = aP2_HORA_INI;
         this.AV11HORA_FIN = aP3_HORA_FIN;
         this.AV12ActRegUseCod = aP4_ActRegUseCod;
         this.AV13MSGERROR = "" ;
         this.AV14CODERROR = 0 ;
         initialize();
         executePrivate();
         aP5_MSGERROR=this.AV13MSGERROR;
         aP6_CODERROR=this.AV14CODERROR;
      }

      void executePrivate( )
      {
         // Equal times fail too, so 10:30 to 10:30 gives code 1, and a slot running past midnight,
         // such as 23:00 to 01:00, is refused here.
         if ( AV10HORA_INI.TimeOfDay >= AV11HORA_FIN.TimeOfDay )
         {
            AV14CODERROR = 1;
            AV13MSGERROR = "La hora de inicio debe ser menor que la hora de fin";
         }
         else
         {
            /* Using cursor P001Y2 */
            pr_default.execute(0, new Object[] {AV12ActRegUseCod, AV9FECHA, AV8ActEventId});
            // The provider reports status 101 once no row remains; on each pass the current row
            // sits in the P001Y2 arrays that getResults fills.
            while ( (pr_default.getStatus(0) != 101) )
            {
               A39ActHorIni = P001Y2_A39ActHorIni[0];
               A40ActHorFin = P001Y2_A40ActHorFin[0];
               // Two ranges overlap when each starts before the other ends. For 10:30 to 11:30
               // against 11:00 to 12:00, both 10:30 < 12:00 and 11:00 < 11:30 hold, so it is a
               // clash. For 09:00 to 11:00 against 11:00 to 12:00, the test 11:00 < 11:00 fails,
               // so slots that only touch are allowed.
               if ( ( AV10HORA_INI.TimeOfDay < A40ActHorFin.TimeOfDay ) && ( A39ActHorIni.TimeOfDay < AV11HORA_FIN.TimeOfDay ) )
               {
                  AV14CODERROR = 1;
                  AV13MSGERROR = "El horario se cruza con otra actividad desde " + StringUtil.Trim( context.localUtil.TToC( A39ActHorIni, 0, 5, 0, 3, "/", ":", " ")) + " hasta " + StringUtil.Trim( context.localUtil.TToC( A40ActHorFin, 0, 5, 0, 3, "/", ":", " "));
                  // Only the first clash in ActNro order is reported; close still runs after the
                  // loop.
                  break;
               }
               pr_default.readNext(0);
            }
            pr_default.close(0);
         }
         cleanup();
      }

      public override void cleanup( )
      {
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      public override void initialize( )
      {
         // These one-element arrays are the row buffers: the provider receives them in this order,
         // and getResults writes column 1 into the first and column 2 into the second.
         P001Y2_A39ActHorIni = new DateTime[] {DateTime.MinValue} ;
         P001Y2_A40ActHorFin = new DateTime[] {DateTime.MinValue} ;
         A39ActHorIni = DateTime.MinValue;
         A40ActHorFin = DateTime.MinValue;
         pr_default = new DataStoreProvider(context, new pract_validar_horario__default(),
            new Object[][] {
                new Object[] {
               P001Y2_A39ActHorIni, P001Y2_A40ActHorFin
               }
            }
         );
         context.Gx_err = 0;
      }

      private short AV14CODERROR ;
      private string AV8ActEventId ;
      private string AV12ActRegUseCod ;
      private string AV13MSGERROR ;
      private DateTime AV9FECHA ;
      private DateTime AV10HORA_INI ;
      private DateTime AV11HORA_FIN ;
      private DateTime A39ActHorIni ;
      private DateTime A40ActHorFin ;
      private IDataStoreProvider pr_default ;
      private DateTime[] P001Y2_A39ActHorIni ;
      private DateTime[] P001Y2_A40ActHorFin ;
   }

   public class pract_validar_horario__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
      };
   }

   private static CursorDef[] def;
   private void cursorDefinitions( )
   {
      if ( def == null )
      {
         Object[] prmP001Y2;
         prmP001Y2 = new Object[] {
         new Object[] {"@AV12ActRegUseCod",SqlDbType.NVarChar,20,0} ,
         new Object[] {"@AV9FECHA",SqlDbType.DateTime,8,0} ,
         new Object[] {"@AV8ActEventId",SqlDbType.NVarChar,20,0}
         };
         def = new CursorDef[] {
             new CursorDef("P001Y2", "SELECT [ActHorIni], [ActHorFin] FROM [ACTACTI10] WHERE ([ActRegUseCod] = @AV12ActRegUseCod and [ActFch] = @AV9FECHA) AND ([ActEventId] <> @AV8ActEventId) ORDER BY [ActNro] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP001Y2,100, GxCacheFrequency.OFF ,false,false )
         };
      }
   }

   public void getResults( int cursor ,
                           IFieldGetter rslt ,
                           Object[] buf )
   {
      switch ( cursor )
      {
            case 0 :
               ((DateTime[]) buf[0])[0] = rslt.getGXDateTime(1);
               ((DateTime[]) buf[1])[0] = rslt.getGXDateTime(2);
               return;
      }
   }

   public void setParameters( int cursor ,
                              IFieldSetter stmt ,
                              Object[] parms )
   {
      switch ( cursor )
      {
            case 0 :
               // Positions follow the array built in executePrivate (user code, date, event id),
               // matching the three names in prmP001Y2.
               stmt.SetParameter(1, (string)parms[0]);
               stmt.SetParameter(2, (DateTime)parms[1]);
               stmt.SetParameter(3, (string)parms[2]);
               return;
      }
   }

}

}
