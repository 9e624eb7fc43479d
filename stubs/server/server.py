"""Stand-ins for the launcher's servers, all on 127.0.0.1 (the host names are pointed here in /etc/hosts):
- the download mirror: stubs/mirror served as files over HTTP on port 80;
- the geo service: GET /geo on port 80 answers JSON, one field a line, with the country of the caller's address;
- the sign-in service: HTTPS on port 443, GET /Getmolocode issues a code, POST /moloconn answers the login data
  of a code that it issued.
Usage: server.py CERT KEY"""
import os
import secrets
import ssl
import sys
import threading
from functools import partial
from http.server import SimpleHTTPRequestHandler, BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

MIRROR = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "mirror")

# address -> (country, region, city, loc)
GEO = {
    "127.0.0.1": ("VN", "Ho Chi Minh", "Ho Chi Minh City", "10.8231,106.6297"),
    "::1": ("VN", "Ho Chi Minh", "Ho Chi Minh City", "10.8231,106.6297"),
}

codes = set()
codes_lock = threading.Lock()


def answer(handler, status, body, content_type="text/plain; charset=utf-8"):
    data = body.encode("utf-8")
    handler.send_response(status)
    handler.send_header("Content-Type", content_type)
    handler.send_header("Content-Length", str(len(data)))
    handler.end_headers()
    handler.wfile.write(data)


class MirrorAndGeo(SimpleHTTPRequestHandler):
    def do_GET(self):
        if urlsplit(self.path).path != "/geo":
            return super().do_GET()
        ip = self.client_address[0]
        country, region, city, loc = GEO.get(ip, ("", "", "", ""))
        fields = [("ip", ip), ("city", city), ("region", region), ("country", country), ("loc", loc)]
        body = "{\n" + ",\n".join('  "%s": "%s"' % field for field in fields) + "\n}"
        answer(self, 200, body, "application/json; charset=utf-8")


class SignIn(BaseHTTPRequestHandler):
    def do_GET(self):
        if urlsplit(self.path).path != "/Getmolocode":
            return answer(self, 404, "0\tnot found")
        code = secrets.token_hex(4).upper()
        with codes_lock:
            codes.add(code)
        answer(self, 200, "1\t" + code)

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        form = parse_qs(self.rfile.read(length).decode("utf-8"))
        code = form.get("MoLoCode", [""])[0]
        if urlsplit(self.path).path != "/moloconn":
            return answer(self, 404, "0\tnot found")
        with codes_lock:
            known = code in codes
            codes.discard(code)
        if not known:
            return answer(self, 200, "0\tunknown code")
        answer(self, 200, "1\tmoloweb:" + code)


def main():
    cert, key = sys.argv[1], sys.argv[2]
    web = ThreadingHTTPServer(("127.0.0.1", 80), partial(MirrorAndGeo, directory=MIRROR))
    signin = ThreadingHTTPServer(("127.0.0.1", 443), SignIn)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    signin.socket = context.wrap_socket(signin.socket, server_side=True)
    threading.Thread(target=signin.serve_forever, daemon=True).start()
    web.serve_forever()


if __name__ == "__main__":
    main()
