#!/usr/bin/env python3
"""Stand-in for TormeLor's configuration server (a sign-in service, not rebuilt here).

Serves, on this machine:
  GET  /?name=&ver=&pw=&client=  the user's XML: a user element, a name element with a fresh
                                 authCode, and one server element per --server
  GET  /proxy.pac                a PAC file that sends the browser to localhost:--forward-port
  GET  /start?name=&auth=&ver=   a start page that shows what it was called with
  POST /server                   the speed log: logs the servers and speeds it was sent
"""
import argparse, html, re, secrets, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import quoteattr

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=80)
parser.add_argument("--server", action="append", default=[], help="host:port of an SSH server")
parser.add_argument("--auto", action="store_true", help="autoServerSelection=\"true\"")
parser.add_argument("--remote-file", default="speedtest.dat")
parser.add_argument("--remote-size", default="1024", help="KB")
parser.add_argument("--forward-port", default="18080")
args = parser.parse_args()


class Handler(BaseHTTPRequestHandler):
    def reply(self, body, content_type):
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/proxy.pac":
            self.reply('function FindProxyForURL(url, host) { return "PROXY localhost:%s"; }\n'
                       % args.forward_port, "application/x-ns-proxy-autoconfig")
        elif url.path == "/start":
            rows = "".join("<li>%s: %s</li>" % (k, html.escape(query.get(k, "")))
                           for k in ("name", "auth", "ver"))
            self.reply("<html><body><h1>TormeLor start page</h1><ul>%s</ul></body></html>" % rows,
                       "text/html")
        elif url.path == "/":
            servers = "".join('<server host=%s port=%s />' % (quoteattr(h), quoteattr(p))
                              for h, p in (s.rsplit(":", 1) for s in args.server))
            self.reply('<config><user autoServerSelection=%s remoteFileName=%s remoteFileSize=%s />'
                       '<name authCode="%s" />%s</config>'
                       % (quoteattr("true" if args.auto else "false"), quoteattr(args.remote_file),
                          quoteattr(args.remote_size), secrets.token_hex(8), servers),
                       "text/xml")
        else:
            self.send_error(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        if urlsplit(self.path).path != "/server":
            self.send_error(404)
            return
        form = {k: v[0] for k, v in parse_qs(body).items()}
        i = 0
        while "servers[%d][ip]" % i in form:
            print("speed log: %s %s:%s %s KB/s" % (form.get("bsid"), form["servers[%d][ip]" % i],
                  form.get("servers[%d][port]" % i), form.get("servers[%d][speed]" % i)), flush=True)
            i += 1
        self.reply("ok", "text/plain")

    def log_message(self, format, *a):
        line = re.sub(r"pw=[^&\s]*", "pw=********", format % a)
        print("%s %s" % (self.address_string(), line), file=sys.stderr, flush=True)


ThreadingHTTPServer(("localhost", args.port), Handler).serve_forever()
