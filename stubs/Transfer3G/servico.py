#!/usr/bin/env python3
# Substituto do web service Transfer3G (WebServiceConfigCli.asmx, namespace "WebServiceConfiguracoes")
# que o ActualizadorGis chama pelo proxy MIROVANWebServiceConfigCli/WebServiceConfigCli.cs.
# SOAP 1.1 (document/literal, wrapped) em 127.0.0.1, para qualquer caminho, com as operações
# SaveConfiguracao, GetComentarios e SavePCFile. Cada chamada fica guardada em --pasta:
#   NNNN_<Operacao>.json  operação, SOAPAction, caminho, cabeçalho AuthHeader e parâmetros
#   NNNN_SavePCFile.dat   o ficheiro do SavePCFile (PCWebParam.File descodificado de base64)
# Respostas: SaveConfiguracao -> "OK"; GetComentarios -> o SXMLComentarios guardado por último
# para o mesmo SServidor/SBaseDados ("" se nenhum); SavePCFile -> true se File veio em base64.
# Pedidos malformados têm resposta soap:Fault (HTTP 500).
#
# Uso: python3 servico.py --port PORTA --pasta PASTA
import argparse
import base64
import binascii
import json
import sys
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from pathlib import Path
from xml.sax.saxutils import escape

NS_SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
NS_SOAP12 = "http://www.w3.org/2003/05/soap-envelope"
NS = "WebServiceConfiguracoes"
# operação -> (elemento do parâmetro, campos do parâmetro)
OPERACOES = {
    "SaveConfiguracao": ("config", None),
    "GetComentarios": ("config", None),
    "SavePCFile": ("param", ["ServidorEntrada", "BaseDadosEntrada", "File"]),
}
CAMPOS_WEBPARAM = ["SServidor", "SBaseDados", "SXMLComentarios"]


class FalhaSoap(Exception):
    def __init__(self, mensagem, codigo="soap:Client"):
        super().__init__(mensagem)
        self.codigo = codigo


def q(nome):
    return "{%s}%s" % (NS, nome)


def texto(elemento, nome):
    """Texto do filho `nome` (None se o proxy o omitiu por ser null)."""
    filho = elemento.find(q(nome))
    return None if filho is None else (filho.text or "")


def ler_pedido(corpo):
    try:
        envelope = ET.fromstring(corpo)
    except ET.ParseError as e:
        raise FalhaSoap("XML inválido: %s" % e)
    if envelope.tag == "{%s}Envelope" % NS_SOAP12:
        raise FalhaSoap("Só SOAP 1.1 é suportado.", "soap:VersionMismatch")
    if envelope.tag != "{%s}Envelope" % NS_SOAP:
        raise FalhaSoap("O pedido não é um soap:Envelope.", "soap:VersionMismatch")
    corpo_soap = envelope.find("{%s}Body" % NS_SOAP)
    if corpo_soap is None or len(corpo_soap) == 0:
        raise FalhaSoap("soap:Body em falta ou vazio.")
    pedido = corpo_soap[0]
    operacao = pedido.tag.split("}", 1)[-1]
    if pedido.tag != q(operacao) or operacao not in OPERACOES:
        raise FalhaSoap("Operação desconhecida: %s" % pedido.tag)

    cabecalho = None
    cab = envelope.find("{%s}Header/%s" % (NS_SOAP, q("AuthHeader")))
    if cab is not None:
        cabecalho = {"SABC": texto(cab, "SABC"), "SXPTO": texto(cab, "SXPTO")}

    nome_param, campos = OPERACOES[operacao]
    param = pedido.find(q(nome_param))
    if param is None:
        raise FalhaSoap("Parâmetro %s em falta em %s." % (nome_param, operacao))
    if campos:
        valores = {c: texto(param, c) for c in campos}
    else:
        valores = {c: texto(param, c) for c in CAMPOS_WEBPARAM}
        lista = param.find(q("ListaQuerys"))
        valores["ListaQuerys"] = None if lista is None else [
            {"SNomeQuery": texto(item, "SNomeQuery"), "SXML": texto(item, "SXML")}
            for item in lista.findall(q("QueryXML"))]
    return operacao, cabecalho, {nome_param: valores}


def envelope(conteudo):
    return ('<?xml version="1.0" encoding="utf-8"?>'
            '<soap:Envelope xmlns:soap="%s" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"'
            ' xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>%s</soap:Body></soap:Envelope>'
            % (NS_SOAP, conteudo)).encode("utf-8")


