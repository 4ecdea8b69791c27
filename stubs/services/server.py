#!/usr/bin/env python3
# Stand-ins of the outside services that the program calls, in one process: an HTTP server
# on 127.0.0.1 ports 80, 443 (TLS) and 8084 that answers the code's hard-coded hosts by Host header
# (stubs/services/start.sh maps those names to 127.0.0.1 in /etc/hosts), the same services under
# http://127.0.0.1:8089/<service>/... for the hosts that the database or Web.config name, control
# routes for tests under http://127.0.0.1:8089/_stubs/..., and an SMTP server on 127.0.0.1:2525.
# Each service answers only the routes that the code calls, written from those calls. Messages go to
# RUN/outbox/<service>/, the state of the platforms to RUN/services/estado.json.
# Usage: python3 server.py RUN          (python3 server.py --nomes prints the host names)
import base64
import email.parser
import email.policy
import json
import math
import os
import re
import shutil
import socketserver
import sqlite3
import ssl
import subprocess
import sys
import tempfile
import threading
import unicodedata
import uuid
import xml.etree.ElementTree as ET
from datetime import datetime, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit
from xml.sax.saxutils import escape

sys.dont_write_bytecode = True
AQUI = os.path.dirname(os.path.abspath(__file__))
DADOS = os.path.join(AQUI, "dados")

# Host name (as the code writes it) -> service.
HOSTS = {
    "api.vendor.example": "licenca", "apiplus.vendor.example": "licenca", "oraculo.provedor.br.example": "licenca",
    "updates.vendor.example": "atualizacoes", "login.auth-service.example": "autenticacao",
    "login.microsoftonline.com": "microsoft", "oauth2.googleapis.com": "google-oauth", "metricas.example": "metricas",
    "gateway.notifica.example": "sms-notifica", "api.sms.example": "sms",
    "api.pjbank.com.br": "pjbank", "api.segware.com.br": "sigmacloud", "api.remoty.com.br": "remoty",
    "portal.monitoring.example": "sentinela", "historico.example": "sentinela",
    "devapitranpo.azurewebsites.net": "evbetor", "tranpointegration.azurewebsites.net": "evbetor",
    "api.allmanager.example": "allmanager", "portal.pingseguro.com.br": "seguro",
    "maps.googleapis.com": "geocoding", "viacep.com.br": "viacep", "onesignal.com": "onesignal",
    "api.beta.jalralix.app": "jalralix", "shortlink.example": "encurtador",
    "contaderecebimento.com.br": "contaderecebimento", "fileconverter.example": "conversor", "docconvert.example": "conversor",
}

trava = threading.RLock()
trava_soffice = threading.Lock()   # one LibreOffice at a time on its profile
estado = {}
contador = [5000]


def proximo():
    with trava:
        contador[0] += 1
        return contador[0]


def agora():
    return datetime.now()


# ---------------------------------------------------------------- request / answer helpers

class Pedido:
    def __init__(self, metodo, alvo, headers, corpo):
        partes = urlsplit(alvo)
        self.metodo, self.headers, self.corpo = metodo, headers, corpo
        self.partes = [unquote(s).strip() for s in partes.path.split("/") if s]
        self.query = {k: v[0] for k, v in parse_qs(partes.query, keep_blank_values=True).items()}
        self.tipo = headers.get("Content-Type") or ""

    @property
    def caminho(self):
        return "/".join(self.partes)

    def json(self):
        # Some callers hand AddJsonBody an already serialized string, which then goes as a JSON string.
        try:
            valor = json.loads(self.corpo.decode("utf-8-sig") or "null")
            return json.loads(valor) if isinstance(valor, str) and valor[:1] in "{[" else valor
        except ValueError:
            return None

    def campos(self):
        campos, arquivos = dict(self.query), {}
        if "multipart/" in self.tipo:
            msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
                b"Content-Type: " + self.tipo.encode() + b"\r\n\r\n" + self.corpo)
            for parte in msg.iter_parts() if msg.is_multipart() else []:
                nome = parte.get_param("name", header="content-disposition")
                dados = parte.get_payload(decode=True) or b""
                if parte.get_filename() is not None:
                    arquivos[nome] = (parte.get_filename(), dados)
                else:
                    campos[nome] = dados.decode("utf-8", "replace")
        elif "json" not in self.tipo:
            campos.update({k: v[0] for k, v in parse_qs(self.corpo.decode("utf-8", "replace"), keep_blank_values=True).items()})
        return campos, arquivos

    def basic(self):
        auth = self.headers.get("Authorization") or ""
        if auth.lower().startswith("basic "):
            try:
                return base64.b64decode(auth[6:]).decode("utf-8", "replace")
            except ValueError:
                return None
        return None

    def bearer(self):
        auth = self.headers.get("Authorization") or ""
        return auth[7:].strip() if auth.lower().startswith("bearer ") else ""


