/*
 * Lists the property keys for an update run, grouped by blank lines into database login, folder
 * paths, service login and portfolios, versions, file lists, offline install, FE database and
 * client settings.
 */
using System.Windows.Forms;

namespace ActualizadorGis
{
    /// <summary>
    /// No member has an explicit value, so each is numbered from 0 in declaration order. Inserting
    /// or moving a member renumbers every later one, which changes what any stored numeric value
    /// maps to.
    /// </summary>
    public enum ExecucaoInfoPropertyEnum
    {
        Servidor,
        BDPrincipal,
        UtilizadorBD,
        PassUtilBD,

        CaminhoGW,
        CaminhoActualizadores,
        CaminhoUpdateBIN,
        CaminhoUpdateBinOLD,
        CaminhoInstalGis,
        CaminhoRPTs,
        CaminhoRPTsOld,
        CaminhoMSIs,

        UtilizadorCOM,
        PasswUtilizadCOM,
        Carteiras,

        VersaoBD,
        ModoFechoAnual,

        VersaoAInstalar,
        VersaoAInstalarEmVersaoGIS,

        ListaScriptsBD,
        ListaZipsRpts,
        ListaZipsPermissoes,
        ListaZipsManuais,

        InstalacaoOffline,
        InstalacaoOfflineBasePath,
        FEPath,

        FEBDServer,
        FEBDName,
        FEBDUser,
        FEBDUserPW,
        FEBDPodeCorrerTask,

        IdCliente,
        PastaImagensServidor,
        PastaImagensPadraoRelativoComputadorLocal,
        FazBackup,
        ConnectionNSP,
        Codigo,
        Password,
        ServidorCOMGISParam,
        ServidorCOMRunOrders,
        ServidorCOMI2SSRV
    }

}
