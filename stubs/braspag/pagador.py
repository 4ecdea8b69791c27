#!/usr/bin/env python3
# Stand-in for the Braspag Pagador SOAP service (PagadorTransaction: AuthorizeTransaction,
# CaptureCreditCardTransaction, VoidCreditCardTransaction, RefundCreditCardTransaction) that
# 007_ServicePagamento's generated client calls. It is a billing stand-in: every transaction is
# declined (Success false), except a RequestId that a test approved (only through the stand-ins of
# stubs/services, which answer this service too). The answer echoes the RequestId as CorrelationId.
# Usage: python3 pagador.py [port]   (default 8091; listens on 127.0.0.1)
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

NS = "https://www.pagador.com.br/webservice/pagador"
OPERACOES = ("AuthorizeTransaction", "CaptureCreditCardTransaction",
             "VoidCreditCardTransaction", "RefundCreditCardTransaction")


def responder(acao, corpo, aprovados=()):
    """(status, SOAP answer) for one operation; Success only for a RequestId in aprovados."""
    if acao not in OPERACOES:
        return 400, ("SOAPAction desconhecida: " + acao).encode("utf-8")
    achado = re.search(r"<(?:\w+:)?RequestId>([^<]*)</", corpo)
    request_id = achado.group(1) if achado else "00000000-0000-0000-0000-000000000000"
    resposta = (
        '<?xml version="1.0" encoding="utf-8"?>'
        '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
        '<soap:Body>'
        f'<{acao}Response xmlns="{NS}">'
        f'<{acao}Result>'
        f'<CorrelationId>{request_id}</CorrelationId>'
        f'<Success>{"true" if request_id in aprovados else "false"}</Success>'
        f'</{acao}Result>'
        f'</{acao}Response>'
        '</soap:Body></soap:Envelope>').encode("utf-8")
    sys.stderr.write(f"pagador: {acao} RequestId={request_id} -> {'approved' if request_id in aprovados else 'declined'}\n")
    return 200, resposta


class Pagador(BaseHTTPRequestHandler):
    def do_POST(self):
        corpo = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        acao = (self.headers.get("SOAPAction") or "").strip('"').rsplit("/", 1)[-1]
        status, resposta = responder(acao, corpo)
        if status != 200:
            self.send_error(status, resposta.decode("utf-8"))
            return
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(resposta)))
        self.end_headers()
        self.wfile.write(resposta)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    porta = int(sys.argv[1]) if len(sys.argv) > 1 else 8091
    servidor = HTTPServer(("127.0.0.1", porta), Pagador)
    print(f"pagador: listening on http://127.0.0.1:{porta}/", flush=True)
    servidor.serve_forever()