def js(valor, status=200, **extras):
    return status, json.dumps(valor, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8", extras


def texto(valor, status=200, tipo="text/plain; charset=utf-8"):
    return status, valor.encode("utf-8") if isinstance(valor, str) else valor, tipo, {}


NAO_ENCONTRADO = (404, b"Not Found", "text/plain", {})


def guardar_outbox(servico, registro, anexos=()):
    """Writes one message to RUN/outbox/<servico>/<time>-<n>.json; attachments beside it."""
    pasta = os.path.join(OUTBOX, servico)
    os.makedirs(pasta, exist_ok=True)
    base = f"{agora():%Y%m%d-%H%M%S-%f}-{proximo()}"
    nomes = []
    for nome, dados in anexos:
        arquivo = f"{base}-{re.sub(r'[^A-Za-z0-9._-]', '_', nome or 'anexo')}"
        with open(os.path.join(pasta, arquivo), "wb") as f:
            f.write(dados)
        nomes.append(arquivo)
    registro = dict(registro, servico=servico, recebidoEm=agora().isoformat(timespec="seconds"), **({"anexos": nomes} if nomes else {}))
    with open(os.path.join(pasta, base + ".json"), "w", encoding="utf-8") as f:
        json.dump(registro, f, ensure_ascii=False, indent=1)
    return base


def salvar_estado():
    with trava:
        temporario = os.path.join(SERV, "estado.json.tmp")
        with open(temporario, "w", encoding="utf-8") as f:
            json.dump(estado, f, ensure_ascii=False, indent=1)
        os.replace(temporario, os.path.join(SERV, "estado.json"))


def reiniciar_estado():
    with open(os.path.join(DADOS, "dados.json"), encoding="utf-8") as f:
        sementes = json.load(f)
    with trava:
        estado.clear()
        estado.update(sementes["plataformas"])
        estado.update({"pjbank": {"aprovados": [], "tokens": {}, "transacoes": {}}, "braspag": {"aprovados": []},
                       "mittu": {"tokens": [], "titulos": {}}, "microsoft": {"tokens": []}, "tokens": [],
                       "calendario": {}, "encurtador": {}, "metricas": [], "allmanager": [], "evbetor": {}})
        salvar_estado()
    return sementes


def igual(a, b):
    if a is None or b is None:
        return a is b
    if str(a).lower() == str(b).lower():
        return True
    try:
        return float(a) == float(b)
    except (TypeError, ValueError):
        return False


def digitos(t):
    return re.sub(r"\D", "", str(t or ""))


def normalizar(t):
    t = unicodedata.normalize("NFKD", str(t or "")).encode("ascii", "ignore").decode().lower()
    return re.sub(r"[^a-z0-9]+", " ", t).strip()


def novo_token():
    token = uuid.uuid4().hex
    with trava:
        estado["tokens"].append(token)
    return token


def token_valido(token):
    return bool(token) and token in estado["tokens"]


# ---------------------------------------------------------------- licence / contract service (always refuses)

def licenca(p):
    rota = p.caminho.lower()
    if rota.endswith("integraservice/versaofatcliente"):
        return js("")  # no contracted version for the unit
    if rota.endswith("existesegmento"):
        return js({"segmentoHabilitado": False, "mensagem": "Segmento não habilitado para a unidade."})
    if rota.endswith("api/kitmobile"):
        return js(False)  # the unit does not use the mobile kit
    if rota.endswith("painelindicadores/urlapi"):
        return js({"UrlApiPainelIndicadores": "", "versao": ""})
    if rota.endswith("integraservice/consultainfocliente"):
        return js({"mensagem": "Unidade sem contrato."}, 404)
    return NAO_ENCONTRADO


# ---------------------------------------------------------------- vendor update server, files

def arquivo_guardado(servico, caminho):
    for pasta in (os.path.join(SERV, "arquivos", servico), os.path.join(DADOS, "arquivos", servico)):
        alvo = os.path.normpath(os.path.join(pasta, caminho))
        if alvo.startswith(pasta + os.sep) and os.path.isfile(alvo):
            with open(alvo, "rb") as f:
                return f.read()
    return None


def guardar_arquivo(servico, caminho, dados):
    """Keeps a file where arquivo_guardado finds it (RUN/services/arquivos/<service>/<path>); None for a path outside it."""
    pasta = os.path.join(SERV, "arquivos", servico)
    alvo = os.path.normpath(os.path.join(pasta, caminho))
    if not alvo.startswith(pasta + os.sep):
        return None
    os.makedirs(os.path.dirname(alvo), exist_ok=True)
    with open(alvo, "wb") as f:
        f.write(dados)
    return alvo


def servir_arquivo(servico, caminho, tipo):
    dados = arquivo_guardado(servico, caminho)
    return NAO_ENCONTRADO if dados is None else (200, dados, tipo, {})


def atualizacoes(p):
    return servir_arquivo("atualizacoes", p.caminho, "text/plain; charset=utf-8")


def seguro(p):
    # GET certificado/download/{codCliente}: the customer's insurance certificate PDF.
    if p.metodo == "GET" and p.caminho.lower().startswith("certificado/download/"):
        return servir_arquivo("seguro", "certificado/download/" + p.partes[-1] + ".pdf", "application/pdf")
    return NAO_ENCONTRADO


def contaderecebimento(p):
    # the portal appends "&nunca_atualizar_boleto=1" to a slip's link (Boleto.cs, ConsultarBoletosQuery): a query, not the path
    return servir_arquivo("contaderecebimento", p.caminho.split("&")[0], "application/pdf")


def encurtador(p):
    # POST api/item {"Data": url} -> "https://shortlink.example/<code>"; GET <code> -> redirect.
    if p.metodo == "POST" and p.caminho.lower() == "api/item":
        url = (p.json() or {}).get("Data")
        if not url:
            return js({"message": "Data is required"}, 400)
        numero, codigo = proximo(), ""
        while numero:
            numero, resto = divmod(numero, 62)
            codigo += "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ"[resto]
        with trava:
            estado["encurtador"][codigo] = url
            salvar_estado()
        return js("https://shortlink.example/" + codigo)
    if p.metodo == "GET" and len(p.partes) == 1 and p.partes[0] in estado["encurtador"]:
        return 302, b"", "text/plain", {"Location": estado["encurtador"][p.partes[0]]}
    return NAO_ENCONTRADO


def conversor(p):
    # POST api/WordFiles (multipart "file"): an .odt comes back as .docx, anything else as .pdf, made by LibreOffice
    # (soffice --headless --convert-to); the answer {"file": ".../Arquivos/<n>/<name>"} names it; GET Arquivos/... serves it.
    if p.metodo == "GET" and p.partes[:1] == ["Arquivos"]:
        return servir_arquivo("conversor", "/".join(p.partes[1:]), "application/octet-stream")
    if p.metodo != "POST" or p.caminho.lower() != "api/wordfiles":
        return NAO_ENCONTRADO
    nome, dados = p.campos()[1].get("file", (None, None))
    if not nome:
        return js({"message": "file is required"}, 400)
    nome = re.sub(r"[^A-Za-z0-9._-]", "_", os.path.basename(nome.replace("\\", "/")))
    formato = "docx" if nome.lower().endswith(".odt") else "pdf"
    pasta = os.path.join(SERV, "arquivos", "conversor", uuid.uuid4().hex)
    os.makedirs(pasta)
    with tempfile.TemporaryDirectory() as tmp, trava_soffice:
        with open(os.path.join(tmp, nome), "wb") as f:
            f.write(dados)
        feito = subprocess.run(["soffice", "--headless", "-env:UserInstallation=file://" + os.path.join(SERV, "libreoffice"),
                                "--convert-to", formato, "--outdir", pasta, os.path.join(tmp, nome)], capture_output=True, timeout=120)
    saida = os.path.splitext(nome)[0] + "." + formato
    if not os.path.isfile(os.path.join(pasta, saida)):
        shutil.rmtree(pasta, ignore_errors=True)
        return js({"message": "conversion failed: " + (feito.stderr or feito.stdout).decode("utf-8", "replace")}, 500)
    return js({"file": f"http://{p.headers.get('Host') or '127.0.0.1'}/Arquivos/{os.path.basename(pasta)}/{saida}"})


# ---------------------------------------------------------------- sign-in services

def autenticacao(p):
    # POST api/v1/autenticacao/autenticar (email, senha, identificadorAplicacao)
    if p.caminho.lower() != "api/v1/autenticacao/autenticar" or p.metodo != "POST":
        return NAO_ENCONTRADO
    campos, _ = p.campos()
    conta = next((c for c in SEMENTES["contas"] if c["email"].lower() == campos.get("email", "").lower()), None)
    if conta and conta["senha"] == campos.get("senha") and campos.get("identificadorAplicacao"):
        return js({"success": True, "message": "Usuário autenticado."})
    return js({"success": False, "message": "E-mail ou senha inválidos."}, 401)


def microsoft(p):
    # POST {tenant}/oauth2/v2.0/token, grant_type=refresh_token
    if not p.caminho.lower().endswith("oauth2/v2.0/token"):
        return NAO_ENCONTRADO
    campos, _ = p.campos()
    if campos.get("grant_type") != "refresh_token" or not campos.get("refresh_token") or not campos.get("client_id"):
        return js({"error": "invalid_grant", "error_description": "The refresh token or the client id is missing."}, 400)
    acesso = "ms-" + uuid.uuid4().hex
    with trava:
        estado["microsoft"]["tokens"].append(acesso)
    return js({"token_type": "Bearer", "scope": campos.get("scope", ""), "expires_in": 3600, "ext_expires_in": 3600,
               "access_token": acesso, "refresh_token": "ms-refresh-" + uuid.uuid4().hex})


def google_oauth(p):
    # POST /token (service-account assertion)
    campos, _ = p.campos()
    if p.caminho.lower() != "token" or not campos.get("grant_type"):
        return js({"error": "invalid_request"}, 400)
    return js({"access_token": "ya29.stand-in-" + uuid.uuid4().hex, "expires_in": 3599, "token_type": "Bearer"})


def metricas(p):
    if p.metodo != "POST" or p.caminho.lower() != "v2/acessos/loginout":
        return NAO_ENCONTRADO
    with trava:
        estado["metricas"].append(p.json())
        salvar_estado()
    return js({"mensagem": "Acesso registrado."})


def allmanager(p):
    if p.metodo != "PUT" or p.caminho.lower() != "users":
        return NAO_ENCONTRADO
    if not p.headers.get("x-access-token"):
        return js({"message": "No token provided."}, 401)
    with trava:
        estado["allmanager"].append(p.json())
        salvar_estado()
    return js({"message": "Usuário atualizado."})


# ---------------------------------------------------------------- billing and payment (declined unless a test approved)

def pjbank(p):
    partes, corpo = [s.lower() for s in p.partes], p.json() or {}
    pj = estado["pjbank"]
    recusa = {"status": 400, "msg": "Cartão não autorizado pela operadora."}
    if len(partes) < 3 or partes[0] != "recebimentos":
        return NAO_ENCONTRADO
    if partes[2] == "tokens" and len(partes) == 3 and p.metodo == "POST":
        cartao = digitos(corpo.get("numero_cartao"))
        if cartao not in pj["aprovados"]:
            return js(recusa, 400)
        token = uuid.uuid4().hex
        with trava:
            pj["tokens"][token] = cartao
            salvar_estado()
        return js({"status": 201, "msg": "Cartão tokenizado.", "token_cartao": token}, 201)
    if partes[2] == "tokens" and len(partes) == 4 and p.metodo == "PUT":
        if pj["tokens"].get(p.partes[3]) not in pj["aprovados"]:
            return js(recusa, 400)
        return js({"status": 200, "msg": "Cartão válido.", "token_cartao": p.partes[3]})
    if partes[2] == "transacoes" and len(partes) == 3 and p.metodo == "POST" and not corpo.get("token_cartao") and not corpo.get("numero_cartao"):
        return js(pjbank_boleto(p.partes[1], corpo), 201)
    if partes[2] == "transacoes" and len(partes) == 3 and p.metodo == "POST":
        token = corpo.get("token_cartao")
        cartao = pj["tokens"].get(token) if token else digitos(corpo.get("numero_cartao"))
        if cartao not in pj["aprovados"]:
            return js({"status": "400", "msg": "Transação não autorizada.", "statuscartao": "400", "autorizada": "0"}, 400)
        if not token:
            token = uuid.uuid4().hex
            pj["tokens"][token] = cartao
        valor, momento, tid = str(corpo.get("valor", "0.00")), agora(), str(proximo())
        transacao = {
            "status": "201", "msg": "Sucesso.", "statuscartao": "200", "tid": tid, "tid_conciliacao": tid,
            "token_cartao": token, "cartao_truncado": "************" + cartao[-4:], "valor": valor,
            "dados_parcela": [{"parcela": "1", "valor": valor, "valor_liquido": valor}],
            "tarifa": "0.00", "tarifa_transacao": "0.00", "tarifa_antecipacao": "0.00", "taxa": "0.00",
            "data_transacao": f"{momento:%m/%d/%Y}", "hora_transacao": f"{momento:%H:%M:%S}",
            "previsao_credito": f"{momento + timedelta(days=30):%m/%d/%Y}", "autorizacao": tid[-6:].zfill(6), "autorizada": "1"}
        with trava:
            pj["transacoes"][tid] = dict(transacao, cancelada=False)
            salvar_estado()
        return js(transacao, 201)
    if partes[2] == "transacoes" and len(partes) == 4 and p.metodo == "GET":
        # a slip of the account (credencial) by its id_unico, with its PIX code: what a test put in
        # POST /_stubs/estado/pjbank/boletos {"credencial", "id_unico", "pix", ...}
        boletos = [b for b in pj.get("boletos", []) if str(b.get("credencial")) == p.partes[1] and str(b.get("id_unico")) == p.partes[3]]
        return js(boletos) if boletos else js({"status": "404", "msg": "Transação não encontrada."}, 404)
    if partes[2] == "transacoes" and len(partes) == 4 and p.metodo == "DELETE":
        transacao = pj["transacoes"].get(p.partes[3])
        if not transacao or transacao["cancelada"]:
            return js({"status": "404", "msg": "Transação não encontrada."}, 404)
        with trava:
            transacao["cancelada"] = True
            salvar_estado()
        return js({"status": "200", "msg": "Transação cancelada."})
    return NAO_ENCONTRADO


def pjbank_boleto(credencial, corpo):
    """Issues a slip (a POST to transacoes with no card): bank 033, its number as the free field, the due factor and value
    of the request in the line; the PDF is kept where the contaderecebimento stand-in serves it."""
    numero, id_unico = proximo(), uuid.uuid4().hex
    vencimento = datetime.strptime(str(corpo.get("vencimento")), "%m/%d/%Y")
    fator = ((vencimento - datetime(1997, 10, 7)).days - 1000) % 9000 + 1000
    valor, livre = f"{round(float(corpo.get('valor') or 0) * 100):010d}", f"{numero:025d}"
    resto = sum(int(d) * (2 + i % 8) for i, d in enumerate(reversed(f"0339{fator}{valor}{livre}"))) % 11
    dv = str(11 - resto if 1 < resto else 1)

    def mod10(t):
        soma = sum(sum(divmod(int(d) * (2 - i % 2), 10)) for i, d in enumerate(reversed(t)))
        return t + str(-soma % 10)
    campos = [mod10("0339" + livre[:5]), mod10(livre[5:15]), mod10(livre[15:])]
    linha = " ".join(f"{c[:5]}.{c[5:]}" for c in campos) + f" {dv} {fator}{valor}"
    boleto = {"status": "201", "msg": "Sucesso.", "nossonumero": str(numero), "id_unico": id_unico, "banco_numero": "033",
              "linkBoleto": f"https://contaderecebimento.com.br/boletos/{id_unico}.pdf", "linhaDigitavel": linha}
    pdf = pdf_texto(["PJBank - boleto " + str(numero), "Pagador: " + str(corpo.get("nome_cliente") or ""),
                     f"Vencimento: {vencimento:%d/%m/%Y}  Valor: {int(valor) / 100:.2f}", linha])
    guardar_arquivo("contaderecebimento", "boletos/" + id_unico + ".pdf", pdf)
    with trava:
        estado["pjbank"].setdefault("boletos", []).append(dict(corpo, credencial=credencial, **boleto))
        salvar_estado()
    return boleto


def pdf_texto(linhas):
    """A one-page PDF with the lines in Helvetica (cp1252: one byte a character, so offsets are string lengths)."""
    texto = "BT /F1 12 Tf 50 790 Td 18 TL " + " ".join("(%s) '" % re.sub(r"([()\\])", r"\\\1", l) for l in linhas) + " ET"
    objetos = ["<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
               "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
               "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>", f"<</Length {len(texto)}>>stream\n{texto}\nendstream"]
    pdf, posicoes = "%PDF-1.4\n", []
    for n, objeto in enumerate(objetos, 1):
        posicoes.append(len(pdf))
        pdf += f"{n} 0 obj\n{objeto}\nendobj\n"
    pdf += "xref\n0 6\n0000000000 65535 f \n" + "".join(f"{x:010d} 00000 n \n" for x in posicoes)
    return (pdf + f"trailer\n<</Size 6/Root 1 0 R>>\nstartxref\n{pdf.rindex('xref')}\n%%EOF\n").encode("cp1252", "replace")


def mittu(p):
    # {MittuEndereço}/aptcob/gerarToken | registrarTitulo | atualizarTitulo. Slips are registered
    # as open (unpaid); nothing here ever pays one.
    acao = p.partes[-1].lower() if p.partes else ""
    if acao == "gerartoken":
        campos, _ = p.campos()
        if not (p.headers.get("Authorization") or "").lower().startswith("basic ") or not campos.get("username") or not campos.get("password"):
            return js({"result": "Usuário ou senha inválidos."}, 401)
        return js({"access_token": novo_token(), "token_type": "bearer", "expires_in": 3600})
    if acao in ("registrartitulo", "atualizartitulo"):
        if not token_valido(p.bearer()):
            return js({"cdErro": "401", "msgErro": "Token inválido ou expirado."}, 401)
        corpo = p.json() or {}
        numero = str(corpo.get("nuTitulo", ""))
        if acao == "registrartitulo" and len(digitos(str(corpo.get("nuCpfcnpjPagador", "")))) not in (11, 14):
            return js({"cdErro": "422", "msgErro": "CPF/CNPJ do pagador inválido."}, 422)
        with trava:
            titulos = estado["mittu"]["titulos"]
            if acao == "registrartitulo":
                titulos[numero] = dict(corpo, situacao="EM ABERTO")
            elif numero in titulos:
                titulos[numero]["situacao"] = "BAIXADO"
            salvar_estado()
        return js({"cdErro": "0", "msgErro": "", "nuTitulo": numero, "nuTituloGerado": numero,
                   "situacao": titulos.get(numero, {}).get("situacao", "")})
    return NAO_ENCONTRADO


def braspag(p):
    sys.path.insert(0, os.path.join(AQUI, "..", "braspag"))
    import pagador
    acao = (p.headers.get("SOAPAction") or "").strip('"').rsplit("/", 1)[-1]
    status, resposta = pagador.responder(acao, p.corpo.decode("utf-8", "replace"), estado["braspag"]["aprovados"])
    return status, resposta, "text/xml; charset=utf-8", {}


# ---------------------------------------------------------------- platforms that command other machines

def sigmacloud(p):
    """REST store: /v{n}/{type}/{id}/{type}/... Items keep the path's parents; lists filter by them
    and by the query fields the items have (events by the days from startDate to endDate); start/pause/close act on the item before them."""
    if not p.headers.get("Authorization"):
        return js({"status": 401, "messageKey": "unauthorized", "message": "Token inválido."}, 401)
    segmentos = p.partes[1:] if p.partes and re.fullmatch(r"v\d+", p.partes[0]) else p.partes
    pares = []
    for s in segmentos:
        if pares and pares[-1][1] is None and re.search(r"\d", s):
            pares[-1] = (pares[-1][0], s)
        else:
            pares.append((s, None))
    if not pares:
        return NAO_ENCONTRADO
    loja = estado["sigmacloud"]
    corpo = p.json()

    def singular(tipo):
        return tipo[:-3] + "y" if tipo.endswith("ies") else tipo[:-1] if tipo.endswith("s") else tipo

    def chave(tipo):
        return re.sub(r"(?<!^)([A-Z])", r"_\1", singular(tipo)).lower()

    def erro(status, chave_msg, mensagem):
        return js({"status": status, "messageKey": chave_msg, "message": mensagem}, status)

    def achar(tipo, ident):
        return next((i for i in loja.setdefault(tipo, []) if igual(i.get("id"), ident)), None)

    def saida(item, tipo_pai=None):
        resultado = {k: v for k, v in item.items() if not k.startswith("_")}
        for tipo, itens in loja.items() if tipo_pai else ():
            lista = [saida(i) for i in itens if igual(i.get("_pais", {}).get(tipo_pai), item["id"])]
            if lista and tipo not in resultado:
                resultado[tipo] = lista
        return resultado

    def pertence(item, pais):
        for nome, ident in pais.items():
            s = singular(nome)
            if not any(igual(v, ident) for v in (item.get("_pais", {}).get(nome), item.get(s), item.get(s + "Id")) if v is not None):
                return False
        return True

    def novo(tipo, dados, pais):
        item = dict(dados if isinstance(dados, dict) else {})
        item.setdefault("id", proximo())
        item["_pais"] = pais
        loja.setdefault(tipo, []).append(item)
        return item

    tipo, ident = pares[-1]
    pais = {n: i for n, i in pares[:-1] if i is not None}
    with trava:
        for nome, pai in pais.items():
            if loja.get(nome) and achar(nome, pai) is None:
                return erro(404, chave(nome) + "_not_found", "Registro não encontrado.")
        if tipo in ("start", "pause", "close") and len(pares) >= 2 and pares[-2][1] is not None:
            alvo_tipo, alvo_id = pares[-2]
            alvo = achar(alvo_tipo, alvo_id)
            if alvo is None:
                return erro(404, chave(alvo_tipo) + "_not_found", "Registro não encontrado.")
            if alvo_tipo == "serviceOrders":
                if alvo.get("status") == "CLOSED":
                    return erro(400, "service_order_illegal_status_change", "A OS já está fechada.")
                if any(a.get("status") != 13 for a in loja.get("activities", []) if igual(a["_pais"].get("serviceOrders"), alvo["id"])):
                    return erro(400, "service_order_has_opened_activities", "A OS tem atividades abertas.")
                alvo["status"] = "CLOSED"
            else:
                novo_status = {"start": 11, "pause": 12, "close": 13}[tipo]
                if alvo.get("status") == novo_status or alvo.get("status") == 13:
                    return erro(400, "service_order_activity_illegal_status_change" if tipo == "close" else "service_order_illegal_status_change",
                                "Mudança de estado inválida.")
                alvo["status"] = novo_status
                alvo.update(corpo if isinstance(corpo, dict) else {})
            salvar_estado()
            return js(saida(alvo))
        if p.metodo == "GET":
            if ident is not None:
                item = achar(tipo, ident)
                return js(saida(item, tipo)) if item else erro(404, chave(tipo) + "_not_found", "Registro não encontrado.")
            lista = []
            # events: startDate..endDate of the query is a range of days, held against each event's startDate
            de, ate = (p.query.pop(k, "")[:10] for k in ("startDate", "endDate")) if tipo == "events" else ("", "")
            for item in loja.get(tipo, []):
                chaves = {k.lower(): k for k in item}
                if (pertence(item, pais) and (tipo != "events" or de <= str(item.get("startDate"))[:10] <= (ate or "9999"))
                        and all(igual(item[chaves[k.lower()]], v) for k, v in p.query.items() if k.lower() in chaves)):
                    lista.append(saida(item))
            return js(lista)
        if p.metodo == "POST" and ident is None:
            if tipo == "zones" and any(pertence(z, pais) and igual(z.get("zoneCode"), (corpo or {}).get("zoneCode")) for z in loja.get("zones", [])):
                return erro(400, "duplicated_zone", "Zona já cadastrada.")
            item = novo(tipo, corpo, pais)
            if tipo == "userAndContacts":   # the platform's own fields of a person: v1 adds contacts, v2 panel users
                item.setdefault("showUserAsContact", p.partes[:1] == ["v1"])
                item.setdefault("partitions", {"allPartitions": False, "codeAllPartitions": None, "partitions": []})
            if tipo == "serviceOrders":
                item.update(serviceOrderNumber=item["id"], status="OPEN", openingDate=agora().isoformat(timespec="seconds"))
                novo("activities", {"serviceOrderId": item["id"], "serviceOrderNumber": item["id"],
                                    "technicianId": item.get("technicianId"), "status": 10}, {"serviceOrders": item["id"]})
            salvar_estado()
            return js(saida(item), 201)
        if p.metodo == "PUT":
            item = achar(tipo, ident) if ident is not None else next((i for i in loja.get(tipo, []) if pertence(i, pais)), None)
            if item is None and ident is not None:
                return erro(404, chave(tipo) + "_not_found", "Registro não encontrado.")
            item = item or novo(tipo, {}, pais)
            item.update(corpo if isinstance(corpo, dict) else {})
            salvar_estado()
            return js(saida(item))
        if p.metodo == "DELETE" and ident is not None:
            item = achar(tipo, ident)
            if item is None:
                return erro(404, chave(tipo) + "_not_found", "Registro não encontrado.")
            loja[tipo].remove(item)
            salvar_estado()
            return js({})
    return NAO_ENCONTRADO


def remoty(p):
    # Base .../RemotyApi/api/manager/v1/; "not found" is {"idResult":135} as the code expects.
    partes = p.partes
    for i, s in enumerate(partes):
        if s.lower() == "v1" and i > 0 and partes[i - 1].lower() == "manager":
            partes = partes[i + 1:]
            break
    if not p.headers.get("Authorization"):
        return js({"idResult": 401, "result": "Token inválido."}, 401)
    r, corpo = estado["remoty"], p.json() or {}
    nada = js({"idResult": 135, "result": "Registro não encontrado."})
    rota, args = (partes[0].lower(), partes[1:]) if partes else ("", [])

    def ok(msg):
        salvar_estado()
        return js({"idResult": 1, "result": msg})

    def por(lista, campo, valor):
        return next((x for x in r[lista] if igual(x.get(campo), valor)), None)

    def equipamento(args):
        if len(args) == 2:
            return next((e for e in r["equipments"] if igual(e["nmAccount"], args[0]) and igual(e["partition"], args[1])), None)
        os_ = por("serviceOrders", "idServiceOrder", args[0]) if args else None
        return os_ and por("equipments", "idEquipment", os_["idEquipment"])

    def da_central(lista):
        return [x for x in r[lista] if igual(x.get("idEquipment"), args[0] if args else None)] or None

    with trava:
        if rota == "maintenanceserviceorder" and p.metodo == "PUT":
            eq = equipamento(args)
            if eq is None:
                return nada
            eq.update(flMaintenance=bool((corpo.get("equipment") or {}).get("flMaintenance")), tmMaintenance=corpo.get("tmMaintenance"))
            return ok("Manutenção da central atualizada.")
        if rota == "equipment" and p.metodo == "GET":
            eqs = [e for e in r["equipments"] if len(args) == 2 and igual(e["nmAccount"], args[0]) and igual(e["partition"], args[1])]
            return js({"equipments": eqs}) if eqs else nada
        if rota in ("serviceorder", "changeserviceorderstatus", "closeserviceorder") and args:
            os_ = por("serviceOrders", "idServiceOrder", args[0])
            if os_ is None:
                return nada
            if rota == "serviceorder" and p.metodo == "GET":
                return js([dict(os_, equipment=por("equipments", "idEquipment", os_["idEquipment"]))])
            status = 4 if rota == "closeserviceorder" else corpo.get("idServiceOrderStatus")
            nomes = {1: "Aberta", 2: "Em atendimento", 3: "Cancelada", 4: "Fechada"}
            os_["serviceOrderStatus"] = {"idServiceOrderStatus": status, "nmServiceOrderStatus": nomes.get(status, "")}
            if rota == "closeserviceorder":
                os_["closing"] = corpo
            return ok("Status da OS atualizado.")
        if rota == "equipmentevent" and p.metodo == "GET":
            periodo = args[:1] == ["period"] and len(args) == 4
            ident = args[1] if periodo else (args[0] if args else None)
            eventos = []
            for ev in r["events"]:
                dia = datetime.strptime(ev["dtEventFormatted"], "%d/%m/%Y %H:%M:%S").strftime("%Y-%m-%d")
                if igual(ev["idEquipment"], ident) and (not periodo or args[2] <= dia <= args[3]):
                    eventos.append(ev)
            return js(eventos) if eventos else nada
        if rota in ("equipmentusers", "equipmentzone", "equipmentdevices"):
            lista, campo = {"equipmentusers": ("users", "idPassword"), "equipmentzone": ("zones", "idEquipmentZone"),
                            "equipmentdevices": ("devices", "idDevice")}[rota]
            if p.metodo == "GET":
                itens = da_central(lista)
                return js(itens) if itens else nada
            if p.metodo == "POST" and rota == "equipmentdevices":
                dispositivo = dict(corpo.get("device") or {}, idDevice=proximo(), idEquipment=(corpo.get("equipment") or {}).get("idEquipment"))
                r["devices"].append(dispositivo)
                return ok("Contato cadastrado.")
            item = por(lista, campo, args[0]) if args else None
            if p.metodo == "PUT" and item is not None:
                item.update({k: v for k, v in corpo.items() if k != campo})
                return ok("Registro atualizado.")
            return nada
        if rota == "devicegroup" and p.metodo == "GET":
            return js(r["deviceGroups"])
    return NAO_ENCONTRADO


def sentinela(p):
    # .../apisentinela/contas/manutencao/{conta}, historicos/eventos/{conta}/{de}/{ate}, historicos/personalizacao/{conta}
    partes = p.partes[1:] if p.partes and p.partes[0].lower() == "apisentinela" else p.partes
    rota, s = "/".join(x.lower() for x in partes[:2]), estado["sentinela"]
    with trava:
        if rota == "contas/manutencao" and p.metodo == "PUT" and len(partes) == 3:
            achado = re.search(rb'name="status"\r?\n\r?\n([^\r\n]*)', p.corpo)
            status = achado.group(1).decode() if achado else p.campos()[0].get("status")
            if status is None:
                return js({"code": 400, "mensagem": "Informe o status."}, 400)
            s["manutencao"][partes[2]] = status
            salvar_estado()
            return js({"code": 200, "mensagem": "Status de manutenção da conta atualizado.", "conta": partes[2], "status": status})
        if rota == "historicos/eventos" and p.metodo == "GET" and len(partes) == 5:
            de, ate = partes[3][:10], partes[4][:10]
            eventos = [e for e in s["eventos"] if igual(e["conta"], partes[2]) and de <= e["data"][:10] <= ate]
            return js({"code": 200, "eventos": eventos})
        if rota == "historicos/personalizacao" and p.metodo == "GET" and len(partes) == 3:
            return js({"code": 200, "personalizacoes": [x for x in s["personalizacoes"] if igual(x["conta"], partes[2])]})
    return NAO_ENCONTRADO


def evbetor(p):
    # tranpointegration: POST /ServiceOrder; devapitranpo: GET/PUT /v1/orderServices/{id}
    if not p.headers.get("Authorization"):
        return js({"errorMessages": ["Unauthorized"]}, 401)
    rota, ordens = p.caminho.lower(), estado["evbetor"]
    with trava:
        if rota == "serviceorder" and p.metodo == "POST":
            ident = str(proximo())
            ordens[ident] = dict(p.json() or {}, id=ident, status="A")
            salvar_estado()
            return js(json.dumps({"id": ident}))  # the platform answers the JSON as a quoted string
        achado = re.fullmatch(r"v1/orderservices/([^/]+)", rota)
        if achado:
            ordem = ordens.get(p.partes[-1])
            if ordem is None:
                return js({"errorMessages": [f"Order service {p.partes[-1]} not found"]}, 404)
            if p.metodo == "GET":
                return js(ordem)
            if p.metodo == "PUT":
                ordem.update({k: v for k, v in (p.json() or {}).items() if k != "id"})
                salvar_estado()
                return 204, b"", "text/plain", {}
    return NAO_ENCONTRADO


def sowill(p):
    # {ConexãoSigma.Servidor}/ws_integrador/<acao>.php, all POST with a JSON body carrying "token".
    acao, corpo, s = (p.partes[-1].lower() if p.partes else ""), p.json() or {}, estado["sowill"]
    if p.metodo != "POST" or not acao.endswith(".php"):
        return NAO_ENCONTRADO
    if not corpo.get("token"):
        return js({"resposta": "erro", "mensagem": "Token inválido."}, 401)
    nao_encontrado = js({"resposta": "nao encontrado", "mensagem": "Nenhum registro encontrado."}, 404)
    with trava:
        if acao == "search_accounts.php":
            contas = [c for c in s["contas"] if igual(c["pc"], corpo.get("pc")) and igual(c["partition"], corpo.get("partition"))]
            return js(contas) if contas else nao_encontrado
        if acao == "test_mode.php":
            conta = next((c for c in s["contas"] if igual(c["id"], corpo.get("id_cliente"))), None)
            if conta is None:
                return js({"resposta": "erro", "mensagem": "Conta não encontrada."}, 404)
            conta["modo_teste"] = agora().isoformat(timespec="seconds")
            salvar_estado()
            return js({"resposta": "ok", "mensagem": "Manutenção gerada"})
        if acao == "return_events.php":   # the account's events since datahora_inicial (tests add them to estado.sowill.eventos)
            eventos = [e for e in s.get("eventos", []) if igual(e.get("ClientID"), corpo.get("ClientID"))
                       and str(e.get("datahora", "")) >= str(corpo.get("datahora_inicial") or "")]
            return js(eventos) if eventos else nao_encontrado
        if acao in ("return_users.php", "return_zones.php"):
            lista, conta = ("usuarios", corpo.get("cliente")) if acao == "return_users.php" else ("zonas", corpo.get("ClientID"))
            itens = [x for x in s[lista] if igual(x.get("id"), conta)]
            return js(itens) if itens else nao_encontrado
        if acao in ("update_user.php", "update_zone.php"):
            lista = "usuarios" if acao == "update_user.php" else "zonas"
            item = next((x for x in s[lista] if corpo.get("registro") and igual(x.get("id"), corpo.get("id")) and igual(x.get("registro"), corpo.get("registro"))), None)
            dados = {k: v for k, v in corpo.items() if k != "token"}
            if item is None:
                s[lista].append(dict(dados, registro=str(proximo())))
                salvar_estado()
                return js({"resposta": "Cadastrado com sucesso"}, 201)
            item.update(dados)
            salvar_estado()
            return js({"resposta": "Atualizado com sucesso"})
    return NAO_ENCONTRADO


def numerica(a, b):
    """Collation of the Moni columns kept as text but compared as numbers when both are (Particao '01' = 01)."""
    try:
        a, b = float(a), float(b)
    except ValueError:
        pass
    return (a > b) - (a < b)


def moni(p):
    # {ConexãoSigma.Banco}/LerDados | ExecutarComando | ConsultarEventos | ConsultarEventosModoTeste:
    # the monitoring server runs the SQL it gets on its own database (here SQLite, RUN/services/moni.db).
    acao, corpo = (p.partes[-1] if p.partes else ""), p.json() or {}
    if p.metodo != "POST" or acao not in ("LerDados", "ExecutarComando", "ConsultarEventos", "ConsultarEventosModoTeste"):
        return NAO_ENCONTRADO
    if not p.basic():
        return js({"Mensagem": "Usuário ou senha inválidos."}, 401)
    sem_registros = [{"Resultado": "Sem registros"}]
    with trava, sqlite3.connect(os.path.join(SERV, "moni.db")) as banco:
        banco.create_collation("NUMERICA", numerica)
        banco.row_factory = sqlite3.Row
        try:
            if acao == "LerDados":
                linhas = [dict(l) for l in banco.execute(corpo.get("Comando") or "")]
                return js(linhas or sem_registros)
            if acao == "ExecutarComando":
                afetados = banco.execute(corpo.get("Comando") or "").rowcount
                return js({"Registros": afetados, "Mensagem": "Comando executado." if afetados else "Nenhum registro afetado."})
            desde = datetime.strptime(corpo.get("EmitidoApartir", ""), "%d/%m/%Y %H:%M:%S").strftime("%Y-%m-%d %H:%M:%S")
            linhas = banco.execute("SELECT Evento FROM Eventos WHERE Cliente = ? AND DataHora >= ?" + (" AND ModoTeste = 1" if acao.endswith("ModoTeste") else "")
                                   + " ORDER BY DataHora", (corpo.get("Cliente"), desde)).fetchall()
            return js([{"Evento": json.loads(l["Evento"])} for l in linhas] or sem_registros)
        except (sqlite3.Error, ValueError) as e:
            return js({"Registros": 0, "Mensagem": str(e)}, 400)


# ---------------------------------------------------------------- messaging

def sms_notifica(p):
    if p.caminho.lower() == "v1/auth/authenticate" and p.metodo == "POST":
        campos, _ = p.campos()
        if not campos.get("email") or not campos.get("password"):
            return js({"message": "Invalid credentials"}, 401)
        return js({"access_token": novo_token(), "token_type": "bearer", "expires_in": 3600})
    if p.caminho.lower() == "api/v1/single-sms" and p.metodo == "POST":
        if not token_valido(p.bearer()):
            return js({"message": "Unauthenticated."}, 401)
        return enviar_sms("sms-notifica", (p.json() or {}).get("sendSmsRequest") or {})
    return NAO_ENCONTRADO


def sms(p):
    if p.caminho.lower() == "api/v1/single-sms" and p.metodo == "POST":
        if not p.basic() or p.basic().startswith(":"):
            return js({"message": "Unauthorized"}, 401)
        return enviar_sms("sms", (p.json() or {}).get("sendSmsRequest") or {}, usuario=p.basic().split(":")[0])
    return NAO_ENCONTRADO


def enviar_sms(servico, pedido, **extra):
    campos = {k.lower(): v for k, v in pedido.items()}
    if not digitos(campos.get("to")) or not campos.get("msg"):
        return js({"sendSmsResponse": {"statusCode": "10", "statusDescription": "Error", "detailCode": "010",
                                       "detailDescription": "Empty message or invalid destination"}}, 400)
    ident = guardar_outbox(servico, dict(extra, para=campos.get("to"), de=campos.get("from"), mensagem=campos.get("msg"),
                                         agendamento=campos.get("schedule")))
    return js({"sendSmsResponse": {"statusCode": "00", "statusDescription": "Ok", "detailCode": "000",
                                   "detailDescription": "Message Sent", "idSmsProvider": ident}})


def onesignal(p):
    if p.caminho.lower() != "api/v1/notifications" or p.metodo != "POST":
        return NAO_ENCONTRADO
    if not (p.headers.get("Authorization") or "").lower().startswith("basic "):
        return js({"errors": ["Please include a case-sensitive header of Authorization: Basic <YOUR-REST-API-KEY-HERE>"]}, 400)
    corpo = p.json()
    if not isinstance(corpo, dict) or not corpo.get("app_id"):
        return js({"errors": ["app_id not found. You may be missing a Content-Type: application/json header."]}, 400)
    destinos = [d for d in corpo.get("include_player_ids") or [] if d]
    if not destinos:
        return js({"id": "", "recipients": 0, "errors": ["All included players are not subscribed"]})
    ident = str(uuid.uuid4())
    guardar_outbox("onesignal", {"id": ident, "notificacao": corpo})
    return js({"id": ident, "recipients": len(destinos)})


def fcm(p):
    # POST v1/projects/{projeto}/messages:send {"message":{"token","data"}}
    achado = re.fullmatch(r"v1/projects/([^/]+)/messages:send", p.caminho)
    if not achado or p.metodo != "POST":
        return NAO_ENCONTRADO
    mensagem = (p.json() or {}).get("message") or {}
    if not mensagem.get("token"):
        return js({"error": {"code": 400, "message": "The registration token is not a valid FCM registration token", "status": "INVALID_ARGUMENT"}}, 400)
    nome = f"projects/{achado.group(1)}/messages/{proximo()}"
    guardar_outbox("fcm", {"name": nome, "message": mensagem})
    return js({"name": nome})


def jalralix(p):
    # {URLJalralix or https://api.beta.jalralix.app/api/v1/}: whatsapps, medias, messages, messages/instantly
    versao = next((i for i, s in enumerate(p.partes) if re.fullmatch(r"v\d+", s.lower())), -1)
    v2, rota = p.partes[versao:versao + 1] == ["v2"], "/".join(p.partes[versao + 1:]).lower()
    if not p.bearer():
        return js({"message": "Token inválido."}, 401)

    def resposta(dados, mensagem=""):
        return js({"successed": True, "message": mensagem, "data": dados}) if v2 else js(dados)

    if rota == "whatsapps" and p.metodo == "GET":
        return resposta(estado["jalralix"]["canais"])
    if rota == "medias" and p.metodo == "POST":
        _, arquivos = p.campos()
        if "media" not in arquivos:
            return js({"successed": False, "message": "Envie o arquivo em 'media'."}, 400)
        chave = uuid.uuid4().hex
        guardar_outbox("whatsapp-jalralix", {"midia": chave, "arquivo": arquivos["media"][0]}, [arquivos["media"]])
        return resposta({"mediaKeys": [chave]}) if v2 else js({"mediaKey": chave})
    if rota in ("messages", "messages/instantly") and p.metodo == "POST":
        corpo = p.json() or {}
        if not (corpo.get("whatsappId") or corpo.get("channelId")) or not corpo.get("messages"):
            return js({"successed": False, "message": "Informe o canal e as mensagens."}, 400)
        guardar_outbox("whatsapp-jalralix", {"rota": rota, "token": p.bearer(), "envio": corpo})
        return resposta(None, "Mensagens adicionadas à fila.") if v2 else js({"message": "Mensagens adicionadas à fila."})
    return NAO_ENCONTRADO


def syvania(p):
    # {Unidades.SyvaniaApi}: api/v4/auth/login, api/v4/message/send(_plus), api/v1/message/send|media|sendMedia,
    # api/v3/message/sendTextMessage
    rota = "/".join(p.partes[p.partes.index("api"):] if "api" in p.partes else p.partes).lower()
    if rota == "api/v4/auth/login" and p.metodo == "POST":
        if not p.query.get("email") or not p.query.get("password"):
            return js({"success": False, "message": "E-mail ou senha inválidos."}, 401)
        return js({"token": novo_token(), "user": {"email": p.query["email"], "campaigns": [1]}})
    if rota in ("api/v4/message/send", "api/v4/message/send_plus", "api/v1/message/send", "api/v1/message/media",
                "api/v3/message/sendtextmessage", "api/v1/message/sendmedia") and p.metodo == "POST":
        if rota.startswith("api/v4/") and not token_valido(p.bearer()):
            return js({"success": False, "message": "Token inválido."}, 401)
        if not rota.startswith("api/v4/") and not p.query.get("api_key"):
            return js({"success": False, "message": "api_key inválida."}, 401)
        campos, arquivos = p.campos()
        if "json" in p.tipo:
            campos.update(p.json() or {})
        campos.pop("api_key", None)
        ident = guardar_outbox("whatsapp-syvania", {"rota": rota, "campos": campos}, list(arquivos.values()))
        return js({"success": True, "message": "Mensagem enviada.", "id": ident})
    return NAO_ENCONTRADO


def calendario(p):
    # Google Calendar (stubs/Google.GData): POST/GET {feed}, DELETE {feed}/{id}; the user comes as Basic.
    usuario = (p.basic() or "").split(":")[0]
    if not p.caminho.startswith("calendar/feeds/"):
        return NAO_ENCONTRADO
    if not usuario:
        return js({"error": "Unauthorized"}, 401)
    with trava:
        eventos = estado["calendario"].setdefault(usuario, [])
        if p.metodo == "POST":
            entrada = dict(p.json() or {}, id=uuid.uuid4().hex, feed=p.caminho)
            eventos.append(entrada)
            salvar_estado()
            return js(entrada, 201)
        if p.metodo == "GET":
            return js({"entries": [e for e in eventos if e["feed"] == p.caminho]})
        if p.metodo == "DELETE":
            entrada = next((e for e in eventos if e["id"] == p.partes[-1] and e["feed"] == "/".join(p.partes[:-1])), None)
            if entrada is None:
                return js({"error": "Not Found"}, 404)
            eventos.remove(entrada)
            salvar_estado()
            return js({})
    return NAO_ENCONTRADO


# ---------------------------------------------------------------- lookups (search the shipped data file)

def geocoding(p):
    if p.caminho.lower() != "maps/api/geocode/json":
        return NAO_ENCONTRADO
    if not p.query.get("key"):
        return js({"error_message": "You must use an API key to authenticate each request.", "results": [], "status": "REQUEST_DENIED"})

    def comp(nome, tipos, curto=None):
        return {"long_name": nome, "short_name": curto or nome, "types": tipos}

    def resultado(e, tipo):
        lista = [comp(e["cep"], ["postal_code"])] if tipo == "postal_code" else []
        lista += [comp(e["numero"], ["street_number"])] if tipo == "street_address" else []
        lista += [comp(e["logradouro"], ["route"])] if tipo != "postal_code" else []
        lista += [comp(e["bairro"], ["political", "sublocality", "sublocality_level_1"]),
                  comp(e["cidade"], ["administrative_area_level_2", "political"]),
                  comp(e["estado"], ["administrative_area_level_1", "political"], e["uf"]),
                  comp("Brasil", ["country", "political"], "BR")]
        lista += [comp(e["cep"], ["postal_code"])] if tipo != "postal_code" else []
        partes = ([f"{e['logradouro']}, {e['numero']}"] if tipo == "street_address" else [e["logradouro"]] if tipo == "route" else []) + [
            f"{e['bairro']}, {e['cidade']} - {e['uf']}", e["cep"], "Brasil"]
        return {"address_components": lista, "formatted_address": ", ".join(partes), "types": [tipo],
                "geometry": {"location": {"lat": e["lat"], "lng": e["lng"]},
                             "location_type": "ROOFTOP" if tipo == "street_address" else "APPROXIMATE"},
                "place_id": f"stand-in-{digitos(e['cep'])}-{tipo}"}

    conhecidos = [e for e in SEMENTES["enderecos"] if "lat" in e]
    resultados = []
    if p.query.get("latlng"):
        try:
            lat, lng = (float(x) for x in p.query["latlng"].replace(" ", "").split(","))
        except ValueError:
            return js({"error_message": "Invalid request. Invalid 'latlng' parameter.", "results": [], "status": "INVALID_REQUEST"})
        perto = min(conhecidos, key=lambda e: math.hypot(e["lat"] - lat, e["lng"] - lng))
        if math.hypot(perto["lat"] - lat, perto["lng"] - lng) <= 0.02:
            resultados = [resultado(perto, "street_address"), resultado(perto, "route")]
    elif p.query.get("address"):
        consulta = normalizar(p.query["address"])
        so_cep = re.fullmatch(r"\d{8}", consulta.replace(" ", ""))
        for e in conhecidos:
            if so_cep and digitos(e["cep"]) == consulta.replace(" ", ""):
                resultados.append(resultado(e, "postal_code"))
            elif not so_cep and (normalizar(e["logradouro"]) in consulta or digitos(e["cep"]) in digitos(consulta)):
                resultados.append(resultado(e, "street_address"))
    else:
        return js({"error_message": "Invalid request. Missing the 'address' or 'latlng' parameter.", "results": [], "status": "INVALID_REQUEST"})
    return js({"results": resultados, "status": "OK" if resultados else "ZERO_RESULTS"})


def viacep(p):
    # GET ws/{cep}/json/
    if len(p.partes) != 3 or p.partes[0] != "ws" or p.partes[2] != "json":
        return NAO_ENCONTRADO
    cep = p.partes[1].replace("-", "")
    if not re.fullmatch(r"\d{8}", cep):
        return texto("<h2>Bad Request (400)</h2>", 400, "text/html")
    e = next((e for e in SEMENTES["enderecos"] if digitos(e["cep"]) == cep), None)
    if e is None:
        return js({"erro": "true"})
    return js({"cep": e["cep"], "logradouro": e["logradouro"], "complemento": "", "unidade": "", "bairro": e["bairro"],
               "localidade": e["cidade"], "uf": e["uf"], "estado": e["estado"], "ibge": e.get("ibge", ""), "ddd": e.get("ddd", "")})


def serasa(p):
    # SOAP 1.1 ConsultaSerasa (proxy ServicePagamento.Pagamentos, appSetting "ServicePagamento.Pagamentos")
    if p.metodo != "POST":
        return NAO_ENCONTRADO
    try:
        raiz = ET.fromstring(p.corpo)
    except ET.ParseError:
        return texto("XML inválido", 400)
    pedido = next((e for e in raiz.iter() if e.tag.split("}")[-1] == "ConsultaSerasa"), None)
    if pedido is None:
        return texto("Operação desconhecida", 500)
    valores = {e.tag.split("}")[-1]: e.text or "" for e in pedido}
    documento = digitos(valores.get("documento"))
    registro = next((r for r in SEMENTES["serasa"] if r["documento"] == documento), None)
    saida = dict.fromkeys(["nome", "fantasia", "endereco", "numero", "bairro", "cidade", "estado", "cep", "rg", "inscricao",
                           "email", "telefone", "celular", "fax", "complemento"], "")
    restricao, erro = False, ""
    if not valores.get("manifestanteCNPJ") or not valores.get("manifestanteSenha"):
        erro = "Usuário ou senha do manifestante inválidos."
    elif registro is None:
        erro = f"Documento {documento} não encontrado."
    else:
        saida.update({k: v for k, v in registro.items() if k in saida})
        restricao = registro["restricao"]
    xml_retorno = "" if erro else f"<consulta><documento>{documento}</documento><restricao>{str(restricao).lower()}</restricao><pendencias>" + "".join(
        f"<pendencia><credor>{escape(x['credor'])}</credor><valor>{x['valor']}</valor><data>{x['data']}</data></pendencia>" for x in registro.get("pendencias", [])) + "</pendencias></consulta>"
    html_retorno = "" if erro else f"<html><body><h3>{escape(saida['nome'])}</h3><p>{'COM RESTRIÇÃO' if restricao else 'NADA CONSTA'}</p></body></html>"
    # the document comes back formatted (CPF 000.000.000-00, CNPJ 00.000.000/0000-00), as the caller keeps it in its history
    formatado = re.sub(r"(\d{3})(\d{3})(\d{3})(\d{2})", r"\1.\2.\3-\4", documento) if len(documento) == 11 else \
        re.sub(r"(\d{2})(\d{3})(\d{3})(\d{4})(\d{2})", r"\1.\2.\3/\4-\5", documento) if len(documento) == 14 else documento
    campos = [("documento", formatado), ("restricao", str(restricao).lower()), ("xmlRetorno", xml_retorno), ("htmlRetorno", html_retorno)]
    campos += list(saida.items()) + [("erro", erro)]
    corpo = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/" '
             'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>'
             '<ConsultaSerasaResponse xmlns="http://tempuri.org/">' + "".join(f"<{k}>{escape(str(v))}</{k}>" for k, v in campos)
             + "</ConsultaSerasaResponse></soap:Body></soap:Envelope>")
    return texto(corpo, 200, "text/xml; charset=utf-8")


