/*
 * Fetches a file from a URL through WebHelper. Testar mode only calls WebHelper.TestaUrl on the
 * URL, and Executar mode calls WebHelper.DownloadFile with the destination folder. The method
 * returns Sucesso whenever those calls return.
 */
using System.ServiceProcess;
using GWCommonNET;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que descarrega um ficheiro da Web
	/// </summary>
	public class DownloadFileTasque : TasqueBase
	{
		private string _url;
		private string _pathDestino;

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		public string PathDestino
		{
			get { return _pathDestino; }
			set { _pathDestino = value; }
		}

        /// <summary>
        /// When true, ToString returns DescricaoFixa instead of the text built from the URL.
        /// </summary>
        public bool ForcaDescricaoFixa
        {
            get;
            set;
        }

        public DownloadFileTasque()
            : base()
		{
            ForcaDescricaoFixa = false;
			_url = "<url completo do ficheiro a descarregar>";
			_pathDestino = "<pasta onde deve ser guardado o ficheiro>";
		}

		/// <summary>
		/// ForcaDescricaoFixa is not set here, so it keeps its default false.
		/// </summary>
		public DownloadFileTasque(string url, string pathDestino)
			: base()
		{
			_url = url;
			_pathDestino = pathDestino;
		}

		public override string ToString()
		{
		    if (!ForcaDescricaoFixa)
		    {
		        return string.Format("Descarregar ficheiro {0}.", _url);
		    }
            return DescricaoFixa;
		}

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			log = "";
			if (executionMode == TasqueExecutionModeEnum.Testar)
			{
				WebHelper.TestaUrl(_url);
			}
			else
			{
				WebHelper.DownloadFile(_url, _pathDestino);
			}

			return TasqueResultEnum.Sucesso;
		}


	}
}
