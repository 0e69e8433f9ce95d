#!/usr/bin/env bash
# Compila tudo, prepara a instalação de exemplo com os substitutos em portas livres de 127.0.0.1
# (stubs/amostra/preparar.sh) e corre os testes xunit sob Mono. Termina com "N passed, N failed".
set -uo pipefail
raiz=$(cd "$(dirname "$0")/.." && pwd)
pasta=$(mktemp -d /tmp/actgis-testes.XXXXXX)
livre() { python3 -c 'import socket;s=socket.socket();s.bind(("127.0.0.1",0));print(s.getsockname()[1])'; }
trap 'kill $(cat "$pasta/pids" 2>/dev/null) 2>/dev/null; rm -rf "$pasta"' EXIT
"$raiz/stubs/amostra/preparar.sh" "$pasta" "$(livre)" "$(livre)" "$(livre)" || { echo "0 passed, 1 failed"; exit 1; }

# O xunit corre no domínio do próprio executável, ao lado dos testes, com a configuração do
# programa: assim os testes lêem as definições como o ActualizadorGis.exe e carregam os substitutos
# (System.ServiceProcess) da pasta deles.
saida="$raiz/tests/ActualizadorGis.Tests/bin/Release/net48"
pacotes=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
cp "$pacotes/xunit.runner.console/2.9.3/tools/net48/"xunit.* "$saida/"
cp "$pasta/programa/ActualizadorGis.exe.config" "$saida/xunit.console.exe.config"
export PATH="$raiz/stubs/windows:$PATH" MONO_IOMAP=all ACTGIS_STANDINS="$pasta/estado" ACTGIS_AMOSTRA="$pasta"
# As janelas (Windows Forms) precisam de um ecrã: sem $DISPLAY, o Xvfb.
ecra=(); [ -n "${DISPLAY:-}" ] || ecra=(xvfb-run -a)
"${ecra[@]}" mono "$saida/xunit.console.exe" "$saida/ActualizadorGis.Tests.dll" -noappdomain -parallel none -xml "$pasta/resultados.xml"
python3 - "$pasta/resultados.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
    passou, falhou = int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", "0"))
except Exception:
    passou, falhou = 0, 1
print("%d passed, %d failed" % (passou, falhou))
sys.exit(1 if falhou or not passou else 0)
PY