# ---------------------------------------------------------------- control routes for tests (http://127.0.0.1:8089/_stubs/...)

def controle(p):
    partes = p.partes
    with trava:
        if partes[:1] == ["estado"] and p.metodo == "GET" and len(partes) <= 2:
            return js(estado[partes[1]] if len(partes) == 2 else estado) if len(partes) == 1 or partes[1] in estado else NAO_ENCONTRADO
        if partes[:1] == ["estado"] and p.metodo == "POST" and len(partes) == 3:
            # adds records to a platform's collection, e.g. /_stubs/estado/sigmacloud/accounts
            loja, corpo = estado.setdefault(partes[1], {}), p.json()
            for item in corpo if isinstance(corpo, list) else [corpo]:
                if partes[1] == "sigmacloud":
                    item.setdefault("id", proximo())
                loja.setdefault(partes[2], []).append(item)
            salvar_estado()
            return js(loja[partes[2]])
        if partes == ["reiniciar"] and p.metodo == "POST":
            reiniciar_estado()
            return js({"mensagem": "Estado reiniciado."})
        if partes == ["pjbank", "aprovar"] and p.metodo == "POST":
            cartao = digitos((p.json() or {}).get("cartao"))
            estado["pjbank"]["aprovados"].append(cartao)
            salvar_estado()
            return js({"aprovado": cartao})
        if partes == ["braspag", "aprovar"] and p.metodo == "POST":
            estado["braspag"]["aprovados"].append(str((p.json() or {}).get("requestId")))
            salvar_estado()
            return js(estado["braspag"]["aprovados"])
        if partes[:1] == ["arquivos"] and p.metodo == "PUT" and len(partes) > 2:
            alvo = guardar_arquivo(partes[1], os.path.join(*partes[2:]), p.corpo)
            return js({"guardado": os.path.relpath(alvo, SERV)}, 201) if alvo else texto("caminho inválido", 400)
        if partes[:1] == ["outbox"] and len(partes) == 2 and p.metodo == "GET":
            pasta = os.path.join(OUTBOX, partes[1])
            nomes = sorted(n for n in os.listdir(pasta) if n.endswith((".json", ".eml"))) if os.path.isdir(pasta) else []
            registros = []
            for n in nomes:
                if n.endswith(".eml"):
                    registros.append(ler_eml(os.path.join(pasta, n)))
                    continue
                with open(os.path.join(pasta, n), encoding="utf-8") as f:
                    registros.append(json.load(f))
            return js(registros)
    return NAO_ENCONTRADO


