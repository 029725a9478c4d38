#!/usr/bin/env python3
"""Stand-in for the game's CDN and APM server: one loopback HTTP server that the programs reach as their HTTP proxy.

GET http://HOST/PATH?... answers the file ROOT/HOST/PATH (the query left off), 404 when there is none.
POST stores the record (host, path, form body) as a line of ROOT/apm.log and answers 1.
Usage: cdn_server.py ROOT [PORT]; it prints the port it listens on (PORT 0 or none: a free one)."""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

ROOT = os.path.abspath(sys.argv[1])


class Handler(BaseHTTPRequestHandler):
    def target(self):
        url = urlsplit(self.path)
        return url.hostname or self.headers.get("Host", "").split(":")[0], url.path

    def answer(self, code, body):
        self.send_response(code)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        host, path = self.target()
        file = os.path.join(ROOT, host, path.lstrip("/"))
        if not os.path.isfile(file):
            return self.answer(404, b"Not Found")
        with open(file, "rb") as f:
            self.answer(200, f.read())

    def do_POST(self):
        host, path = self.target()
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8", "replace")
        with open(os.path.join(ROOT, "apm.log"), "a", encoding="utf-8") as log:
            log.write("%s %s %s\n" % (host, path, body))
        self.answer(200, b"1")


server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
