#!/usr/bin/env python3
"""Stand-in for the LinkSmart Resource and Service Catalogs and the REST devices they list.

Usage: /usr/bin/python3 stubs/linksmart/linksmart.py <catalogue.json> [port]   (port 8083)

The catalogue file holds {"resources": [...], "services": [...]}, each entry in LinkSmart's JSON
shape: {"id", "name", "protocols": [{"type", "endpoint": {"url", "topic"}, "methods",
"content-types"}]}. An entry may carry "value": the starting value of its REST endpoints.

  GET /rc/resources/{id}   the resource with that id (or name); 404 when unknown
  GET /sc/{id}             the service with that id (or name); 404 when unknown
  GET {path}               the current value of the REST endpoint whose url has that path
  POST|PUT {path}          sets that value to the request body and answers it

MQTT endpoints are answered with "pub_topic" beside "topic" as well.
"""
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

catalogue = {"rc": {}, "sc": {}}
values = {}
lock = threading.Lock()


def load(path):
    with open(path, encoding="utf-8") as f:
        data = json.load(f)
    for kind, key in (("rc", "resources"), ("sc", "services")):
        for entry in data.get(key, []):
            value = entry.pop("value", "")
            for protocol in entry.get("protocols", []):
                endpoint = protocol.get("endpoint", {})
                if protocol.get("type") == "MQTT" and "topic" in endpoint:
                    endpoint.setdefault("pub_topic", endpoint["topic"])
                if protocol.get("type") == "REST" and endpoint.get("url"):
                    values[urlsplit(endpoint["url"]).path.rstrip("/")] = str(value)
            catalogue[kind][entry["id"]] = entry
            catalogue[kind].setdefault(entry.get("name"), entry)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body, content_type="text/plain"):
        data = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        path = urlsplit(self.path).path.rstrip("/")
        for kind, prefix in (("rc", "/rc/resources/"), ("sc", "/sc/")):
            if path.startswith(prefix):
                entry = catalogue[kind].get(unquote(path[len(prefix):]))
                if entry is None:
                    return self.answer(404, "not found")
                return self.answer(200, json.dumps(entry), "application/json")
        with lock:
            value = values.get(path)
        if value is None:
            return self.answer(404, "not found")
        self.answer(200, value)

    def do_POST(self):
        path = urlsplit(self.path).path.rstrip("/")
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        with lock:
            if path not in values:
                return self.answer(404, "not found")
            values[path] = body
        self.answer(200, body)

    do_PUT = do_POST


if __name__ == "__main__":
    load(sys.argv[1])
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8083), Handler)
    server.serve_forever()