SERVICOS = {
    "licenca": licenca, "atualizacoes": atualizacoes, "autenticacao": autenticacao, "microsoft": microsoft,
    "google-oauth": google_oauth, "metricas": metricas, "sms-notifica": sms_notifica, "sms": sms, "pjbank": pjbank,
    "sigmacloud": sigmacloud, "remoty": remoty, "sentinela": sentinela, "evbetor": evbetor, "allmanager": allmanager,
    "seguro": seguro, "geocoding": geocoding, "viacep": viacep, "onesignal": onesignal, "jalralix": jalralix,
    "encurtador": encurtador, "contaderecebimento": contaderecebimento, "conversor": conversor,
    # reached through the database or Web.config: http://127.0.0.1:8089/<name>/...
    "moni": moni, "sowill": sowill, "mittu": mittu, "syvania": syvania, "serasa": serasa, "braspag": braspag,
    "fcm": fcm, "calendario": calendario, "_stubs": controle,
}


class Atendente(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "stand-in"

    def tratar(self):
        comprimento = self.headers.get("Content-Length")
        if comprimento:
            corpo = self.rfile.read(int(comprimento))
        elif "chunked" in (self.headers.get("Transfer-Encoding") or "").lower():
            corpo = b""
            while True:
                tamanho = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                if tamanho == 0:
                    self.rfile.readline()
                    break
                corpo += self.rfile.read(tamanho)
                self.rfile.readline()
        else:
            corpo = b""
        host = (self.headers.get("Host") or "").split(":")[0].lower()
        pedido = Pedido(self.command, re.sub(r"/{2,}", "/", self.path), self.headers, corpo)
        servico = HOSTS.get(host)
        if servico is None and pedido.partes and pedido.partes[0] in SERVICOS:
            servico = pedido.partes.pop(0)
        elif servico is None:
            servico = "fcm" if pedido.caminho.startswith("v1/projects/") else "calendario" if pedido.caminho.startswith("calendar/") else None
        try:
            status, dados, tipo, extras = SERVICOS[servico](pedido) if servico else NAO_ENCONTRADO
        except Exception as e:  # an unexpected request shape: answer as a server would, and log it
            status, dados, tipo, extras = 500, f"stand-in error: {e!r}".encode(), "text/plain", {}
        self.send_response(status)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(dados)))
        for nome, valor in extras.items():
            self.send_header(nome, valor)
        self.end_headers()
        self.wfile.write(dados)
        sys.stderr.write(f"{agora():%H:%M:%S} {servico or '-'} {host} {self.command} {self.path} -> {status}\n")

    do_GET = do_POST = do_PUT = do_DELETE = do_PATCH = tratar

    def log_message(self, *args):
        pass


