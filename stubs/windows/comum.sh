# Substituto das ferramentas do Windows (explorer.exe, DCOMCNFG.EXE, regsvr32.exe, RegAsm.exe), usado só
# para correr e testar o ActualizadorGis em máquinas sem Windows: funções comuns, lidas por cada script.
# Estado: a pasta $ACTGIS_STANDINS ou, sem ela, <temp>/ActualizadorGisStandIns (a mesma dos outros substitutos).

# <temp> como o Path.GetTempPath() do Mono: TMPDIR, TMP, TEMP ou /tmp.
PASTA_ESTADO="${ACTGIS_STANDINS:-${TMPDIR:-${TMP:-${TEMP:-/tmp}}}/ActualizadorGisStandIns}"
mkdir -p "$PASTA_ESTADO"

# Acrescenta "<nome> <args>" a chamadas.log.
registar_chamada() {
    printf '%s\n' "$*" >> "$PASTA_ESTADO/chamadas.log"
}

# registos.txt guarda uma linha "<ferramenta> <caminho absoluto>" por componente registado.
# Uso: registo_mudar <ferramenta> <caminho> <registar: 1 ou 0>
registo_mudar() {
    local ficheiro="$PASTA_ESTADO/registos.txt" linha="$1 $2"
    touch "$ficheiro"
    grep -vxF -- "$linha" "$ficheiro" > "$ficheiro.tmp" || true
    if [ "$3" = 1 ]; then
        printf '%s\n' "$linha" >> "$ficheiro.tmp"
    fi
    mv -f "$ficheiro.tmp" "$ficheiro"
}
