# Stand-in for the Hong Kong Observatory time server, which can't be reached from here.
# Answers every GET, asked directly or as HTTP proxy, with "0=" and the milliseconds since 1970 (UTC) of this machine's clock.
import sys, time
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = b"0=%d" % int(time.time() * 1000)
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
