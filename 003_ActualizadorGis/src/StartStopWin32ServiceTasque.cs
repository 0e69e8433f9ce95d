/*
 * Starts or stops a Windows service through ServiceController. ExecutarTasque opens a controller
 * and reads its status, so a missing service surfaces at once and can be ignored when so
 * configured. It then branches on the current status and the StartService flag. In Executar mode
 * it calls Start, Stop or Continue and waits up to one minute for the target state. In Testar mode
 * it only logs what would be done. Exceptions are logged and give Falhou, and the controller is
 * disposed on every path. ConvertToArgs splits the Arguments text into start arguments, keeping
 * quoted runs together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceProcess;
using GWCommonNET;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que inicia ou pára um serviço do Sistema Operativo - windows service
	/// </summary>
	public class StartStopWin32ServiceTasque : TasqueBase
	{
		/// <summary>
		/// An empty or null name skips all work and the task returns NaoExecutado.
		/// </summary>
		public string ServiceName { get; set; }
		/// <summary>
		/// Raw argument text, split by ConvertToArgs and used only when the service is started from
		/// a stopped state.
		/// </summary>
		public string Arguments { get; set; }
		/// <summary>
		/// True asks for the service to end up running (or resumed); false asks for it to end up
		/// stopped.
		/// </summary>
		public bool StartService { get; set; }
		/// <summary>
		/// When true, a service that cannot be opened is logged as ignored and counts as Sucesso
		/// instead of Falhou.
		/// </summary>
		public bool IgnoreIfNotExists { get; set; }

		/// <summary>
		/// StartService and IgnoreIfNotExists keep their default false, so a default-built task
		/// stops the service and fails if it is missing.
		/// </summary>
		public StartStopWin32ServiceTasque()
			: base()
		{
			ServiceName = "";
			Arguments = "";
		}


		/// <summary>
		/// Delegates to the four-argument constructor with no ignoring and empty arguments.
		/// </summary>
		public StartStopWin32ServiceTasque(string servicename, bool startservice)
			: this(servicename, startservice, false, "")
		{
		}

		/// <summary>
		/// Delegates to the four-argument constructor with empty arguments.
		/// </summary>
		public StartStopWin32ServiceTasque(string servicename, bool startservice, bool ignoreIfNotExists)
			: this(servicename, startservice, ignoreIfNotExists, "")
		{
		}

		public StartStopWin32ServiceTasque(string servicename, bool startservice, bool ignoreIfNotExists, string args)
			: base()
		{
			ServiceName = servicename;
			Arguments = args;
			StartService = startservice;
			IgnoreIfNotExists = ignoreIfNotExists;
		}

		public override string ToString()
		{
		    // Example: IgnoreIfNotExists true, StartService true, name X, arguments "-v" gives
		    // "[Ignorar se não existir] Iniciar Serviço: X (Args: -v)".
		    return string.Format("{0}{1}Serviço: {2} (Args: {3})",
                    IgnoreIfNotExists ? "[Ignorar se não existir] " : "",
		            StartService ? "Iniciar " : "Parar ",
                    ServiceName,
                    Arguments);
		}

		#region Tasque Members

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }


        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
            // Stays NaoExecutado if ServiceName is empty, since the whole body is then skipped.
            TasqueResultEnum resultCode = TasqueResultEnum.NaoExecutado;
		    log = "";
			if (!string.IsNullOrEmpty(ServiceName))
			{
                ServiceController sc = null;
                try
                {
                    try
                    {
                        // Creating the controller does not check the service. Reading Status, just
                        // below, queries the service manager and throws for an unknown name, which
                        // is what lets this catch handle a missing service.
                        sc = new ServiceController(ServiceName);
                        // faz force no tratamento da exception
                        ServiceControllerStatus status = sc.Status;
                    }
                    catch (Exception)
                    {
                        // When ignoring, the controller is disposed and set to null, so the status
                        // switch and the finally block both skip it. Otherwise the exception is
                        // rethrown to the outer catch, which logs it and returns Falhou.
                        if (IgnoreIfNotExists)
                        {
                            sc?.Dispose();
                            sc = null;
                            log += string.Format("[Ignorado por indicação] Serviço «{0}» não encontrado.{1}", ServiceName, Environment.NewLine);
                            resultCode = TasqueResultEnum.Sucesso;
                        }
                        else
                        {
                            throw;
                        }
                    }

                    if (sc != null)
                    {
                        // All seven ServiceControllerStatus values are covered by the cases below.
                        // Pending states are grouped with the state they are moving toward or away
                        // from.
                        switch (sc.Status)
                        {
                            case ServiceControllerStatus.Paused:
                            case ServiceControllerStatus.PausePending:
                                if (StartService)
                                {
                                    // A paused service that cannot continue is reported as
                                    // NaoExecutado with a log line, not as a failure.
                                    if (sc.CanPauseAndContinue)
                                    {
                                        if (executionMode == TasqueExecutionModeEnum.Executar)
                                        {
                                            sc.Continue();
                                            try
                                            {
                                                // WaitForStatus throws
                                                // System.ServiceProcess.TimeoutException after one
                                                // minute. That case gives ConcluiuComErros rather
                                                // than Falhou, so a parent TasqueListGenerica keeps
                                                // running its later tasks.
                                                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                                                log += string.Format("Retomada a execução do serviço «{0}».{1}", ServiceName, Environment.NewLine);
                                                resultCode = TasqueResultEnum.Sucesso;
                                            }
                                            catch (System.ServiceProcess.TimeoutException)
                                            {
                                                log += string.Format("Serviço «{0}» não retomou a execução ao fim de 1 min.{1}", ServiceName, Environment.NewLine);
                                                resultCode = TasqueResultEnum.ConcluiuComErros;
                                            }

                                        }
                                        else
                                        {
                                            // In Testar mode only the intent is logged, and it
                                            // counts as Sucesso. The service state is not changed.
                                            log += string.Format("Serviço «{0}» irá ser retomado.{1}", ServiceName, Environment.NewLine);
                                            resultCode = TasqueResultEnum.Sucesso;
                                        }
                                    }
                                    else
                                    {
                                        log += string.Format("Serviço «{0}» não permite ser retomado.{1}", ServiceName, Environment.NewLine);
                                        resultCode = TasqueResultEnum.NaoExecutado;
                                    }
                                }
                                else
                                {
                                    // Stopping a paused service follows the same CanStop check and
                                    // one-minute wait as stopping a running one.
                                    if (sc.CanStop)
                                    {
                                        if (executionMode == TasqueExecutionModeEnum.Executar)
                                        {
                                            sc.Stop();
                                            try
                                            {
                                                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                                                log += string.Format("Serviço «{0}» parado.{1}", ServiceName, Environment.NewLine);
                                                resultCode = TasqueResultEnum.Sucesso;
                                            }
                                            catch (System.ServiceProcess.TimeoutException)
                                            {
                                                log += string.Format("Serviço «{0}» não parou ao fim de 1 min.{1}", ServiceName, Environment.NewLine);
                                                resultCode = TasqueResultEnum.ConcluiuComErros;
                                            }
                                        }
                                        else
                                        {
                                            log += string.Format("Serviço «{0}» irá ser parado.{1}", ServiceName, Environment.NewLine);
                                            resultCode = TasqueResultEnum.Sucesso;
                                        }
                                    }
                                    else
                                    {
                                        log += string.Format("Serviço «{0}» não permite ser parado.{1}", ServiceName, Environment.NewLine);
                                        resultCode = TasqueResultEnum.NaoExecutado;
                                    }
                                }
                                break;
                            case ServiceControllerStatus.Running:
                            case ServiceControllerStatus.StartPending:
                            case ServiceControllerStatus.ContinuePending:
                                // For a running or starting service, a start request needs no
                                // action and succeeds. A stop request goes through CanStop.
                                if (!StartService)
                                {
                                    if (sc.CanStop)
                                    {
                                        if (executionMode == TasqueExecutionModeEnum.Executar)
                                        {
                                            sc.Stop();
                                            try
                                            {
                                                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                                                log += string.Format("Serviço «{0}» parado.{1}", ServiceName, Environment.NewLine);
                                                resultCode = TasqueResultEnum.Sucesso;
                                            }
                                            catch (System.ServiceProcess.TimeoutException)
                                            {
                                                log += string.Format("Serviço «{0}» não parou ao fim de 1 min.{1}", ServiceName, Environment.NewLine);
                                                resultCode = TasqueResultEnum.ConcluiuComErros;
                                            }
                                        }
                                        else
                                        {
                                            log += string.Format("Serviço «{0}» irá ser parado.{1}", ServiceName, Environment.NewLine);
                                            resultCode = TasqueResultEnum.Sucesso;
                                        }
                                    }
                                    else
                                    {
                                        // A service that refuses to stop yields NaoExecutado, not
                                        // Falhou, so it does not abort an enclosing list.
                                        log += string.Format("Serviço «{0}» não permite ser parado.{1}", ServiceName, Environment.NewLine);
                                        resultCode = TasqueResultEnum.NaoExecutado;
                                    }
                                }
                                else
                                {
                                    log += string.Format("Serviço «{0}» já se encontra iniciado.{1}", ServiceName, Environment.NewLine);
                                    resultCode = TasqueResultEnum.Sucesso;
                                }
                                break;
                            case ServiceControllerStatus.StopPending:
                            case ServiceControllerStatus.Stopped:
                                // StopPending is grouped with Stopped, so a start request issues
                                // Start at once even while the service may still be stopping.
                                if (StartService)
                                {
                                    if (executionMode == TasqueExecutionModeEnum.Executar)
                                    {
                                        // Only non-empty Arguments are split and passed. Text made
                                        // only of spaces yields an empty array.
                                        if (!string.IsNullOrEmpty(Arguments))
                                        {
                                            sc.Start(ConvertToArgs(Arguments));
                                        }
                                        else
                                        {
                                            sc.Start();
                                        }
                                        try
                                        {
                                            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                                            log += string.Format("Serviço «{0}» iniciado.{1}", ServiceName, Environment.NewLine);
                                            resultCode = TasqueResultEnum.Sucesso;
                                        }
                                        catch (System.ServiceProcess.TimeoutException)
                                        {
                                            log += string.Format("Serviço «{0}» não iniciou a execução ao fim de 1 min.{1}", ServiceName, Environment.NewLine);
                                            resultCode = TasqueResultEnum.ConcluiuComErros;
                                        }
                                    }
                                    else
                                    {
                                        log += string.Format("Serviço «{0}» irá ser inciado.{1}", ServiceName, Environment.NewLine);
                                        resultCode = TasqueResultEnum.Sucesso;
                                    }
                                }
                                else
                                {
                                    log += string.Format("Serviço «{0}» já se encontra parado.{1}", ServiceName, Environment.NewLine);
                                    resultCode = TasqueResultEnum.Sucesso;
                                }
                                break;
                        }

                    }
                }
                catch (Exception e)
                {
                    if (StartService)
                    {
                        log += string.Format("Erro a iniciar o serviço «{0}» (args: \"{1}\"): {2}{3}", ServiceName, Arguments, e.Message, Environment.NewLine);
                    }
                    else
                    {
                        log += string.Format("Erro a parar o serviço «{0}»: {1}{2}", ServiceName, e.Message, Environment.NewLine);
                    }
                    resultCode = TasqueResultEnum.Falhou;
                }
                finally
                {
                    // Runs after success, timeout and failure alike. The controller is null only
                    // when the service was ignored as missing.
                    if (sc != null)
                    {
                        sc.Dispose();
                    }
                }
			}
            return resultCode;
		}

        /// <summary>
        /// transforma uma sequência de texto numa array de strings de acordo com as aspas;
        /// se o texto contiver " ou ' irá transformar a parte que serão mantida encadeada
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string[] ConvertToArgs(string args)
        {
            // Double and single quotes are interchangeable toggles, so a run opened with " can be
            // closed by '.
            List<char> aspasReconhecida = new List<char>(new char[] { '"', '\''});
            List<string> listaArgs = new List<string>();
            // True between an opening and a closing quote. Inside it, spaces are kept as part of
            // the argument.
            bool noModoStringSeparada = false;
            StringBuilder str = new StringBuilder();

            // Trace for the input -x "a b" c: -x is flushed at the space, the quote opens a run,
            // "a b" is emitted at the closing quote, and c is flushed at the end. The result is
            // ["-x", "a b", "c"].
            foreach (char c in args)
            {
                if (aspasReconhecida.IndexOf(c) >= 0) // Se c é uma aspa reconhecida
                {
                    if (noModoStringSeparada)
                    {
                        // The closing quote ends the quoted run, which is emitted without its
                        // quotes; an empty run is dropped.
                        if (str.Length > 0)
                        {
                            listaArgs.Add(str.ToString());
                            str.Length = 0;
                        }
                    }
                    // The opening quote does not flush pending text, so ab"cd" becomes the single
                    // argument abcd.
                    noModoStringSeparada = !noModoStringSeparada;
                }
                else
                {
                    // Repeated spaces add no empty entries, because only a non-empty buffer is
                    // added.
                    if (!noModoStringSeparada && c == ' ')
                    {
                        if (str.Length > 0)
                        {
                            listaArgs.Add(str.ToString());
                            str.Length = 0;
                        }
                    }
                    else
                    {
                        str.Append(c);
                    }
                }
            }
            // Flushes the last argument. An unclosed quote's text also ends up here as the final
            // entry.
            if (str.Length > 0)
            {
                listaArgs.Add(str.ToString());
            }
            return listaArgs.ToArray();
        }

		#endregion


	}
}
