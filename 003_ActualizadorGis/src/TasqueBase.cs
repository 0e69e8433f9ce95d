using System;
using System.Diagnostics;
using GWCommonNET;

namespace ActualizadorGis
{
	/// <summary>
	/// Base de todas as tasques: Executar define os parâmetros, corre a tasque, mede o tempo e guarda
	/// o resultado, avisando antes e depois quem subscreveu os eventos.
	/// </summary>
	public abstract class TasqueBase : ITasque
	{
		private string _descricaoFixa;
		private bool _executarTarefa;
		private bool _ignorarSeDerErro;
		private ITasque _parentTasque;
		private TasqueExecutionResultInfo _executionResultInfo;

		public event TasqueEventHandler BeforeActionExecute;
		public event TasqueEventHandler AfterActionExecute;

		protected TasqueBase()
			: this(null)
		{
		}

		protected TasqueBase(string descricao)
		{
			_descricaoFixa = descricao;
			_executarTarefa = true;
			_ignorarSeDerErro = false;
			_executionResultInfo = new TasqueExecutionResultInfo();
		}

		/// <summary>
		/// A descrição mostrada é a do ToString, que cada tasque pode reescrever.
		/// </summary>
		public string Descricao
		{
			get { return this.ToString(); }
		}

		/// <summary>
		/// A descrição dada no construtor.
		/// </summary>
		protected string DescricaoFixa
		{
			get { return _descricaoFixa; }
		}

		public bool ExecutarTarefa
		{
			get { return _executarTarefa; }
			set { _executarTarefa = value; }
		}

		public bool IgnorarSeDerErro
		{
			get { return _ignorarSeDerErro; }
			set { _ignorarSeDerErro = value; }
		}

		public ITasque ParentTasque
		{
			get { return _parentTasque; }
			set { _parentTasque = value; }
		}

		/// <summary>
		/// Profundidade na árvore de tasques: 0 para a lista de topo.
		/// </summary>
		public int Nivel
		{
			get { return _parentTasque == null ? 0 : _parentTasque.Nivel + 1; }
		}

		public TasqueExecutionResultInfo ExecutionResultInfo
		{
			get { return _executionResultInfo; }
		}

		protected abstract void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode);

		protected abstract TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log);

		/// <summary>
		/// Uma tasque desligada (ExecutarTarefa a false) não corre e fica NaoExecutado. Uma excepção
		/// da tasque dá Falhou com a mensagem no log.
		/// </summary>
		public TasqueResultEnum Executar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
		{
			if (!_executarTarefa)
			{
				_executionResultInfo = new TasqueExecutionResultInfo();
				return TasqueResultEnum.NaoExecutado;
			}

			this.OnBeforeActionExecute(new TasqueEventArgs(this));

			Stopwatch cronometro = Stopwatch.StartNew();
			TasqueResultEnum resultado;
			string log;
			try
			{
				this.DefinirParametrosAntesDeExecutar(executionInfo, executionMode);
				resultado = this.ExecutarTasque(executionInfo, executionMode, out log);
			}
			catch (Exception ex)
			{
				log = ex.Message;
				resultado = TasqueResultEnum.Falhou;
			}
			cronometro.Stop();
			_executionResultInfo = new TasqueExecutionResultInfo(resultado, log, cronometro.Elapsed);

			this.OnAfterActionExecute(new TasqueEventArgs(this));
			return resultado;
		}

		protected virtual void OnBeforeActionExecute(TasqueEventArgs e)
		{
			if (BeforeActionExecute != null)
			{
				BeforeActionExecute(this, e);
			}
		}

		protected virtual void OnAfterActionExecute(TasqueEventArgs e)
		{
			if (AfterActionExecute != null)
			{
				AfterActionExecute(this, e);
			}
		}

		public virtual void ResetResultado()
		{
			_executionResultInfo = new TasqueExecutionResultInfo();
		}

		/// <summary>
		/// Uma linha de tabela com a descrição, o resultado, o tempo e o log desta tasque.
		/// </summary>
		public virtual HReportElement HResultado()
		{
			HReportElement tabela = new HReportElement(HReportBlockTypes.Table);
			HReportElement linha = tabela.AddRow(HReportTableRowVAlign.top, this.Nivel % 2 == 0 ? HReportStyles.row1 : HReportStyles.row2);
			linha.AddCell(this.Descricao, HReportTableCellTypes.th, HReportStyles.cell_label);

			HReportStyles estiloResultado = HReportStyles.cell_nowrap;
			if (_executionResultInfo.Result == TasqueResultEnum.Falhou)
			{
				estiloResultado |= HReportStyles.text_error | HReportStyles.text_b;
			}
			else if (_executionResultInfo.Result == TasqueResultEnum.ConcluiuComErros)
			{
				estiloResultado |= HReportStyles.text_highlight;
			}
			linha.AddCell(_executionResultInfo.Result.ToString(), HReportTableCellTypes.td, estiloResultado);
			linha.AddCell(string.Format("{0:n} s", _executionResultInfo.Tempo.TotalSeconds), HReportTableCellTypes.td, HReportStyles.cell_right | HReportStyles.cell_nowrap);

			HReportElement celulaLog = linha.AddCell("", HReportTableCellTypes.td, HReportStyles.cell_multi_value | HReportStyles.text_small);
			foreach (string linhaLog in _executionResultInfo.Log.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				celulaLog.AddText(linhaLog, HReportTextTypes.li, HReportStyles.none);
			}
			return tabela;
		}

		public override string ToString()
		{
			return _descricaoFixa ?? this.GetType().Name;
		}
	}
}
