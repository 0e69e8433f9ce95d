/*
 * Holds a tasque's result, log text and elapsed time, all fixed at construction; the parameterless
 * form stands for a tasque not yet run.
 */
using System;

namespace ActualizadorGis
{
	/// <summary>
	/// Resultado, log e duração da última execução de uma tasque.
	/// </summary>
	public class TasqueExecutionResultInfo
	{
		private TasqueResultEnum _result;
		private string _log;
		private TimeSpan _tempo;

		public TasqueExecutionResultInfo()
			: this(TasqueResultEnum.NaoExecutado, "", TimeSpan.Zero)
		{
		}

		public TasqueExecutionResultInfo(TasqueResultEnum result, string log, TimeSpan tempo)
		{
			_result = result;
			_log = log ?? "";
			_tempo = tempo;
		}

		public TasqueResultEnum Result
		{
			get { return _result; }
		}

		public string Log
		{
			get { return _log; }
		}

		public TimeSpan Tempo
		{
			get { return _tempo; }
		}

		public override string ToString()
		{
			// _log is never null because the constructor replaces null. A blank log gives only the
			// result name, e.g. "Sucesso"; otherwise the trimmed log follows, e.g. "Falhou:
			// timeout".
			return string.IsNullOrEmpty(_log.Trim()) ? _result.ToString() : string.Format("{0}: {1}", _result, _log.Trim());
		}
	}
}
