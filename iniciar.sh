#!/usr/bin/env bash
# Arranca o ActualizadorGis sobre a instalação de exemplo (stubs/amostra/preparar.sh): substitutos
# do SQL Server, do servidor de actualizações e do Transfer3G em 127.0.0.1, os programas do Windows
# (stubs/windows) no PATH. Sem ecrã ($DISPLAY vazio) corre sob Xvfb.
# Uso: ./iniciar.sh [PASTA]   (por omissão ./run)
set -euo pipefail
raiz=$(cd "$(dirname "$0")" && pwd)
pasta=${1:-$raiz/run}
"$raiz/stubs/amostra/preparar.sh" "$pasta" "${PORTA_SQL:-14330}" "${PORTA_HTTP:-18089}" "${PORTA_TRANSFER3G:-18090}"
pasta=$(cd "$pasta" && pwd)
trap 'kill $(cat "$pasta/pids") 2>/dev/null; rm -f "$pasta/pids"' EXIT
export PATH="$raiz/stubs/windows:$PATH" MONO_IOMAP=all ACTGIS_STANDINS="$pasta/estado"
if [ -n "${DISPLAY:-}" ]; then
    mono "$pasta/programa/ActualizadorGis.exe"
else
    xvfb-run -a -s "-screen 0 1600x1000x24" mono "$pasta/programa/ActualizadorGis.exe"
fi
