#!/usr/bin/env python3
"""Stand-in for the servers this program talks to and these machines lack.

One small HTTP program bound to 127.0.0.1; each service it stands in for adds its routes to ROUTES.
It logs every request it receives (method, path, body) to standard output.

- Registration service (AuthService.svc/RegisterUser): a licence server, so it always refuses, by
  what it has seen since it started: a licence key (device hash) first seen with another email
  gets 409 LICENSE_ALREADY_REGISTERED_FOR_DIFFERENT_USER, any other request an error status with
  a JSON code and message.
- Licence server (ServerUrl): its paths are hidden strings, blank here, so it answers at the root
  (the longest matching prefix wins, so it takes only what no other route does). As a licence
  server it always refuses: status check, access request, verify and reset alike.
"""
import argparse
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

# (method, path prefix, handler(request, body) -> (status, content type, bytes))
ROUTES = []
# Folder given by --update-dir: the update service serves its files.
UPDATE_DIR = None


def reply_json(status, payload):
    return status, "application/json", json.dumps(payload).encode("utf-8")


# Treasury salary service stand-in: GET /salary/numbers?nid=...&year=... answers the salary numbers
# (the four gross amounts) that stubs/salaries.json holds for that national id and year.
from urllib.parse import parse_qs, urlsplit

SALARIES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "salaries.json")


def salary_numbers(request, body):
    query = parse_qs(urlsplit(request.path).query)
    nid, year = query.get("nid", [""])[0], query.get("year", [""])[0]
    if not nid or not year:
        return reply_json(400, {"code": "BAD_REQUEST", "message": "Indicare nid e year."})
    with open(SALARIES, encoding="utf-8") as f:
        numbers = json.load(f).get(nid, {}).get(year)
    if numbers is None:
        return reply_json(404, {"code": "NOT_FOUND", "message": "Nessuno stipendio per questo codice nazionale e anno."})
    return reply_json(200, numbers)


ROUTES.append(("GET", "/salary/numbers", salary_numbers))
def update_file(request, body):
    """Update service: GET /update gives the release description (release.json of --update-dir),
    GET /update/NAME the file NAME of that folder (the package the description's url names)."""
    name = os.path.basename(request.path.split("?")[0][len("/update"):]) or "release.json"
    path = os.path.join(UPDATE_DIR or "", name)
    if not UPDATE_DIR or not os.path.isfile(path):
        return reply_json(404, {"code": "NO_UPDATE", "message": "Nessun aggiornamento pubblicato."})
    with open(path, "rb") as file:
        return 200, "application/json" if name.endswith(".json") else "application/octet-stream", file.read()


ROUTES.append(("GET", "/update", update_file))
# Registration service: the first email seen for each licence key.
registered = {}


def register_user(request, body):
    try:
        data = json.loads(body)
        email, key = data["email"].strip(), data["licenseKey"].strip()
    except (ValueError, KeyError, TypeError, AttributeError):
        email = key = ""
    if not email or not key:
        return reply_json(400, {"code": "INVALID_REQUEST", "message": "Servono email e licenseKey."})
    first = registered.setdefault(key, email)
    print(f"registrazione: licenza {key} di {first}, richiesta da {email}: rifiutata", flush=True)
    if first.lower() != email.lower():
        return reply_json(409, {"code": "LICENSE_ALREADY_REGISTERED_FOR_DIFFERENT_USER",
                                "message": "Licenza già registrata con un altro indirizzo email."})
    return reply_json(403, {"code": "REGISTRATION_REFUSED",
                            "message": "Registrazione rifiutata: il servizio sostitutivo non rilascia licenze."})


ROUTES.append(("POST", "/registrazione/AuthService.svc/RegisterUser", register_user))


def licence_server(request, body):
    print(f"server licenze: {request.command} {request.path} rifiutata", flush=True)
    return reply_json(403, {"status": "refused", "code": "LICENSE_REFUSED",
                            "message": "Il server delle licenze sostitutivo non concede licenze."})


ROUTES += [("GET", "/", licence_server), ("POST", "/", licence_server)]


class Handler(BaseHTTPRequestHandler):
    def handle_any(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        print(f"{self.command} {self.path} {body.decode('utf-8', 'replace')}", flush=True)
        for method, prefix, handler in sorted(ROUTES, key=lambda route: -len(route[1])):
            if method == self.command and self.path.startswith(prefix):
                status, content_type, data = handler(self, body)
                break
        else:
            status, content_type, data = reply_json(404, {"code": "NOT_FOUND", "message": "Percorso sconosciuto."})
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = do_PUT = do_DELETE = handle_any

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--update-dir", help="folder with release.json and the package it names")
    args = parser.parse_args()
    global UPDATE_DIR
    UPDATE_DIR = args.update_dir
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"stand-in listening on http://127.0.0.1:{args.port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
