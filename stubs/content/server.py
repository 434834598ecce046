#!/usr/bin/env python3
"""Stand-in for the AR app's content server: serves the files of a folder over HTTP on 127.0.0.1.

  GET /<file>                       a file of the folder: procedures.json, sessions.json, thumbnails
  GET /bundles/<name>/<assetName>   a procedure's asset bundle (a zip holding the procedure's XML)
  GET /bundles//<assetName>         the bundle of that asset name in whichever procedure folder
                                    holds it (the path a QR code pick asks for)

Start: python3 stubs/content/server.py [--port 8081] [--root DIR]   (DIR: stubs/content/files)
"""
import argparse
import glob
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

root = None


class Handler(BaseHTTPRequestHandler):
    # Keeps connections open between requests, as the client's pooled connections expect.
    protocol_version = "HTTP/1.1"

    def answer(self, status, payload, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(payload)

    def find(self, path):
        """The file a request path names inside the folder, or None."""
        parts = path.split("/")
        if len(parts) == 3 and parts[0] == "bundles" and parts[1] == "" and parts[2]:
            found = [f for f in sorted(glob.glob(os.path.join(root, "bundles", "*", glob.escape(parts[2])))) if os.path.isfile(f)]
            return found[0] if found else None
        full = os.path.realpath(os.path.join(root, *[p for p in parts if p]))
        if not full.startswith(root + os.sep) or not os.path.isfile(full):
            return None
        return full

    def do_GET(self):
        path = unquote(urlsplit(self.path).path).lstrip("/")
        found = self.find(path)
        if found is None:
            return self.answer(404, ("no file " + path).encode("utf-8"), "text/plain; charset=utf-8")
        with open(found, "rb") as f:
            payload = f.read()
        kind = {".json": "application/json", ".png": "image/png", ".jpg": "image/jpeg"}
        self.answer(200, payload, kind.get(os.path.splitext(found)[1], "application/octet-stream"))

    do_HEAD = do_GET


def main():
    global root
    parser = argparse.ArgumentParser(description="AR content server stand-in")
    parser.add_argument("--port", type=int, default=8081)
    parser.add_argument("--root", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "files"))
    args = parser.parse_args()
    root = os.path.realpath(args.root)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("content server on 127.0.0.1:%d serving %s" % (args.port, root), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
