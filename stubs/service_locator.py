#!/usr/bin/env python3
"""Stand-in for the HTTP service locator, which can't be had here: a small server on localhost that
keeps the published services in memory while it runs.

    python3 stubs/service_locator.py [port]        (port 3580 when none is given)

GET /list?             200 with the published keys, one a line
GET /publish?KEY=TEXT  stores the unescaped TEXT under KEY, 200
GET /delete?KEY        removes KEY, 200; an unknown KEY gives 404
GET /KEY               sends the stored text back as the whole response; an unknown KEY gives 404
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote_to_bytes

services = {}


class ServiceLocatorHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        path, _, query = self.path[1:].partition("?")
        if path == "list":
            self.answer(200, "".join(key + "\r\n" for key in services))
        elif path == "publish":
            key, _, text = query.partition("=")
            services[key] = unquote_to_bytes(text)
            self.answer(200)
        elif path == "delete":
            self.answer(200 if services.pop(query, None) is not None else 404)
        elif path in services:
            # The stored text is a whole HTTP response, status line and headers included.
            self.wfile.write(services[path])
        else:
            self.answer(404)

    def answer(self, status, body=""):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 3580
    ThreadingHTTPServer(("localhost", port), ServiceLocatorHandler).serve_forever()