class ServidorTLS(ThreadingHTTPServer):
    """Answers https: the TLS handshake runs in the request's own thread."""
    daemon_threads = True

    def __init__(self, endereco, contexto):
        super().__init__(endereco, Atendente)
        self.contexto = contexto

    def finish_request(self, request, client_address):
        try:
            seguro_ = self.contexto.wrap_socket(request, server_side=True)
        except (ssl.SSLError, OSError):
            return
        try:
            Atendente(seguro_, client_address, self)
        finally:
            seguro_.close()


def ler_eml(caminho):
    """An SMTP message of the outbox as the outbox route lists it: envelope, subject, text and attachments' names."""
    with open(caminho, "rb") as f:
        msg = email.parser.BytesParser(policy=email.policy.default).parse(f)
    corpo = msg.get_body(preferencelist=("html", "plain"))
    return {"arquivo": os.path.basename(caminho), "de": msg["X-Envelope-From"], "para": msg["X-Envelope-To"],
            "assunto": msg["Subject"], "mensagem": corpo.get_content() if corpo else "",
            "anexos": [a.get_filename() for a in msg.iter_attachments()]}


class Smtp(socketserver.StreamRequestHandler):
    """SMTP server: accepts AUTH PLAIN/LOGIN (any user) and XOAUTH2 (a token the Microsoft stand-in
    issued) and writes each message to RUN/outbox/smtp/<time>-<n>.eml with its envelope on top."""

    def responder(self, *linhas):
        self.wfile.write("".join(l + "\r\n" for l in linhas).encode())

    def ler(self):
        return self.rfile.readline().decode("utf-8", "replace").rstrip("\r\n")

    def handle(self):
        self.responder("220 stand-in ESMTP pronto")
        de, para = None, []
        while True:
            bruta = self.rfile.readline()
            if not bruta:
                return
            verbo, _, arg = bruta.decode("utf-8", "replace").rstrip("\r\n").partition(" ")
            verbo = verbo.upper()
            if verbo == "EHLO":
                self.responder("250-stand-in", "250-AUTH PLAIN LOGIN XOAUTH2", "250-8BITMIME", "250-SMTPUTF8", "250 SIZE 52428800")
            elif verbo == "HELO":
                self.responder("250 stand-in")
            elif verbo == "AUTH":
                self.autenticar(arg.split())
            elif verbo == "MAIL":
                de, para = (re.search(r"<([^>]*)>", arg) or re.search(r":(\S*)", arg)).group(1), []
                self.responder("250 2.1.0 OK")
            elif verbo == "RCPT":
                para.append((re.search(r"<([^>]*)>", arg) or re.search(r":(\S*)", arg)).group(1))
                self.responder("250 2.1.5 OK")
            elif verbo == "DATA":
                if de is None or not para:
                    self.responder("503 5.5.1 MAIL e RCPT primeiro")
                    continue
                self.responder("354 Termine com <CRLF>.<CRLF>")
                linhas = []
                while True:
                    bruta = self.rfile.readline()
                    if bruta in (b".\r\n", b".\n", b""):
                        break
                    linhas.append(bruta[1:] if bruta.startswith(b"..") else bruta)
                pasta = os.path.join(OUTBOX, "smtp")
                os.makedirs(pasta, exist_ok=True)
                nome = f"{agora():%Y%m%d-%H%M%S-%f}-{proximo()}.eml"
                with open(os.path.join(pasta, nome), "wb") as f:
                    f.write(f"X-Envelope-From: {de}\r\nX-Envelope-To: {', '.join(para)}\r\n".encode() + b"".join(linhas))
                sys.stderr.write(f"{agora():%H:%M:%S} smtp {de} -> {', '.join(para)} = {nome}\n")
                self.responder(f"250 2.0.0 OK {nome}")
                de, para = None, []
            elif verbo == "RSET":
                de, para = None, []
                self.responder("250 2.0.0 OK")
            elif verbo == "NOOP":
                self.responder("250 2.0.0 OK")
            elif verbo == "QUIT":
                self.responder("221 2.0.0 Até logo")
                return
            else:
                self.responder("502 5.5.2 Comando não reconhecido")

    def autenticar(self, args):
        mecanismo = args[0].upper() if args else ""
        if mecanismo == "PLAIN":
            if len(args) < 2:
                self.responder("334 ")
                args.append(self.ler())
            self.responder("235 2.7.0 Autenticado")
        elif mecanismo == "LOGIN":
            if len(args) < 2:
                self.responder("334 VXNlcm5hbWU6")
                self.ler()
            self.responder("334 UGFzc3dvcmQ6")
            self.ler()
            self.responder("235 2.7.0 Autenticado")
        elif mecanismo == "XOAUTH2":
            inicial = args[1] if len(args) > 1 else (self.responder("334 "), self.ler())[1]
            try:
                token = re.search(r"auth=Bearer (\S+?)\x01", base64.b64decode(inicial).decode("utf-8", "replace")).group(1)
            except (ValueError, AttributeError):
                token = None
            if token in estado["microsoft"]["tokens"]:
                self.responder("235 2.7.0 Autenticado")
            else:
                self.responder("535 5.7.3 Authentication unsuccessful")
        else:
            self.responder("504 5.5.4 Mecanismo não suportado")


