/*
 * Runs the GISPCHelper functions and ExecuteSQLQueryTasque against databases that Amostra creates
 * with fresh names, using the sa/sa login. The checks cover PC detection and switching it off and
 * on, reading a path from a connection string, and building the session-context command with
 * quoting. They also cover splitting scripts on GO, the difference between test and execute modes,
 * server error text in the log, backups written to the sample's backup folder, and changes of
 * compatibility level.
 */
using System;
using System.IO;
using ActualizadorGisInterop;
using GWCommonNET;
using Xunit;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// A camada de dados e a biblioteca interop contra o SQL Server substituto.
    /// </summary>
    public class DadosTests
    {
        [Fact]
        public void CheckIfIsPCEModoPCLigadoEDesligado()
        {
            string normal = Amostra.NovaCarteira("12.0.0.0", false);
            string pc = Amostra.NovaCarteira("12.0.0.0", true);

            Assert.False(GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, Amostra.Servidor, normal, "sa", "sa"));
            Assert.True(GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, Amostra.Servidor, pc, "sa", "sa"));

            // DPC guarda e apaga as vistas PC; PC volta a criá-las.
            GISPCHelper.DPC(HardCodedInfo.CS, "", "SQLOLEDB", Amostra.Servidor, pc, "sa", "sa", "");
            Assert.False(GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, Amostra.Servidor, pc, "sa", "sa"));
            GISPCHelper.PC(HardCodedInfo.CS, "", "SQLOLEDB", Amostra.Servidor, pc, "sa", "sa", "");
            Assert.True(GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, Amostra.Servidor, pc, "sa", "sa"));
            // After PC rebuilds the views, SYS_PC_VIEWS holds no rows.
            Assert.Equal(0, Convert.ToInt32(Amostra.Escalar(pc, "SELECT COUNT(*) FROM SYS_PC_VIEWS")));

            // The path is the Data Source value; the Version part is dropped.
            Assert.Equal("/dados/GISPC.DAT", GISPCHelper.GetDBLitePath(HardCodedInfo.CS, "Data Source=/dados/GISPC.DAT;Version=3"));
            string comando;
            GISPCHelper.GetCarteiraKeyCommand(HardCodedInfo.CS, "O'Neil", Amostra.Servidor, pc, out comando);
            // The single quote in O'Neil is doubled inside the N'' literal.
            Assert.Equal("EXEC sys.sp_set_session_context @key = N'IdCliente', @value = N'O''Neil'", comando);
        }

        [Fact]
        public void ExecuteSQLQueryTasqueCorreLoteALoteSoAExecutar()
        {
            string bd = Amostra.NovaBaseDados();
            // A line holding only GO splits the script into two batches.
            string script = "CREATE TABLE T (x INT)" + Environment.NewLine + "GO" + Environment.NewLine
                + "INSERT INTO T (x) VALUES (1)" + Environment.NewLine + "PRINT 'inserido'";
            ExecuteSQLQueryTasque tasque = new ExecuteSQLQueryTasque(script, Amostra.Ligacao(bd), "dois lotes");

            Assert.Equal(TasqueResultEnum.Sucesso, tasque.Executar(null, TasqueExecutionModeEnum.Testar));
            // Testar reports success but does not create the table.
            Assert.Equal(0, Convert.ToInt32(Amostra.Escalar(bd, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'T'")));

            Assert.Equal(TasqueResultEnum.Sucesso, tasque.Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(1, Convert.ToInt32(Amostra.Escalar(bd, "SELECT SUM(x) FROM T")));
            // The log holds the PRINT output followed by a newline.
            Assert.Equal("inserido" + Environment.NewLine, tasque.ExecutionResultInfo.Log);
        }

        [Fact]
        public void ExecuteSQLQueryTasqueFalhaComAMensagemDoServidor()
        {
            string bd = Amostra.NovaBaseDados();
            ExecuteSQLQueryTasque errada = new ExecuteSQLQueryTasque("INSERT INTO NaoExiste (x) VALUES (1)", Amostra.Ligacao(bd), "errada");
            Assert.Equal(TasqueResultEnum.Falhou, errada.Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Contains("Invalid object name 'NaoExiste'", errada.ExecutionResultInfo.Log);

            // Sem servidor nem o teste passa.
            ExecuteSQLQueryTasque semBD = new ExecuteSQLQueryTasque("SELECT 1", new SqlConnInfo("127.0.0.1,1", bd, "sa", "sa"), "sem servidor");
            // Port 1 on loopback has no listener, so the connection fails and even Testar returns
            // Falhou.
            Assert.Equal(TasqueResultEnum.Falhou, semBD.Executar(null, TasqueExecutionModeEnum.Testar));
        }

        [Fact]
        public void BackupECompatibilidadeFicamFeitosNoServidor()
        {
            string bd = Amostra.NovaBaseDados("CREATE TABLE T (x INT)");
            // The relative file name ends up in the sample's sql/Backup folder, which is where
            // Amostra.FicheiroBackup looks.
            string ficheiro = "UPG_" + bd + ".BAK";
            new ExecuteSQLQueryTasque(string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}'", bd, ficheiro), Amostra.Ligacao(bd), "backup")
                .Executar(null, TasqueExecutionModeEnum.Executar);
            Assert.True(File.Exists(Amostra.FicheiroBackup(ficheiro)));

            string nivel = "SELECT compatibility_level FROM sys.databases WHERE name = '" + bd + "'";
            // A new database starts at level 150. ALTER DATABASE and sp_dbcmptlevel then each
            // change it, and each change is read back.
            Assert.Equal(150, Convert.ToInt32(Amostra.Escalar(bd, nivel)));
            Assert.Equal(TasqueResultEnum.Sucesso, new ExecuteSQLQueryTasque(string.Format("ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = 110", bd), Amostra.Ligacao(bd), "")
                .Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(110, Convert.ToInt32(Amostra.Escalar(bd, nivel)));
            Assert.Equal(TasqueResultEnum.Sucesso, new ExecuteSQLQueryTasque(string.Format("EXEC dbo.sp_dbcmptlevel @dbname=N'{0}', @new_cmptlevel=100 ", bd), Amostra.Ligacao(bd), "")
                .Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(100, Convert.ToInt32(Amostra.Escalar(bd, nivel)));
        }
    }
}
