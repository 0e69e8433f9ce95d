#!/usr/bin/env python3
# Substituto do servidor de actualizações do GIS: gera a pasta que
# `python3 -m http.server --bind 127.0.0.1 PORTA --directory DEST` serve ao ActualizadorGis
# (definição UrlServidorActualizacoes = http://127.0.0.1:PORTA/) e, a pedido, uma pasta de
# actualização offline ("A partir de uma pasta") para uma versão.
#
# Uso:  gerar.py DEST [--pasta VERSAO SAIDA]
#       gerar.py - --instalacao VERSAO SAIDA   (componentes de uma instalação, para a amostra)
#
# DEST (apagada e refeita):
#   versoes.txt rpts.txt scripts.txt scripts_anuais.txt permissoes.txt manuais.txt
#   scriptsextra.txt CheckGIS.SQL
#   componentes/   BIN_<v>.ZIP RPT_<v>.ZIP PERMISSOES_<v>.ZIP MANUAIS_<v>.ZIP
#   scripts/       SCRIPT_<origem>__<destino>.ZIP
#   scripts_anuais/ANUAL_<origem>__<destino>.ZIP
#   scriptsextra/  <nome>.zip
#   RECURSOS/      CRRuntime_12_4_mlb.msi CRRuntime_12_7_mlb.msi
# SAIDA (apagada e refeita): BIN_<VERSAO>.ZIP, os RPT/SCRIPT/ANUAL/PERMISSOES/MANUAIS até VERSAO,
#   CheckGIS.SQL, o CRRuntime da versão e ScriptsExtra/<nome>.zip (como o FormGerarOffline).
#
# Tudo vem das fontes de texto em fontes/; as DLLs são compiladas com `mcs` e os programas
# do produto (stubs/produto/<Nome>) com `dotnet build`. O resultado é determinístico.
import argparse
import concurrent.futures
import os
import re
import shutil
import subprocess
import sys
import tempfile
import zipfile
from pathlib import Path

AQUI = Path(__file__).resolve().parent
FONTES = AQUI / "fontes"
PRODUTO = AQUI.parent / "produto"

# Versões dos binários (BIN_<v>.ZIP). RPT, scripts, permissões e manuais são as pastas de fontes/.
VERSOES_BIN = ["12.0.0.0", "12.0.0.1", "12.0.0.2", "13.0.0.0"]
# Componentes que InstalarComponentesTasqueList regista, com o nome de ficheiro que lá tem.
COMPONENTES = ["MIROVANConceito.DLL", "MIROVANPrint.DLL", "MIROVANPrintNET.DLL", "GWMapasGIS.DLL",
               "CRUFLGW.DLL", "GWAux.dll", "Transfer3GCom.dll", "FiledocWrapperCOM.dll",
               "Redemption.dll", "GWCertToolsNET.dll"]
PROGRAMAS_BIN = ["GWServicoEventos", "SetupGWServer"]
PROGRAMA_PERMISSOES = "GWActualizaPermissoes"

# (lista, pasta de fontes, pasta no servidor)
LISTAS = [
    ("rpts.txt", "rpts", "componentes"),
    ("scripts.txt", "scripts", "scripts"),
    ("scripts_anuais.txt", "scripts_anuais", "scripts_anuais"),
    ("permissoes.txt", "permissoes", "componentes"),
    ("manuais.txt", "manuais", "componentes"),
]

DATA_ZIP = (2020, 1, 1, 0, 0, 0)
RX_VERSAO = re.compile(r"\d+(\.\d+)+")


def versao(nome, depois_de="__"):
    """Como o programa: a 1.ª versão do nome; para scripts, a origem (antes de "__") e o destino."""
    if depois_de in nome:
        origem, destino = nome.split(depois_de, 1)
        return (tuple(int(p) for p in RX_VERSAO.search(origem).group().split(".")),
                tuple(int(p) for p in RX_VERSAO.search(destino).group().split(".")))
    v = tuple(int(p) for p in RX_VERSAO.search(nome).group().split("."))
    return (v, v)


def ficheiros_de(pasta):
    """[(nome no zip, bytes)] de todos os ficheiros da pasta, com / como separador."""
    return [(p.relative_to(pasta).as_posix(), p.read_bytes())
            for p in sorted(pasta.rglob("*")) if p.is_file()]


