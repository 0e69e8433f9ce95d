using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GWCommonNET;
using System.IO;
using System.ServiceProcess;
using CommonNET;

namespace ActualizadorGis {
    /// <summary>
    /// Classe que gere todas as operações de actualização tendo em conta qual a versão do ActualizadorGIS, o servidor e outras caraterísticas
    /// </summary>
    public class GestorTarefas {
        #region Private Fields
        private InstalacaoInfo _instInfo;
        private TasqueListGenerica listaTarefas;
        private List<AvisoTask> _lstAvisos;

        private List<ComponentesZip> listaVersoesOnline;
        private List<ComponentesZip> listaRptsOnline;
        private List<ScriptBD> listaScriptsOnLine;
        private List<ComponentesZip> listaActPermissoesOnLine;
        private List<ComponentesZip> listaManuaisOnline;
        private ExecucaoInfo execInfo;

        private Logger loggFicheiro;
        #endregion

        #region Public Fields
        /// <summary>
        /// As informações de instalação deste servidor
        /// </summary>
        public InstalacaoInfo InstInfo {
            get { return _instInfo; }
        }

        /// <summary>
        /// Lista de versões Online (presentes no servidor de actualizações), que podem ser instaladas a partir da versão encontrada no servidor
        /// </summary>
        public List<ComponentesZip> ListaVersoesOnline {
            get { return listaVersoesOnline; }
        }
        /// <summary>
        /// Lista de Relatórios (.rpt) Online (presentes no servidor de actualizações)
        /// </summary>
        public List<ComponentesZip> ListaRptsOnline {
            get { return listaRptsOnline; }
        }
        /// <summary>
        /// Lista de Scripts para actualizar as bases de dados Online (presentes no servidor de actualizações)
        /// </summary>
        public List<ScriptBD> ListaScriptsOnLine {
            get { return listaScriptsOnLine; }
        }
        /// <summary>
        /// Lista de Actualizações de Permissões disponíveis Online (presentes no servidor de actualizações)
        /// </summary>
        public List<ComponentesZip> ListaActPermissoesOnLine {
            get { return listaActPermissoesOnLine; }
        }
        /// <summary>
        /// Lista de Actualizações de Manuais disponíveis Online (presentes no servidor de actualizações)
        /// </summary>
        public List<ComponentesZip> ListaActManuaisOnLine {
            get { return listaManuaisOnline; }
        }

        /// <summary>
        /// O objecto que guarda as informações da actualização que vai ser executada (preenchido depois de já se ter escolhido uma Versão para actualizar)
        /// E de onde se retiram as informações das tarefas
        /// </summary>
        public ExecucaoInfo ExecInfo {
            get { return execInfo; }
        }
        /// <summary>
        /// O objecto que guarda toda a lógica de tarefas que vai ser executada (preenchido depois de já se ter escolhido uma Versão para actualizar)
        /// Esta lista serve depois para Executar a partir do painel do meio, mostrando o progresso da execução
        /// </summary>
        public TasqueListGenerica ListaTarefas {
            get { return listaTarefas; }
        }
        #endregion

