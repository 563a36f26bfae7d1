#!/usr/bin/env python3
"""Stand-in servers for the author's hosts, on 127.0.0.1 (stubs/windows-env starts them).

Port 80: the update site, serving /wp-content/uploads/version.txt from RUN/version.txt (first line
the newest version, second the update total), and the connectivity check page of www.bing.com.
Port 25: an SMTP sink that accepts the error-report mail and writes each message to RUN/mail/.
Usage: servers.py RUN
"""
import http.server
import os
import socketserver
import sys
import threading
import time

RUN = sys.argv[1]


class Web(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        host = (self.headers.get("Host") or "").split(":")[0]
        if self.path == "/wp-content/uploads/version.txt" and host == "www.suite-home.example":
            with open(os.path.join(RUN, "version.txt"), "rb") as f:
                body = f.read()
        elif host == "www.bing.com":
            body = b"<html><body>connected</body></html>"
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


class Smtp(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 localhost ESMTP")
        while True:
            line = self.rfile.readline().decode(errors="replace").strip()
            if not line:
                return
            verb = line.split(" ")[0].upper()
            if verb in ("EHLO", "HELO"):
                self.reply("250 localhost")
            elif verb == "DATA":
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                lines = []
                while True:
                    data = self.rfile.readline().decode(errors="replace")
                    if data in (".\r\n", ".\n", ""):
                        break
                    lines.append(data[1:] if data.startswith("..") else data)
                name = "%d-%d.eml" % (time.time() * 1000, threading.get_ident())
                with open(os.path.join(RUN, "mail", name), "w") as f:
                    f.writelines(lines)
                self.reply("250 OK")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("250 OK")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    os.makedirs(os.path.join(RUN, "mail"), exist_ok=True)
    web = Server(("127.0.0.1", 80), Web)
    smtp = Server(("127.0.0.1", 25), Smtp)
    for server in (web, smtp):
        threading.Thread(target=server.serve_forever, daemon=True).start()
    open(os.path.join(RUN, "servers.ready"), "w").close()
    threading.Event().wait()


if __name__ == "__main__":
    main()