def escrever_zip(destino, entradas):
    destino.parent.mkdir(parents=True, exist_ok=True)
    with zipfile.ZipFile(destino, "w") as z:
        for nome, dados in sorted(entradas):
            info = zipfile.ZipInfo(nome, DATA_ZIP)
            info.compress_type = zipfile.ZIP_DEFLATED
            info.create_system = 0
            info.external_attr = 0
            z.writestr(info, dados)


def escrever_lista(destino, nomes):
    destino.write_bytes("".join(n + "\r\n" for n in nomes).encode("ascii"))


def compilar_componente(tmp, ficheiro, v):
    pasta = tmp / "componentes" / v
    pasta.mkdir(parents=True, exist_ok=True)
    nome = ficheiro.rsplit(".", 1)[0]
    fonte_versao = pasta / (nome + ".Versao.cs")
    fonte_versao.write_text("internal static partial class Componente { public const string Nome = \"%s\";"
                            " public const string Versao = \"%s\"; }\n" % (nome, v))
    saida = pasta / ficheiro
    r = subprocess.run(["mcs", "-nologo", "-target:library", "-out:" + str(saida),
                        str(FONTES / "Componente.cs"), str(fonte_versao)],
                       stdout=subprocess.PIPE, stderr=subprocess.STDOUT, text=True)
    if r.returncode != 0:
        sys.exit("Falhou a compilação de %s %s:\n%s" % (ficheiro, v, r.stdout))
    return (ficheiro, saida.read_bytes())


def construir_programa(tmp, nome):
    """dotnet build do programa do produto; devolve [(nome, bytes)] do .exe, do .exe.config e das DLLs."""
    projecto = PRODUTO / nome / (nome + ".csproj")
    if not projecto.is_file():
        sys.exit("Falta o projecto %s (o substituto do programa %s.exe)." % (projecto, nome))
    saida = tmp / "produto" / nome
    env = dict(os.environ, DOTNET_CLI_TELEMETRY_OPTOUT="1", DOTNET_NOLOGO="1")
    # Sem .pdb: o .exe não leva o caminho do checkout e sai igual em qualquer pasta.
    r = subprocess.run(["dotnet", "build", "-nologo", "-c", "Release", "-p:DebugType=none", "--no-incremental",
                        str(projecto), "-o", str(saida)],
                       stdout=subprocess.PIPE, stderr=subprocess.STDOUT, text=True, env=env)
    if r.returncode != 0 or not (saida / (nome + ".exe")).is_file():
        sys.exit("Falhou o dotnet build de %s:\n%s" % (projecto, r.stdout))
    escolhidos = [nome + ".exe", nome + ".exe.config"] + sorted(p.name for p in saida.glob("*.dll"))
    return [(f, (saida / f).read_bytes()) for f in escolhidos if (saida / f).is_file()]


def gerar_servidor(dest):
    with tempfile.TemporaryDirectory(prefix="gerar-servidor-") as t:
        tmp = Path(t)
        programas = {n: construir_programa(tmp, n) for n in PROGRAMAS_BIN + [PROGRAMA_PERMISSOES]}
        with concurrent.futures.ThreadPoolExecutor(max_workers=os.cpu_count() or 2) as ex:
            dlls = {v: list(ex.map(lambda f, v=v: compilar_componente(tmp, f, v), COMPONENTES))
                    for v in VERSOES_BIN}

        # BIN_<v>.ZIP: componentes com a versão do pacote, programas do produto e GWConceito.txt.
        nomes_bin = []
        for v in VERSOES_BIN:
            entradas = dict(dlls[v])
            for n in PROGRAMAS_BIN:
                entradas.update(programas[n])
            for nome, dados in ficheiros_de(FONTES / "BIN"):
                entradas[nome] = dados.replace(b"@VERSAO@", v.encode())
            nome_zip = "BIN_%s.ZIP" % v
            escrever_zip(dest / "componentes" / nome_zip, entradas.items())
            nomes_bin.append(nome_zip)
        escrever_lista(dest / "versoes.txt", nomes_bin)

        # Uma pasta de fontes/<tipo>/ por zip; as permissões levam também o GWActualizaPermissoes.exe.
        for lista, tipo, pasta_servidor in LISTAS:
            nomes = []
            for pasta in sorted((FONTES / tipo).iterdir(), key=lambda p: (versao(p.name), p.name)):
                entradas = dict(ficheiros_de(pasta))
                if tipo == "permissoes":
                    entradas.update(programas[PROGRAMA_PERMISSOES])
                escrever_zip(dest / pasta_servidor / (pasta.name + ".ZIP"), entradas.items())
                nomes.append(pasta.name + ".ZIP")
            escrever_lista(dest / lista, nomes)

        # Scripts extra: .zip em minúsculas (UnzipScriptsExtraTasqueList procura "*.zip").
        nomes = []
        for pasta in sorted((FONTES / "scriptsextra").iterdir()):
            escrever_zip(dest / "scriptsextra" / (pasta.name + ".zip"), ficheiros_de(pasta))
            nomes.append(pasta.name + ".zip")
        escrever_lista(dest / "scriptsextra.txt", nomes)

        shutil.copyfile(FONTES / "CheckGIS.SQL", dest / "CheckGIS.SQL")
        shutil.copytree(FONTES / "RECURSOS", dest / "RECURSOS")


