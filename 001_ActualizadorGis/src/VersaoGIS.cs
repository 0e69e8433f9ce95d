using System;

namespace ActualizadorGis
{
    /// <summary>
    /// Versão do GIS com quatro números (Major.Minor.Build.Revisao), comparados como números:
    /// "12.0.0000.0001" é igual a "12.0.0.1". As partes que faltam valem 0.
    /// </summary>
    public class VersaoGIS : IComparable
    {
        private readonly int[] _partes = new int[4];

        public VersaoGIS(string versao)
        {
            string[] partes = (versao ?? "").Trim().Split('.');
            if (partes.Length > 4 || partes[0].Length == 0)
            {
                throw new FormatException(string.Format("Versão inválida: «{0}».", versao));
            }
            for (int i = 0; i < partes.Length; i++)
            {
                _partes[i] = int.Parse(partes[i]);
            }
        }

        public int Major
        {
            get { return _partes[0]; }
        }

        public int Minor
        {
            get { return _partes[1]; }
        }

        /// <summary>
        /// Compara com outra VersaoGIS ou com o texto de uma versão.
        /// </summary>
        public int CompareTo(object obj)
        {
            VersaoGIS outra = obj as VersaoGIS ?? new VersaoGIS(Convert.ToString(obj));
            for (int i = 0; i < 4; i++)
            {
                if (_partes[i] != outra._partes[i])
                {
                    return _partes[i].CompareTo(outra._partes[i]);
                }
            }
            return 0;
        }

        public bool MajorMinorIsEqualTo(VersaoGIS outra)
        {
            return this.Major == outra.Major && this.Minor == outra.Minor;
        }

        /// <summary>
        /// Se Major.Minor desta versão é igual ou superior ao da outra; com apenasMajor compara só o
        /// Major.
        /// </summary>
        public bool MajorMinorIsGreaterOrEqualTo(VersaoGIS outra, bool apenasMajor)
        {
            if (this.Major != outra.Major || apenasMajor)
            {
                return this.Major >= outra.Major;
            }
            return this.Minor >= outra.Minor;
        }

        public override string ToString()
        {
            return string.Join(".", Array.ConvertAll(_partes, p => p.ToString()));
        }
    }
}
