#!/usr/bin/env bash
# Amostra: compila o programa e prepara numa pasta uma instalação de exemplo do GIS na versão
# 12.0.0.0 (base de dados principal com duas carteiras, uma delas PC; pastas da instalação com os
# componentes; GWServicoEventos registado e a correr; aplicações COM+ do GIS), o servidor de
# actualizações e uma pasta offline da versão 12.0.0.2, e arranca em 127.0.0.1 os substitutos do
# SQL Server, do servidor de actualizações e do Transfer3G. Escreve a configuração do programa
# (PASTA/programa/ActualizadorGis.exe.config) apontada para eles. Usado pelo iniciar.sh e pelos testes.
# Uso: preparar.sh PASTA PORTA_SQL PORTA_HTTP PORTA_TRANSFER3G   (MODO_FECHO_ANUAL=true: modo de fecho anual)
set -euo pipefail
aqui=$(cd "$(dirname "$0")" && pwd)
raiz=$(cd "$aqui/../.." && pwd)
mkdir -p "$1"
pasta=$(cd "$1" && pwd)
porta_sql=$2; porta_http=$3; porta_t3g=$4
servidor="127.0.0.1,$porta_sql"
export ACTGIS_STANDINS="$pasta/estado"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

# Pára os substitutos de uma preparação anterior na mesma pasta.
if [ -f "$pasta/pids" ]; then kill $(cat "$pasta/pids") 2>/dev/null || true; rm -f "$pasta/pids"; fi
rm -rf "$pasta/sql" "$pasta/instalacao" "$pasta/estado" "$pasta/transfer3g" "$pasta/trabalho" "$pasta/programa"

echo "A compilar..."
dotnet build "$raiz/ActualizadorGis.sln" -c Release -nologo -v q
cp -r "$raiz/001_ActualizadorGis/bin/Release/net48" "$pasta/programa"

echo "A gerar o servidor de actualizações e a pasta offline 12.0.0.2..."
python3 "$raiz/stubs/update-server/gerar.py" "$pasta/servidor-actualizacoes" --pasta 12.0.0.2 "$pasta/pasta-12.0.0.2"

echo "A preparar a instalação 12.0.0.0..."
inst="$pasta/instalacao"
mkdir -p "$inst/GW/Actualizadores" "$inst/GW/UpdateBIN" "$inst/GW/UpdateBIN_OLD" "$inst/GW/RPTs" "$inst/GW/RPTs_OLD" \
         "$inst/GW/MSIs" "$inst/Imagens/Actualizadores" "$inst/Imagens/Padrao" "$inst/PC" "$inst/Manuais" "$pasta/trabalho"
python3 "$raiz/stubs/update-server/gerar.py" - --instalacao 12.0.0.0 "$inst/GIS"
cp "$aqui/GISUPD1.bat" "$inst/Imagens/Actualizadores/"
echo "Base de dados lite da carteira PC" > "$inst/PC/GISPC.DAT"
echo "Manual do Actualizador GIS" > "$inst/Manuais/ActualizadorGis.pdf"
( cd "$inst/GIS" && mono GWServicoEventos.exe -service >/dev/null \
  && mono SetupGWServer.exe "'/i127.0.0.1'" "'/a127.0.0.1'" "'/e127.0.0.1'" "'/c$servidor;sa'" /s >/dev/null )
printf 'Running\n' > "$ACTGIS_STANDINS/servicos/GWServicoEventos.txt"

echo "A criar as bases de dados..."
sqlserver="$raiz/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll"
sed "s/@SERVIDOR@/$servidor/g" "$aqui/GIS.sql" > "$pasta/GIS.sql"
cfg="$raiz/001_ActualizadorGis/sql/CarteiraSYS_CFG.sql"
dotnet "$sqlserver" --data "$pasta/sql" --no-listen \
    --run GIS "$raiz/001_ActualizadorGis/sql/BDPrincipal.sql" --run GIS "$pasta/GIS.sql" \
    --run GIS_NORTE "$cfg" --run GIS_NORTE "$aqui/GIS_NORTE.sql" \
    --run GIS_SUL "$cfg" --run GIS_SUL "$aqui/GIS_SUL.sql" \
    --run GDOC_NORTE "$aqui/GDOC_NORTE.sql" > "$pasta/sql-criar.log"

