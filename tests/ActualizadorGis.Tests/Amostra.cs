using System;
using System.IO;
using GWCommonNET;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// A instalação de exemplo que o run.sh prepara (stubs/amostra/preparar.sh), com o SQL Server
    /// substituto indicado na configuração dos testes, e bases de dados novas para cada teste.
    /// </summary>
    public static class Amostra
    {
        public static string Pasta
        {
            get { return Environment.GetEnvironmentVariable("ACTGIS_AMOSTRA"); }
        }

        public static string Servidor
        {
            get { return HardCodedInfo.Definicao("Servidor", ""); }
        }

        public static SqlConnInfo Ligacao(string bd)
        {
            SqlConnInfo connInfo = new SqlConnInfo(Servidor, bd, "sa", "sa");
            connInfo.Pooling = false;
            return connInfo;
        }

        public static object Escalar(string bd, string sql)
        {
            using (SqlDA dal = new SqlDA(Ligacao(bd), "teste"))
            {
                return dal.ExecuteScalar(new SqlQueryInfo(sql, "teste"), null);
            }
        }

        /// <summary>
        /// Cria uma base de dados com um nome novo, corre nela os comandos e devolve o nome.
        /// </summary>
        public static string NovaBaseDados(params string[] comandos)
        {
            string nome = "T_" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
            using (SqlDA dal = new SqlDA(Ligacao("master"), "teste"))
            {
                dal.ExecuteNonQuery(new SqlQueryInfo("CREATE DATABASE [" + nome + "]", "teste"));
            }
            using (SqlDA dal = new SqlDA(Ligacao(nome), "teste"))
            {
                foreach (string comando in comandos)
                {
                    dal.ExecuteNonQuery(new SqlQueryInfo(comando, "teste"));
                }
            }
            return nome;
        }

        /// <summary>
        /// Uma carteira na versão dada, com a tabela que os scripts da amostra alteram; PC se pedido.
        /// </summary>
        public static string NovaCarteira(string versao, bool pc)
        {
            string bd = NovaBaseDados("CREATE TABLE SYS_CFG (versao NVARCHAR(20) NOT NULL)", "INSERT INTO SYS_CFG (versao) VALUES ('" + versao + "')",
                "CREATE TABLE APOLICES (numero INT NOT NULL PRIMARY KEY, tomador NVARCHAR(100) NOT NULL)");
            if (pc)
            {
                using (SqlDA dal = new SqlDA(Ligacao(bd), "teste"))
                {
                    dal.ExecuteNonQuery(new SqlQueryInfo("CREATE VIEW TOMADOR AS SELECT tomador AS nome FROM APOLICES", "teste"));
                }
            }
            return bd;
        }

        public static string FicheiroBackup(string nome)
        {
            return Path.Combine(Pasta, "sql", "Backup", nome);
        }
    }
}
