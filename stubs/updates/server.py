#!/usr/bin/env python3
# Stand-in for the updates server. It answers the app's POST (program, versiuneCurenta) with the
# releases published for that program that are newer than versiuneCurenta, as the XML that
# UpdateInfo reads. The releases are read from RELEASES_FILE (tab-separated, as releases.tsv).
# Usage: server.py [PORT] [RELEASES_FILE]   (listens on 127.0.0.1; default 8089 and releases.tsv
# beside this script; point the host at it with --updates URL)
import csv, http.server, os, sys, urllib.parse
from xml.sax.saxutils import escape

RELEASES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "releases.tsv")


def version(text):
    """A version as numbers, part by part, without trailing zero parts: 1.1 == 1.1.0.0."""
    parts = [int(p) for p in text.strip().split(".")]
    while parts and parts[-1] == 0:
        parts.pop()
    return parts


def releases(program, current):
    with open(RELEASES, newline="") as f:
        return [r for r in csv.DictReader(f, delimiter="\t")
                if r["program"] == program and version(r["versiune"]) > version(current)]


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        items = "".join(
            "<actualizari><versiune>%s</versiune><data>%s</data><detalii>%s</detalii>"
            "<versiune_minima>%s</versiune_minima></actualizari>"
            % (escape(r["versiune"]), escape(r["data"]), escape(r["detalii"]), escape(r["versiune_minima"]))
            for r in releases(form.get("program", [""])[0], form.get("versiuneCurenta", ["0"])[0]))
        body = ('<ds xmlns="http://tempuri.org/ds.xsd">%s</ds>' % items).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8089
    if len(sys.argv) > 2:
        RELEASES = os.path.abspath(sys.argv[2])
    http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