class ServidorSmtp(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    global RUN, SERV, OUTBOX, SEMENTES
    if sys.argv[1:] == ["--nomes"]:
        print(" ".join(sorted(HOSTS)))
        return
    RUN = os.path.abspath(sys.argv[1])
    SERV, OUTBOX = os.path.join(RUN, "services"), os.path.join(RUN, "outbox")
    os.makedirs(SERV, exist_ok=True)
    os.makedirs(OUTBOX, exist_ok=True)
    SEMENTES = reiniciar_estado()
    banco = os.path.join(SERV, "moni.db")
    if os.path.exists(banco):
        os.remove(banco)
    with sqlite3.connect(banco) as con, open(os.path.join(DADOS, "moni.sql"), encoding="utf-8") as f:
        con.create_collation("NUMERICA", numerica)
        con.executescript(f.read())
    ThreadingHTTPServer.daemon_threads = True
    ThreadingHTTPServer.allow_reuse_address = True
    contexto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    contexto.load_cert_chain(os.path.join(SERV, "servidor.crt"), os.path.join(SERV, "servidor.key"))
    servidores = [ThreadingHTTPServer(("127.0.0.1", porta), Atendente) for porta in (80, 8084, 8089)]
    servidores += [ServidorTLS(("127.0.0.1", 443), contexto), ServidorSmtp(("127.0.0.1", 2525), Smtp)]
    for s in servidores[:-1]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print("stand-ins: http 80, https 443, http 8084, http 8089 (local and /_stubs), smtp 2525", flush=True)
    servidores[-1].serve_forever()


if __name__ == "__main__":
    main()