echo "A arrancar os substitutos..."
esperar() { for _ in $(seq 1 100); do grep -q "A escutar" "$1" 2>/dev/null && return 0; sleep 0.2; done; echo "Não arrancou: $1" >&2; cat "$1" >&2; exit 1; }
dotnet "$sqlserver" --port "$porta_sql" --data "$pasta/sql" > "$pasta/sql.log" 2>&1 &
echo $! >> "$pasta/pids"
esperar "$pasta/sql.log"
python3 "$raiz/stubs/Transfer3G/servico.py" --port "$porta_t3g" --pasta "$pasta/transfer3g" > "$pasta/transfer3g.log" 2>&1 &
echo $! >> "$pasta/pids"
esperar "$pasta/transfer3g.log"
python3 -m http.server --bind 127.0.0.1 "$porta_http" --directory "$pasta/servidor-actualizacoes" > "$pasta/http.log" 2>&1 &
echo $! >> "$pasta/pids"
for _ in $(seq 1 50); do python3 -c "import socket;socket.create_connection(('127.0.0.1',$porta_http),1)" 2>/dev/null && break; sleep 0.2; done

python3 - "$pasta" "$servidor" "$porta_http" "$porta_t3g" <<'PY'
import os, sys, xml.etree.ElementTree as ET
ET.register_namespace("", "urn:schemas-microsoft-com:asm.v1")
pasta, servidor, porta_http, porta_t3g = sys.argv[1:]
inst = pasta + "/instalacao"
valores = {
    "Cliente": "false",
    "ModoFechoAnual": os.environ.get("MODO_FECHO_ANUAL", "false"),
    "HelpPath": inst + "/Manuais/ActualizadorGis.pdf",
    "UrlServidorActualizacoes": "http://127.0.0.1:%s/" % porta_http,
    "PastaTrabalho": pasta + "/trabalho",
    "Servidor": servidor, "BDPrincipal": "GIS", "UtilizadorBD": "sa", "PassUtilBD": "sa",
    "CaminhoGW": inst + "/GW", "CaminhoActualizadores": inst + "/GW/Actualizadores",
    "CaminhoUpdateBIN": inst + "/GW/UpdateBIN", "CaminhoUpdateBinOLD": inst + "/GW/UpdateBIN_OLD",
    "CaminhoInstalGis": inst + "/GIS", "CaminhoRPTs": inst + "/GW/RPTs", "CaminhoRPTsOld": inst + "/GW/RPTs_OLD",
    "CaminhoMSIs": inst + "/GW/MSIs", "UtilizadorCOM": "GISCOM", "PasswUtilizadCOM": "com",
    "ServidorCOMGISParam": "127.0.0.1", "ServidorCOMRunOrders": "127.0.0.1", "ServidorCOMI2SSRV": "127.0.0.1",
    "IdCliente": "C0001", "Codigo": "C0001", "Password": "segredo",
    "ConnectionNSP": "Data Source=" + inst + "/PC/GISPC.DAT",
    "PastaImagensServidor": inst + "/Imagens", "PastaImagensPadraoRelativoComputadorLocal": inst + "/Imagens/Padrao",
}
ficheiro = pasta + "/programa/ActualizadorGis.exe.config"
arvore = ET.parse(ficheiro)
for add in arvore.getroot().find("appSettings"):
    if add.get("key") in valores:
        add.set("value", valores[add.get("key")])
for valor in arvore.getroot().iter("value"):
    valor.text = "http://127.0.0.1:%s/Transfer3G/Servico/WebServiceConfigCli.asmx" % porta_t3g
arvore.write(ficheiro, encoding="utf-8", xml_declaration=True)
PY
echo "Amostra pronta em $pasta (SQL Server $servidor, actualizações http://127.0.0.1:$porta_http/, Transfer3G 127.0.0.1:$porta_t3g)."