        #region Constructors
        public GestorTarefas(InstalacaoInfo instInfo) {
            _instInfo = instInfo;

            listaVersoesOnline = new List<ComponentesZip>();
            listaRptsOnline = new List<ComponentesZip>();
            listaScriptsOnLine = new List<ScriptBD>();
            listaActPermissoesOnLine = new List<ComponentesZip>();
            listaManuaisOnline = new List<ComponentesZip>();

            _lstAvisos = new List<AvisoTask>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Método que carrega as listas das versões, Scripts de BD e relatórios disponivéis Online (no servidor de actualizações)
        /// </summary>
        public void CarregaVersoesEScriptsDisponiveisOnline() {
            #region Scripts de BD
            //Limpar lista de scripts OnLine
            listaScriptsOnLine.Clear();
            // Annual scripts must be read before regular ones, because the lowest annual origin
            // found here decides which regular scripts are kept.
            if (_instInfo.ModoFechoAnual) {// Aplicação em Modo de Fecho Anual
                //Vais buscar primeiro os anuais
                var lstAnuaisArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeScriptsAnuais, "\r", "\n");
                // Stays null when no annual script fits. The regular-script loop below then
                // accepts every regular script at or above the database version.
                VersaoGIS versaoOrigemMinimaAnual = null;
                foreach (var scripNameAnual in lstAnuaisArray) {//Para cada Scripts names
                    var scrptAnual = new ScriptBD(scripNameAnual, true); //Cria ScriptBD
                    //Se o script anual é igual ou superior à versão da BD, então vai ser uma opção a mostrar
                    if (scrptAnual.VersaoOrigem.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoBD, false) && scrptAnual.VersaoOrigem.CompareTo(_instInfo.VersaoBD) >= 0) {
                        listaScriptsOnLine.Add(scrptAnual);
                        if (versaoOrigemMinimaAnual == null || scrptAnual.VersaoOrigem.CompareTo(versaoOrigemMinimaAnual) < 0) {
                            versaoOrigemMinimaAnual = scrptAnual.VersaoOrigem; //Guardar a versão mais baixa dos scripts anuais (será a partir dela que vão começar os scripts maior ou iguais
                        }
                        
                    }
                }
                //Depois 'normais' (por causa da possibilidade de dever ser maior)
                var lstScriptsArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeScripts, "\r", "\n");
                foreach (var s in lstScriptsArray) {
                    var script = new ScriptBD(s, false);
                    //Se a orgim é superior ou iguala a BD
                    if(script.VersaoOrigem.CompareTo(_instInfo.VersaoBD) >= 0) {
                        //Se lista de Scripts Anuais está vazia ou (não está vazia mas a versão do script é menor que a menor dos scripts anuais?)
                        if (versaoOrigemMinimaAnual == null || (versaoOrigemMinimaAnual != null && script.VersaoOrigem.CompareTo(versaoOrigemMinimaAnual) < 0)) {
                            listaScriptsOnLine.Add(script);
                        }
                    }                    
                }
            }
            else {// Aplicação em Modo Normal (Sem ser de Fecho anual)
                //Vais buscar os normais
                var lstScriptsArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeScripts, "\r", "\n");
                foreach (var s in lstScriptsArray) {
                    var script = new ScriptBD(s, false);
                    // In normal mode a script must share the database's major/minor and start at
                    // or above the database version, so an upgrade never crosses a release line.
                    if(script.VersaoOrigem.MajorMinorIsEqualTo(_instInfo.VersaoBD) && script.VersaoOrigem.CompareTo(_instInfo.VersaoBD) >= 0) {
                        listaScriptsOnLine.Add(script);
                    }                    
                }
            }
            //Ordena pela versão de destino do script
            if (listaScriptsOnLine.Count > 0) listaScriptsOnLine.Sort((p1, p2) => p1.VersaoDestino.CompareTo(p2.VersaoDestino));
            #endregion

            #region Versões, Relatórios (rpt), Actualização de Permissões dos Utillizadores GIS (PERM__), e Actualização de Manuais
            listaVersoesOnline.Clear();
            var lstVersoesArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeVersoes, "\r", "\n");
            foreach (var s in lstVersoesArray) {
                var versao = new ComponentesZip(s);
                // Versions are filtered after the scripts are loaded, because the annual-close
                // check looks at listaScriptsOnLine.
                if (VersaoPodeSerInstalada(versao.Versao)) {
                    if (!_instInfo.ModoFechoAnual 
                        || (_instInfo.ModoFechoAnual && PodeInstalarParaVersaoModoFechoAnual(versao)))
                    {
                        listaVersoesOnline.Add(versao);
                    }
                }
            }
            //Ordena de forma a apanhar a mais recente
            if (listaVersoesOnline.Count > 0) listaVersoesOnline.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));

            //Relatórios
            listaRptsOnline.Clear();
            var lstRptsArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeRpts, "\r", "\n");
            foreach (var r in lstRptsArray) {
                var versao = new ComponentesZip(r);
                //Se o RPT for da mesma versão da aplicação na máquina e superior a esta
                if ((_instInfo.ModoFechoAnual ? versao.Versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoGWApp, false) 
                                             : versao.Versao.MajorMinorIsEqualTo(_instInfo.VersaoGWApp)) 
                    && versao.Versao.CompareTo(_instInfo.VersaoGWApp) >= 0) 
                {
                    listaRptsOnline.Add(versao);
                }
            }
            //Ordena de forma a apanhar a mais recente
            if (listaRptsOnline.Count > 0) listaRptsOnline.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));

            //Actualizações de Permissões Utili_Perfis_GIS
            listaActPermissoesOnLine.Clear();
            var lstActPermissoesArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeActPermissoes, "\r", "\n");
            foreach (var a in lstActPermissoesArray) {
                var actPermissao = new ComponentesZip(a);
                //Se a actualização é superior à versão da BD actualizar
                if(actPermissao.Versao.CompareTo(_instInfo.VersaoBD) > 0) {
                    listaActPermissoesOnLine.Add(actPermissao);
                }
            }
            //Ordena de forma a apanhar a mais recente
            if (listaActPermissoesOnLine.Count > 0) listaActPermissoesOnLine.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));

            //Actualizações de Manuais
            listaManuaisOnline.Clear();
            var lstActManuaisArray = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeManuais, "\r", "\n");
            foreach (var m in lstActManuaisArray) {
                var actManual = new ComponentesZip(m);
                //Se a actualização de manuais é igual ou superior à versão da aplicação
                if(actManual.Versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoGWApp, true)) {
                    listaManuaisOnline.Add(actManual);
                }
            }
            //Ordena de forma a apanhar a mais recente
            if (listaManuaisOnline.Count > 0) listaManuaisOnline.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));
            #endregion
        }
        /// <summary>
        /// Verifica se uma dada versão (geralmente do ComponenteZip online agora em questão) pode ser instalada, apenas quando a Aplicação está a ser executada em Modo de Fecho Anual
        /// </summary>
        /// <param name="versaoOnLine">Versão a confirmar</param>
        /// <returns>Se pode ser instalada a versão passada por parâmetro</returns>
        private bool PodeInstalarParaVersaoModoFechoAnual(ComponentesZip versaoOnLine) {
            // Returns false outside annual-close mode. The caller only reaches this method in that
            // mode.
            if (!_instInfo.ModoFechoAnual) return false; //Este método apenas é para instalação em Modo de Fecho Anual
            else {
                if (listaScriptsOnLine.Count == 0) { //Se a lista de Scripts estiver vazia, terá de ser a versão da BD
                    // With no scripts, the database version itself caps which program versions can
                    // be offered.
                    return _instInfo.VersaoBD.MajorMinorIsGreaterOrEqualTo(versaoOnLine.Versao, true);
                }
                else {//Se a lista não estiver vazia, terá de ser a versão do destino do último Script na lista
                    // Relies on the ascending sort by destination, so the last item holds the
                    // highest destination the scripts can reach.
                    return listaScriptsOnLine[listaScriptsOnLine.Count - 1].VersaoDestino.MajorMinorIsGreaterOrEqualTo(versaoOnLine.Versao, true);
                }
            }
        }

        /// <summary>
        /// Procura na Pasta de actualização, pela versão mais recente para poder ser actualizada
        /// </summary>
        /// <param name="pasta">Pasta a ver</param>
        /// <returns>A versão mais recente na pasta. 
        /// Null em caso de a pasta estar vazia ou não existir BIN*.zip na pasta</returns>
        public ComponentesZip ObterVersaoNaPasta(string pasta) {
            ComponentesZip bestMatch = null; //Setup null para ser escolhida a primeira
            var dir = new DirectoryInfo(pasta);
            // Only files named BIN*.ZIP count as installable versions. Files whose name fails to
            // yield a version are skipped silently.
            foreach (FileInfo fi in dir.GetFiles("BIN*.ZIP"))//Ver só os binários
            {
                try {
                    var versao = new ComponentesZip(fi.Name, pasta);
                    // A strict comparison means that, when two files have equal versions, the
                    // first one found is kept.
                    if (bestMatch == null || (bestMatch.Versao.CompareTo(versao.Versao)) < 0)
                        bestMatch = versao;
                }
                catch (Exception) {}
            }
            // Null when the folder has no BIN*.ZIP whose name parses as a version.
            return bestMatch;
        }
        /// <summary>
        /// Se uma dada versão pode ser instalada ou actualizada
        /// </summary>
        /// <param name="versao"></param>
        /// <returns></returns>
        public bool VersaoPodeSerInstalada(VersaoGIS versao) {
            // Annual-close mode allows the same or a later major/minor line. Normal mode requires
            // the same line. In both modes the version may not be older than the database.
            return (_instInfo.ModoFechoAnual ? versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoBD, false) : versao.MajorMinorIsEqualTo(_instInfo.VersaoBD))
                    && (versao.CompareTo(_instInfo.VersaoBD) >= 0);
        }
        /// <summary>
        /// Prepara os dados de Actualização a serem executados, com informações Online (quer binários quer relatórios Online)
        /// </summary>
        /// <param name="versaoEscolhida">Versão escolhida pelo utilizador dentro das opções Online</param>
        public void PreparaExecutionInfoOnLine(ComponentesZip versaoEscolhida) {
            // The false argument marks this execution as online, with no local folder.
            execInfo = new ExecucaoInfo(_instInfo, false);
            execInfo.VersaoAInstalar = versaoEscolhida;
            foreach (var rpt in listaRptsOnline) {//Meter as RPTs iguais ou menores que a versão escolhida em questão
                // Only packages up to the chosen version are included, so nothing newer than the
                // target is applied. The lists are already sorted, so the order is carried over.
                if (rpt.Versao.CompareTo(versaoEscolhida.Versao) <= 0) {
                    execInfo.ListaZipsRpts.Add(rpt);
                }
            }
            // Scripts are filtered by destination, not origin, so no script takes the database
            // past the chosen version.
            foreach (var scriptBD in listaScriptsOnLine) {//Adicionar todos os scripts de BD online cujo destino é igual ou inferior à versão escolhida
                if (scriptBD.VersaoDestino.CompareTo(versaoEscolhida.Versao) <= 0) {
                    execInfo.ListaScriptsBD.Add(scriptBD);
                }
            }
            foreach (var actPermissao in listaActPermissoesOnLine) {
                if(actPermissao.Versao.CompareTo(versaoEscolhida.Versao) <= 0) {
                    execInfo.ListaZipsPermissoes.Add(actPermissao);
                }
            }
            foreach (var actManuais in listaManuaisOnline) {
                // Repeats the application-version check from the load step and adds the upper
                // bound of the chosen version.
                if (actManuais.Versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoGWApp, true) && actManuais.Versao.CompareTo(versaoEscolhida.Versao) <= 0) {
                    execInfo.ListaZipsManuais.Add(actManuais);
                }
            }
            criarListaDeTarefas();
        }
        /// <summary>
        /// Prepara os dados de Actualização a serem executados, com informações Offline (de uma pasta)
        /// </summary>
        /// <param name="pastaEscolhida">Pasta escolhida pelo utilizador para ser a pasta de update</param>
        public void PreparaExecutionInfoOffLine(string pastaEscolhida) {
            var dir = new DirectoryInfo(pastaEscolhida);
            execInfo = new ExecucaoInfo(_instInfo, true, pastaEscolhida);
            // The newest BIN*.ZIP in the folder becomes the target, and the report, script,
            // permissions and manual filters below all compare against it.
            execInfo.VersaoAInstalar = ObterVersaoNaPasta(pastaEscolhida);

            #region Versões, Relatórios (rpt), Actualização de Permissões dos Utillizadores GIS (PERM__), e Actualização de Manuais
            foreach (FileInfo fi in dir.GetFiles("RPT*.ZIP"))//Ver só os relatórios
            {
                try {
                    var zip = new ComponentesZip(fi.Name, pastaEscolhida);
                    //Se o RPT for da mesma versão da aplicação na máquina e superior a esta + igual ou inferior à versão a actualizar
                    if ((_instInfo.ModoFechoAnual ? zip.Versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoGWApp, false) 
                                                 : zip.Versao.MajorMinorIsEqualTo(_instInfo.VersaoGWApp)) 
                        && zip.Versao.CompareTo(_instInfo.VersaoGWApp) >= 0 && zip.Versao.CompareTo(execInfo.VersaoAInstalar.Versao) <= 0) 
                    {
                        execInfo.ListaZipsRpts.Add(zip);
                    }                    
                }
                catch (Exception) {}
            }
            //Tem que se ordenar para fazer a sequência certa de uso!
            if (execInfo.ListaZipsRpts.Count > 0) execInfo.ListaZipsRpts.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));


            // Any zip with a double underscore is read as a script. Names that fail to parse throw
            // and are skipped.
            foreach (FileInfo fi in dir.GetFiles("*__*.ZIP"))//Ver só os scripts
            {
                try {
                    var script = new ScriptBD(fi.Name, pastaEscolhida);
                    //Se o script na pasta é apropriado, isto é, se a versão de origem é igual ou superior à versão da BD a actualizar
                    // e a versão de destino é igual ou inferior à versão a actualizar
                    if (script.VersaoOrigem.CompareTo(_instInfo.VersaoBD) >= 0
                        && script.VersaoDestino.CompareTo(execInfo.VersaoAInstalar.Versao) <= 0) {
                        execInfo.ListaScriptsBD.Add(script);
                    }
                }
                catch (Exception) {}
            }
            //Tem que se ordenar para fazer a sequência certa de uso!
            if (execInfo.ListaScriptsBD.Count > 0) execInfo.ListaScriptsBD.Sort((p1, p2) => p1.VersaoDestino.CompareTo(p2.VersaoDestino));

            foreach (FileInfo fi in dir.GetFiles("PERMISSOES*.ZIP"))//Ver só as actualizações de permissões dos utilizadores GIS (PERMISSOES__.zip) na pasta
            {
                try {
                    var zip = new ComponentesZip(fi.Name, pastaEscolhida);
                    //Se a actualização de permissões é igual ou superior à versão da aplicação (1º chequinho)
                    if ((_instInfo.ModoFechoAnual ? zip.Versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoGWApp, false) 
                                                 : zip.Versao.MajorMinorIsEqualTo(_instInfo.VersaoGWApp)) 
                        && zip.Versao.CompareTo(_instInfo.VersaoGWApp) > 0) {

                        //Se a actualização de permissões é igual ou inferior à versão a actualizar na pasta (2º chequinho, esta assessão é a que interessa)
                        if (zip.Versao.CompareTo(execInfo.VersaoAInstalar.Versao) <= 0) {
                            execInfo.ListaZipsPermissoes.Add(zip);
                        }
                    }
                }
                catch (Exception) {}
            }
            //Tem que se ordenar para fazer a sequência certa de uso!
            if (execInfo.ListaZipsPermissoes.Count > 0) execInfo.ListaZipsPermissoes.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));

            foreach (FileInfo fi in dir.GetFiles("MANUAIS*.ZIP"))//Ver apenas as actualizações dos manuais (Manuais__.zip) na pasta
            {
                try {
                    var zip = new ComponentesZip(fi.Name, pastaEscolhida);
                    //Se a actualização de manuais é igual ou superior à versão da aplicação (1º chequinho)
                    if (zip.Versao.MajorMinorIsGreaterOrEqualTo(_instInfo.VersaoGWApp, true)) {

                        //Se a actualização de manuais é igual ou inferior à versão a actualizar na pasta (2º chequinho, esta assessão é a que interessa)
                        if (zip.Versao.CompareTo(execInfo.VersaoAInstalar.Versao) <= 0) {
                            execInfo.ListaZipsManuais.Add(zip);
                        }
                    }
                }
                catch (Exception) { }
            }
            //Tem que se ordenar para fazer a sequência certa de uso!
            if (execInfo.ListaZipsManuais.Count > 0) execInfo.ListaZipsManuais.Sort((p1, p2) => p1.Versao.CompareTo(p2.Versao));
            #endregion
            // The true argument is passed through, but the task list built below does not depend
            // on it.
            criarListaDeTarefas(true);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Envolve todo o processamentos e definições lógicas para a execução
        /// </summary>
        private void criarListaDeTarefas() {
            criarListaDeTarefas(false);
        }
        /// <summary>
        /// Envolve todo o processamentos e definições lógicas para a execução
        /// </summary>
        /// <param name="prepareOfflineMode"></param>
        private void criarListaDeTarefas(bool prepareOfflineMode) {
            listaTarefas = new TasqueListGenerica("Actualização do GIS.");

            /*
             * Adicionar Tarefas às lista de tarefas a executar, de forma encapsulada do executor, isto é, numa hierarquia de tarefas
             * dentro de tarefas, com a hipotese de expandir algumas essas listas em necessidades particulares
             * Neste caso desta actualização, as tarefas são adicionadas por ordem de execução (aqui expande-se algumas das que têm sub-tarefas, para
             * possibilitar expandir e ver a sua evolução quando está a ser executada)
             */
            listaTarefas.AddTasque(new PreventLockProcessList());
            listaTarefas.AddTasque(new ValidarDBSizesSQLExpressList());
            // The download step is added only for online sources. Offline runs read the zips
            // straight from the chosen folder.
            if (execInfo.VersaoAInstalar.OnLine) listaTarefas.AddTasque(new DownloadFicheirosTasqueList()); //Takes care of rpts too
            listaTarefas.AddTasque(new DescomprimirFicheirosTasqueList());
            listaTarefas.AddTasque(new PreActualizacaoTasqueList());
            // The two false flags are passed to AddTasque. Their meaning is defined in
            // TasqueListGenerica.
            listaTarefas.AddTasque(new MessageBoxTasque(Properties.Resources.TituloAplicacao, "Pretende continuar a actualização do GIS?"), false, false);
            // The services are stopped before the backup and the scripts run, so no process holds
            // the databases during those steps.
            listaTarefas.AddTasque(new StopServicoECOMsTasqueList());
            // Backup & Scripts
            if (execInfo.ListaScriptsBD.Count > 0) {
                listaTarefas.AddTasque(new BackupBasesDadosTasqueList());
                listaTarefas.AddTasque(new ChangeDBCompatibilityLevelTasqueList());
                listaTarefas.AddTasque(new ActualizaBasesDadosTasqueList());
            }
            //Copiar Binas
            listaTarefas.AddTasque(new DesinstalarComponentesTasqueList(), true);
            listaTarefas.AddTasque(new CopiaFicheirosParaPastaUpdateBinERptsTasque());
            listaTarefas.AddTasque(new CopiarComponentesParaProgramFilesTasqueList());
            listaTarefas.AddTasque(new InstalarComponentesTasqueList());
            listaTarefas.AddTasque(new UpdateServerBATsTask(), true);
            // Actualizações de Permissões de Utilizadores
            if (execInfo.ListaZipsPermissoes.Count > 0) listaTarefas.AddTasque(new AtualizarPermissoesUtilPerfGISTaskList());            
            //Copiar DLLs FE (Fecho EXTE)
            if (execInfo.ModoFechoAnual) listaTarefas.AddTasque(new CopiarFEDllsGISTasqueList());
            //Scripts Extra
            listaTarefas.AddTasque(new ScriptsExtraBasesDadosTasqueList());
            //Checkar a BD
            listaTarefas.AddTasque(new CheckGisBasesDadosTasqueList());
            //Instalar ServiçoGIS
            listaTarefas.AddTasque(new InstalarServicoTasqueList(), true);
            //Instalar Softwares adicionais
            listaTarefas.AddTasque(new InstalarSoftwareAdicionalGISTasqueList(), true);
            //Descompactar Manuais
            listaTarefas.AddTasque(new ManuaisGISTasqueList());                        
            if (execInfo.IsAnyCarteiraPCOrDATFileExists) {
                listaTarefas.AddTasque(new SendBackupCarteiraEntradaPC(),true);
            }
            //Tarefa para guardar config de ligação na DB
            listaTarefas.AddTasque(new GuardarDadosClienteTransfer3GTasqueList(), true);
            //Subscrever eventos para logs
            listaTarefas.BeforeActionExecute += listaTarefas_BeforeActionExecute;
            listaTarefas.AfterActionExecute += listaTarefas_AfterActionExecute;
        }

        /// <summary>
        /// Executa as tarefas criadas em <see cref="criarListaDeTarefas()"/> e devolve o resultado da execução em ReturnResult
        /// 
        /// </summary>
        /// <param name="modo">Modo de execução (Testar|Executar)</param>
        /// <param name="mpf">Progresso</param>
        /// <returns></returns>
        public TasqueExecutionResultInfo ExecutarUpgrade(TasqueExecutionModeEnum modo,MostraProgressoForm mpf) {
            preparaLogs(modo, mpf);

            // Runs with the execInfo prepared earlier. One of the Prepara methods must have been
            // called first, or both listaTarefas and execInfo are null.
            listaTarefas.ResetResultado();
            listaTarefas.Executar(execInfo, modo);

            //Se foi executado em modo Executar
            if(modo == TasqueExecutionModeEnum.Executar) {
                // Warnings are collected only after a real run, not a simulated one, and before
                // the tasks that ran are switched off below.
                ProcessAvisosFromTasks();

                //Desabilitar tarefas executadas
                foreach (ITasque tsk in listaTarefas) {                    
                    // In a real run, successful or partly successful tasks are switched off so
                    // that running again repeats only the failed or pending ones.
                    if(tsk.ExecutionResultInfo.Result == TasqueResultEnum.Sucesso
                    || tsk.ExecutionResultInfo.Result == TasqueResultEnum.ConcluiuComErros) {
                        tsk.ExecutarTarefa = false;
                    }
                }
            }


            return listaTarefas.ExecutionResultInfo;
        }

        private void preparaLogs(TasqueExecutionModeEnum modo, MostraProgressoForm mpf) {
            //Log
            if (modo == TasqueExecutionModeEnum.Executar) {
                // Real runs log to the updaters folder together with the execution details.
                // Simulated runs write to the temporary folder instead, so they leave no trace
                // beside the real logs.
                loggFicheiro = new Logger(_instInfo.CaminhoActualizadores, "%COMPUTADOR%.LOG");
                loggFicheiro.Header("Actualização do servidor");
                loggFicheiro.Log(ExecInfo.ToString());
            }
            else {
                loggFicheiro = new Logger(Path.GetTempPath(), "%COMPUTADOR%.LOG");
                loggFicheiro.Header("Actualização do servidor");
                loggFicheiro.Log("Modo de execução: {0}", modo);
            }
            loggFicheiro.FormProgresso = mpf;
        }
        void listaTarefas_BeforeActionExecute(object sender, TasqueEventArgs e) {
            if (loggFicheiro != null) {
                // PadLeft on an empty string produces one tab per depth level. For example, Nivel
                // 2 gives two tabs.
                string indentacao = "".PadLeft(e.Tasque.Nivel, '\t');

                loggFicheiro.Log("{0}{1}", indentacao, e.Tasque);
            }
        }
        void listaTarefas_AfterActionExecute(object sender, TasqueEventArgs e) {
            if (loggFicheiro != null) {
                string indentacao = "".PadLeft(e.Tasque.Nivel, '\t');

                // The :n format prints the seconds with group separators and two decimals, for
                // example 1,234.50.
                loggFicheiro.Log("{0}{1} [{2:n}]", indentacao, e.Tasque.ExecutionResultInfo, e.Tasque.ExecutionResultInfo.Tempo.TotalSeconds);
            }
        }
        #endregion

        #region Avisos
        /// <summary>
        /// Avisos do gestor
        /// </summary>
        public class AvisoTask {
            /// <summary>
            /// The lazy match with Singleline picks out each warning between the markers
            /// separately, even when it spans several lines.
            /// </summary>
            private static readonly Regex rxAvisos = new Regex(@"\[ACTGISAVISO_INI\](?<aviso>.+?)\[ACTGISAVISO_FIM\]", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

            private ITasque _task;
            private string _aviso;

            public AvisoTask(ITasque task, string aviso) {
                _task = task;
                _aviso = aviso;
            }

            /// <summary>
            /// Global warnings have no task attached, and aviso is used as a string.Format template
            /// with args.
            /// </summary>
            public static AvisoTask CreateGlobalAviso(string aviso, params object[] args) {
                return new AvisoTask(null, string.Format(aviso, args));
            }

            public string TaskPath {
                get { return ToTaskPath(_task); }
            }
            public string Aviso {
                get { return _aviso; }
            }


            protected string ToTaskPath(ITasque task) {
                // Recursion stops at a task with no parent or grandparent, so the top-level list
                // never appears in the path. A null task is labelled as a global warning.
                if (task == null || task.ParentTasque == null || task.ParentTasque.ParentTasque == null) {
                    return string.Format(@"»»{0}{1}", Environment.NewLine, task != null ? task.Descricao : " AVISO GLOBAL");
                }
                else {
                    // Each level adds a blank line and an arrow separator, then the child's
                    // description.
                    return string.Format("{0}{1}{1}»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»»» {2}", ToTaskPath(task.ParentTasque), Environment.NewLine, task.Descricao);
                }
            }


            public static List<AvisoTask> ToAvisoTask(ITasque task, string log) {
                List<AvisoTask> avisos = new List<AvisoTask>();

                var ms = rxAvisos.Matches(log);
                foreach (Match m in ms) {
                    if (m.Success) {
                        foreach (Capture c in m.Groups["aviso"].Captures) {
                            avisos.Add(new AvisoTask(task, c.Value));
                        }
                    }
                }

                return avisos;
            }
        }


        /// <summary>
        /// Avisos do gestor
        /// </summary>
        public List<AvisoTask> Avisos {
            get { return _lstAvisos; }
        }
        /// <summary>
        /// Retorna se existe algum aviso
        /// </summary>
        public bool TemAvisos {
            get { return _lstAvisos != null && _lstAvisos.Count > 0; }
        }


        protected void ProcessAvisosFromTasks() {
            // Clears earlier warnings first, so repeated real runs do not repeat them.
            this.Avisos.Clear();


            #region batch de upload

            // Adds the batch reminder once when the upgrade crosses any of these versions, that
            // is, when the current application is below the version and the target is at or above
            // it.
            if ((this.ExecInfo.VersaoGWApp.CompareTo(new VersaoGIS("14.0.0.5")) < 0 && this.ExecInfo.VersaoAInstalar.Versao.CompareTo(new VersaoGIS("14.0.0.5")) >= 0) ||
                (this.ExecInfo.VersaoGWApp.CompareTo(new VersaoGIS("14.0.0.7")) < 0 && this.ExecInfo.VersaoAInstalar.Versao.CompareTo(new VersaoGIS("14.0.0.7")) >= 0) ||
                (this.ExecInfo.VersaoGWApp.CompareTo(new VersaoGIS("15.0.0.0")) < 0 && this.ExecInfo.VersaoAInstalar.Versao.CompareTo(new VersaoGIS("15.0.0.0")) >= 0) ||
                (this.ExecInfo.VersaoGWApp.CompareTo(new VersaoGIS("16.0.0.0")) < 0 && this.ExecInfo.VersaoAInstalar.Versao.CompareTo(new VersaoGIS("16.0.0.0")) >= 0)
                ) {
                Avisos.Add(AvisoTask.CreateGlobalAviso("Não esquecer de substituir o BATCH GISUPD2_CLI.bat"));
            }

            #endregion

            this.ProcessAvisosFromTasks(this.ListaTarefas);
        }
        private void ProcessAvisosFromTasks(TasqueListGenerica tasks) {
            if (tasks == null) return;
            
            foreach (ITasque task in tasks) {
                
                // Nested lists are walked before their own log is read, so a child's warnings come
                // before its parent's.
                if (task is TasqueListGenerica) {
                    this.ProcessAvisosFromTasks(task as TasqueListGenerica);

                    if(!string.IsNullOrEmpty(task.ExecutionResultInfo.Log))
                        this.Avisos.AddRange(AvisoTask.ToAvisoTask(task, task.ExecutionResultInfo.Log));
                }
                else if (task.ExecutarTarefa && !string.IsNullOrEmpty(task.ExecutionResultInfo.Log)) {
                    this.Avisos.AddRange(AvisoTask.ToAvisoTask(task, task.ExecutionResultInfo.Log));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Classe que guarda um ficheiro Zip, à semelhança de um Script, para facilitar a informação
    /// e o seu tratamento em várias listas
    /// </summary>
    public class ComponentesZip
    {
        #region Private Fields
        private VersaoGIS versao;
        private string urlFicheiro;
        private string nomeDoFicheiro;
        //Auxiliares
        private bool onLine;
        #endregion

        #region Public Fields
        /// <summary>
        /// Versão do relatório/tipo de ficheiro do zip
        /// </summary>
        public VersaoGIS Versao
        {
            get { return versao; }
        }
        /// <summary>
        /// Endereço do ficheiro, quer seja Local quer seja remoto
        /// </summary>
        public string UrlFicheiro
        {
            get { return urlFicheiro; }
        }
        /// <summary>
        /// Nome do ficheiro do zip
        /// </summary>
        public string NomeDoFicheiro
        {
            get { return nomeDoFicheiro; }
        }
        /// <summary>
        /// Se está Online
        /// </summary>
        public bool OnLine
        {
            get { return onLine; }
        }
        #endregion
        /// <summary>
        /// Cria uma versão que vai ser buscada a um servidor, online
        /// </summary>
        /// <param name="filename"></param>
        public ComponentesZip(string filename)
        {
            nomeDoFicheiro = filename;
            // The version comes from the file name, so a file name without a readable version
            // makes this constructor fail. The folder scans catch that failure.
            versao = new VersaoGIS(HardCodedInfo.DescascaVersaoFicheiro(filename));
            urlFicheiro = HardCodedInfo.UrlComponentes(filename);
            onLine = true;
        }
        /// <summary>
        /// Cria uma versão que vem duma pasta da máquina
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="pasta"></param>
        public ComponentesZip(string filename, string pasta)
        {
            nomeDoFicheiro = filename;
            versao = new VersaoGIS(HardCodedInfo.DescascaVersaoFicheiro(filename));
            // For local files this holds only the folder, not the full path as in ScriptBD.
            urlFicheiro = pasta;
            onLine = false;
        }
        public override string ToString()
        {
            return nomeDoFicheiro;
        }
    }
    /// <summary>
    /// Classe que guarda os scripts e as suas origens/destinos e informação
    /// </summary>
    public class ScriptBD
    {
        #region Private Fields
        private VersaoGIS versaoOrigem; //Versão a actualizar na BD
        private VersaoGIS versaoDestino; //Versão após actualização da BD
        private string urlFicheiro; //Url do ficheiro online ou caminho de uma pasta
        private string nomeDoFicheiro;
        //Auxiliares
        private bool onLine; //Se está Online        
        #endregion

        #region Public Fields
        /// <summary>
        /// A versão a actualizar
        /// </summary>
        public VersaoGIS VersaoOrigem
        {
            get { return versaoOrigem; }
        }
        /// <summary>
        /// A versão de destino a atingir
        /// </summary>
        public VersaoGIS VersaoDestino
        {
            get { return versaoDestino; }
        }
        /// <summary>
        /// Endereço do ficheiro, quer seja Local quer seja remoto
        /// </summary>
        public string UrlFicheiro
        {
            get { return urlFicheiro; }
        }
        /// <summary>
        /// Nome do ficheiro do SQL
        /// </summary>
        public string NomeDoFicheiro
        {
            get { return nomeDoFicheiro; }
        }
        /// <summary>
        /// Se está Online
        /// </summary>
        public bool OnLine
        {
            get { return onLine; }
        } 
        #endregion
        /// <summary>
        /// Cria um Script Online
        /// </summary>
        /// <param name="scriptName"></param>
        public ScriptBD(string scriptName, bool anual)
        {
            nomeDoFicheiro = scriptName;
            // The origin and destination versions are both read from the script's name.
            versaoOrigem = new VersaoGIS(HardCodedInfo.DescascaVersaoScript(scriptName, true));
            versaoDestino = new VersaoGIS(HardCodedInfo.DescascaVersaoScript(scriptName, false));
            urlFicheiro = HardCodedInfo.UrlScript(scriptName, anual);
            onLine = true;
        }
        public ScriptBD(string scriptName, VersaoGIS versaoOrigem, VersaoGIS versaoDestino, bool anual)
        {
            nomeDoFicheiro = scriptName;
            this.versaoOrigem = versaoOrigem;
            this.versaoDestino = versaoDestino;
            urlFicheiro = HardCodedInfo.UrlScript(scriptName, anual);
            onLine = true;
        }
        /// <summary>
        /// Cria um Script que está numa pasta da máquina
        /// </summary>
        /// <param name="scriptName"></param>
        /// <param name="folder"></param>
        public ScriptBD(string scriptName, string folder)
        {
            nomeDoFicheiro = scriptName;
            versaoOrigem = new VersaoGIS(HardCodedInfo.DescascaVersaoScript(scriptName, true));
            versaoDestino = new VersaoGIS(HardCodedInfo.DescascaVersaoScript(scriptName, false));
            // For local scripts this holds the full path of the file, unlike ComponentesZip, which
            // stores only the folder.
            urlFicheiro = Path.Combine(folder,scriptName);
            onLine = false;
        }
        public ScriptBD(string scriptName, string folder, VersaoGIS versaoOrigem, VersaoGIS versaoDestino)
        {
            nomeDoFicheiro = scriptName;
            this.versaoOrigem = versaoOrigem;
            this.versaoDestino = versaoDestino;
            urlFicheiro = Path.Combine(folder, scriptName);
            onLine = false;
        }
        public override string ToString()
        {
            return nomeDoFicheiro;
        }
    }
}
