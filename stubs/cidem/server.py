#!/usr/bin/env python3
"""Stand-in for the Cidem repository REST server: stores entities by name and fields on
127.0.0.1 for the URL shapes and verbs a repository configuration names
(MiroraR3DRepositoryManager/config/Repositories.xml).

  POST   /<Entity>          form body: stores a new entity with these fields and a new id
  PUT    /<Entity>          form body with id: sets the given fields of entity id
  POST   /<Entity>/delete   form body with id: removes entity id
  DELETE /<Entity>?id=<id>  removes entity id
  GET    /<Entity>?f=v&...  answers <list> holding one <Entity> element, with one child element
                            per field, for every entity whose fields equal each non-empty value

Start: python3 stubs/cidem/server.py [--port 8082] [--data FILE]
Data lives in memory, or in the JSON file FILE: read at start, written after each change.
"""
import argparse
import json
import os
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit
from xml.sax.saxutils import escape

data = {"next": 1, "entities": {}}
lock = threading.Lock()
data_file = None


def entity_xml(name, fields):
    children = "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in fields.items())
    return "<%s>%s</%s>" % (name, children, name)


class Handler(BaseHTTPRequestHandler):
    # Keeps connections open between requests, as the client's pooled connections expect.
    protocol_version = "HTTP/1.1"

    def answer(self, status, body, content_type="text/plain"):
        payload = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def request_parts(self):
        url = urlsplit(self.path)
        path = [p for p in url.path.split("/") if p]
        fields = dict(parse_qsl(url.query, keep_blank_values=True))
        length = int(self.headers.get("Content-Length") or 0)
        fields.update(parse_qsl(self.rfile.read(length).decode("utf-8"), keep_blank_values=True))
        return path, fields

    def change(self, path, fields):
        """Runs one create, update or delete under the lock; answers status and text."""
        rows = data["entities"].setdefault(path[0], {})
        if self.command == "POST" and len(path) == 1:
            row = dict({"id": None}, **fields)
            row["id"] = str(data["next"])
            data["next"] += 1
            rows[row["id"]] = row
            return 201, entity_xml(path[0], row)
        if fields.get("id") not in rows:
            return 404, "no %s with id '%s'" % (path[0], fields.get("id", ""))
        if self.command == "PUT":
            rows[fields["id"]].update(fields)
            return 200, entity_xml(path[0], rows[fields["id"]])
        del rows[fields["id"]]
        return 200, "deleted %s %s" % (path[0], fields["id"])

    def modify(self):
        path, fields = self.request_parts()
        known = len(path) == 1 or (len(path) == 2 and path[1] == "delete" and self.command == "POST")
        if not known or (self.command == "PUT" and len(path) != 1):
            return self.answer(404, "unknown path " + self.path)
        with lock:
            status, body = self.change(path, fields)
            if status < 400 and data_file:
                with open(data_file, "w") as f:
                    json.dump(data, f)
        self.answer(status, body, "application/xml" if body.startswith("<") else "text/plain")

    do_POST = do_PUT = do_DELETE = modify

    def do_GET(self):
        path, fields = self.request_parts()
        if len(path) != 1:
            return self.answer(404, "unknown path " + self.path)
        with lock:
            rows = list(data["entities"].get(path[0], {}).values())
        found = [r for r in rows if all(r.get(k) == v for k, v in fields.items() if v)]
        self.answer(200, "<list>%s</list>" % "".join(entity_xml(path[0], r) for r in found), "application/xml")


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="Cidem repository stand-in")
    parser.add_argument("--port", type=int, default=8082)
    parser.add_argument("--data", help="JSON file holding the entities")
    args = parser.parse_args()
    data_file = args.data
    if data_file and os.path.exists(data_file):
        with open(data_file) as f:
            data = json.load(f)
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
