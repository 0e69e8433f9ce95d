/*
 * Prepares backup copies. Each of the two CopiaPastaTasque steps copies one folder into another,
 * with the source and target paths read from executionInfo properties (6 into 7, and 9 into 10)
 * only when that step is prepared.
 */
namespace ActualizadorGis
{
    public class PreActualizacaoTasqueList : TasqueListGenerica
    {
        public PreActualizacaoTasqueList()
            : base("Preparação - cópias de segurança dos ficheiros para as pastas OLD.")
        {
            AddTasque(new CopiaPastaTasque(6, 7));
            AddTasque(new CopiaPastaTasque(9, 10));
        }


    }

    public class CopiaPastaTasque : CopyFolderTasque
    {
        private int _idPropertyPathOrigem = -1;
        private int _idPropertyPathDestino = -1;

        public CopiaPastaTasque(int idPropertyPathOrigem, int idPropertyPathDestino)
        {
            _idPropertyPathOrigem = idPropertyPathOrigem;
            _idPropertyPathDestino = idPropertyPathDestino;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // If a property value is null, ToString throws NullReferenceException. The -1 defaults
            // are always replaced by the constructor.
            Origem = executionInfo.GetPropertyValue(_idPropertyPathOrigem).ToString();
            Destino = executionInfo.GetPropertyValue(_idPropertyPathDestino).ToString();
        }
    }
}