def gerar_pasta_offline(servidor, v, saida):
    """A pasta que o FormGerarOffline deixaria para a versão v (origem: a versão mais antiga)."""
    alvo = versao(v)[0]
    bin_zip = servidor / "componentes" / ("BIN_%s.ZIP" % v)
    saida.mkdir(parents=True)
    shutil.copyfile(bin_zip, saida / bin_zip.name)
    for lista, _, pasta_servidor in LISTAS:
        for nome in (servidor / lista).read_text().split():
            if versao(nome)[1] <= alvo:  # scripts: pelo destino; os outros: pela versão
                shutil.copyfile(servidor / pasta_servidor / nome, saida / nome)
    shutil.copyfile(servidor / "CheckGIS.SQL", saida / "CheckGIS.SQL")
    crr = "CRRuntime_12_4_mlb.msi" if alvo < (15, 0, 0, 0) else "CRRuntime_12_7_mlb.msi"
    shutil.copyfile(servidor / "RECURSOS" / crr, saida / crr)
    (saida / "ScriptsExtra").mkdir()
    for nome in (servidor / "scriptsextra.txt").read_text().split():
        shutil.copyfile(servidor / "scriptsextra" / nome, saida / "ScriptsExtra" / nome)


def gerar_instalacao(v, saida):
    """A pasta de instalação do GIS numa versão: os componentes e os programas do produto."""
    saida.mkdir(parents=True, exist_ok=True)
    with tempfile.TemporaryDirectory(prefix="gerar-instalacao-") as t:
        tmp = Path(t)
        entradas = [compilar_componente(tmp, f, v) for f in COMPONENTES]
        for n in PROGRAMAS_BIN:
            entradas += construir_programa(tmp, n)
        for nome, dados in entradas:
            (saida / nome).write_bytes(dados)


def verificar(pasta, marca):
    """Só se apaga uma pasta vazia ou de uma geração anterior (que tem `marca`)."""
    if pasta.exists() and any(pasta.iterdir()) and not list(pasta.glob(marca)):
        sys.exit("%s não está vazia e não parece gerada por este script; não a apago." % pasta)


def main():
    p = argparse.ArgumentParser(description="Gera o servidor de actualizações substituto (e uma pasta offline).")
    p.add_argument("dest", type=Path, help="pasta do servidor (apagada e refeita)")
    p.add_argument("--pasta", nargs=2, metavar=("VERSAO", "SAIDA"),
                   help="gera também a pasta offline da VERSAO em SAIDA (apagada e refeita)")
    p.add_argument("--instalacao", nargs=2, metavar=("VERSAO", "SAIDA"),
                   help="só escreve em SAIDA os componentes e programas de uma instalação na VERSAO")
    a = p.parse_args()
    if a.instalacao:
        gerar_instalacao(a.instalacao[0], Path(a.instalacao[1]).resolve())
        return
    dest = a.dest.resolve()
    verificar(dest, "versoes.txt")
    if a.pasta:
        saida = Path(a.pasta[1]).resolve()
        if a.pasta[0] not in VERSOES_BIN:
            sys.exit("Não há BIN_%s.ZIP (versões: %s)." % (a.pasta[0], ", ".join(VERSOES_BIN)))
        if saida == dest or dest in saida.parents or saida in dest.parents:
            sys.exit("A pasta offline tem de ficar fora do servidor.")
        verificar(saida, "BIN_*.ZIP")
        shutil.rmtree(saida, ignore_errors=True)
    shutil.rmtree(dest, ignore_errors=True)
    dest.mkdir(parents=True)
    gerar_servidor(dest)
    print("Servidor de actualizações gerado em %s" % dest)
    if a.pasta:
        gerar_pasta_offline(dest, a.pasta[0], saida)
        print("Pasta offline da versão %s gerada em %s" % (a.pasta[0], saida))


if __name__ == "__main__":
    main()
