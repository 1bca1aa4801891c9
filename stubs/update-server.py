#!/usr/bin/env python3
# Stand-in for the product's update server, which can't be had here.
# Usage: update-server.py PORT FOLDER
# Listens on 127.0.0.1:PORT and answers every GET, whatever host the request line names
# (the version check reaches it as an http_proxy), with the file in FOLDER named by the last
# segment of the URL's path, or 404 where there is none. Each request line goes to stderr.
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

folder = sys.argv[2]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        name = os.path.basename(urlsplit(self.path).path)
        path = os.path.join(folder, name)
        if not name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