def resposta(operacao, resultado):
    if isinstance(resultado, bool):
        valor = "true" if resultado else "false"
    else:
        valor = escape(resultado)
    return envelope('<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse>'
                    % (operacao, NS, operacao, valor, operacao, operacao))


def falha(erro):
    return envelope("<soap:Fault><faultcode>%s</faultcode><faultstring>%s</faultstring></soap:Fault>"
                    % (erro.codigo, escape(str(erro))))


class Arquivo:
    """Guarda as chamadas em ficheiros numerados e lembra os comentários gravados."""

    def __init__(self, pasta):
        self.pasta = pasta
        self.pasta.mkdir(parents=True, exist_ok=True)
        self.trinco = threading.Lock()
        self.numero = len(list(pasta.glob("*.json")))
        self.comentarios = {}
        for f in sorted(pasta.glob("*_SaveConfiguracao.json")):
            self._lembrar(json.loads(f.read_text(encoding="utf-8"))["parametros"]["config"])

    def _lembrar(self, config):
        self.comentarios[(config["SServidor"], config["SBaseDados"])] = config["SXMLComentarios"]

    def tratar(self, operacao, soapaction, caminho, cabecalho, parametros):
        with self.trinco:
            self.numero += 1
            base = "%04d_%s" % (self.numero, operacao)
            registo = {"operacao": operacao, "soapaction": soapaction, "caminho": caminho,
                       "cabecalho": cabecalho, "parametros": parametros}
            if operacao == "SaveConfiguracao":
                self._lembrar(parametros["config"])
                resultado = "OK"
            elif operacao == "GetComentarios":
                config = parametros["config"]
                resultado = self.comentarios.get((config["SServidor"], config["SBaseDados"])) or ""
            else:
                dados = "".join((parametros["param"]["File"] or "").split())
                try:
                    conteudo = base64.b64decode(dados, validate=True) if dados else None
                except (binascii.Error, ValueError):
                    conteudo = None
                resultado = conteudo is not None
                if conteudo is not None:
                    (self.pasta / (base + ".dat")).write_bytes(conteudo)
                    registo["ficheiro"] = base + ".dat"
                    registo["tamanho"] = len(conteudo)
                    parametros["param"]["File"] = "(base64, %d bytes em %s)" % (len(conteudo), base + ".dat")
            registo["resultado"] = resultado
            (self.pasta / (base + ".json")).write_text(
                json.dumps(registo, ensure_ascii=False, indent=2) + "\n", encoding="utf-8")
            return base, resultado


class Pedido(BaseHTTPRequestHandler):
    server_version = "Transfer3G-substituto/1.0"
    protocol_version = "HTTP/1.1"

    def _enviar(self, estado, corpo, tipo="text/xml; charset=utf-8"):
        self.send_response(estado)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(corpo)))
        self.end_headers()
        self.wfile.write(corpo)

    def do_GET(self):
        self._enviar(405, "Substituto do Transfer3G: só responde a POST SOAP 1.1.\n".encode("utf-8"),
                     "text/plain; charset=utf-8")

    def do_POST(self):
        corpo = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        soapaction = (self.headers.get("SOAPAction") or "").strip().strip('"')
        try:
            tipo = self.headers.get("Content-Type") or ""
            if not tipo.lower().startswith("text/xml"):
                raise FalhaSoap("Content-Type deve ser text/xml (SOAP 1.1), veio %r." % tipo)
            operacao, cabecalho, parametros = ler_pedido(corpo)
            if soapaction and soapaction != "%s/%s" % (NS, operacao):
                raise FalhaSoap("SOAPAction %r não corresponde à operação %s." % (soapaction, operacao))
            base, resultado = self.server.arquivo.tratar(operacao, soapaction, self.path, cabecalho, parametros)
            print("%s -> %r" % (base, resultado), flush=True)
            self._enviar(200, resposta(operacao, resultado))
        except FalhaSoap as erro:
            print("Falha SOAP: %s" % erro, flush=True)
            self._enviar(500, falha(erro))

    def log_message(self, formato, *args):
        pass


def main():
    p = argparse.ArgumentParser(description="Substituto do web service Transfer3G (SOAP 1.1).")
    p.add_argument("--port", type=int, required=True, help="porta em 127.0.0.1 (0 escolhe uma livre)")
    p.add_argument("--pasta", type=Path, required=True, help="pasta onde ficam as chamadas recebidas")
    a = p.parse_args()
    servidor = ThreadingHTTPServer(("127.0.0.1", a.port), Pedido)
    servidor.arquivo = Arquivo(a.pasta)
    print("A escutar em 127.0.0.1:%d" % servidor.server_address[1], flush=True)
    try:
        servidor.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())
