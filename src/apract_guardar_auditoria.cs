/*
 * Writes one audit row into AUDACTI10 from five strings: a user code, a user name, a program name,
 * a program description and a free text. execute copies the arguments into fields, initialize
 * builds the DataStoreProvider over the helper class below, and executePrivate runs its one
 * cursor, an INSERT, then closes it, marks the table as updated and calls cleanup, which commits.
 * The helper defines the statement once per process and binds the five values by position.
 */
using System;
using System.Data;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
namespace GeneXus.Programs {
   public class apract_guardar_auditoria : GXProcedure
   {
      public apract_guardar_auditoria( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      /// <summary>
      /// The arguments must be stored before executePrivate runs, because it builds the parameter
      /// array from these fields, and initialize must run before executePrivate because it creates
      /// pr_default.
      /// </summary>
      public void execute( string aP0_AActUsu ,
                           string aP1_AActUsuNom ,
                           string aP2_AActPgmNom ,
                           string aP3_AActPgmDes ,
                           string aP4_AActDes )
      {
         this.AV2AActUsu = aP0_AActUsu;
         this.AV3AActUsuNom = aP1_AActUsuNom;
         this.AV4AActPgmNom = aP2_AActPgmNom;
         this.AV5AActPgmDes = aP3_AActPgmDes;
         this.AV6AActDes = aP4_AActDes;
         initialize();
         executePrivate();
      }

      void executePrivate( )
      {
         /*
            INSERT RECORD ON TABLE AUDACTI10

         */
         /* Using cursor P001X2 */
         pr_default.execute(0, new Object[] {AV2AActUsu, AV3AActUsuNom, AV4AActPgmNom, AV5AActPgmDes, AV6AActDes});
         pr_default.close(0);
         dsDefault.SmartCacheProvider.SetUpdated("AUDACTI10");
         cleanup();
      }

      public override void cleanup( )
      {
         // The insert is committed here, before execute returns, so the caller does not have to
         // commit it.
         context.CommitDataStores("pract_guardar_auditoria",pr_default);
         // The constructor sets IsMain to false, so the connections stay open for the caller's
         // later work.
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      public override void initialize( )
      {
         // Cursor 0 is an INSERT that returns no row, so its buffer array is empty.
         pr_default = new DataStoreProvider(context, new apract_guardar_auditoria__default(),
            new Object[][] {
                new Object[] {
               }
            }
         );
         context.Gx_err = 0;
      }

      private string AV2AActUsu ;
      private string AV3AActUsuNom ;
      private string AV4AActPgmNom ;
      private string AV5AActPgmDes ;
      private string AV6AActDes ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
   }

   public class apract_guardar_auditoria__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new UpdateCursor(def[0])
      };
   }

   /// <summary>
   /// Static and filled only while null, so the definition is built once and shared by every
   /// instance.
   /// </summary>
   private static CursorDef[] def;
   private void cursorDefinitions( )
   {
      if ( def == null )
      {
         Object[] prmP001X2;
         // Each entry gives the parameter name used in the SQL, its type and its length;
         // setParameters binds them by position, 1 to 5.
         prmP001X2 = new Object[] {
         new Object[] {"@AActUsu",SqlDbType.NVarChar,20,0} ,
         new Object[] {"@AActUsuNom",SqlDbType.NVarChar,100,0} ,
         new Object[] {"@AActPgmNom",SqlDbType.NVarChar,100,0} ,
         new Object[] {"@AActPgmDes",SqlDbType.NVarChar,200,0} ,
         new Object[] {"@AActDes",SqlDbType.NVarChar,1000,0}
         };
         def = new CursorDef[] {
             new CursorDef("P001X2", "INSERT INTO [AUDACTI10]([AActUsu], [AActUsuNom], [AActPgmNom], [AActPgmDes], [AActDes]) VALUES(@AActUsu, @AActUsuNom, @AActPgmNom, @AActPgmDes, @AActDes)", GxErrorMask.GX_NOMASK,prmP001X2)
         };
      }
   }

   /// <summary>
   /// Empty because the one cursor is an UpdateCursor, which returns no rows to read.
   /// </summary>
   public void getResults( int cursor ,
                           IFieldGetter rslt ,
                           Object[] buf )
   {
   }

   public void setParameters( int cursor ,
                              IFieldSetter stmt ,
                              Object[] parms )
   {
      switch ( cursor )
      {
            case 0 :
               stmt.SetParameter(1, (string)parms[0]);
               stmt.SetParameter(2, (string)parms[1]);
               stmt.SetParameter(3, (string)parms[2]);
               stmt.SetParameter(4, (string)parms[3]);
               stmt.SetParameter(5, (string)parms[4]);
               return;
      }
   }

}

}
