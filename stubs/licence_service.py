#!/usr/bin/env python3
"""Stand-in for the licence service that LicenseValidator posts to (the BaseUrl setting).

The real service cannot be had here, so this one always refuses: every request, whatever its
method and path, is answered with HTTP 200 and a JSON body whose "ok" and "allowed" are false,
with an "error" and a "message". It listens on 127.0.0.1 at the port given on its command line:

    python3 stubs/licence_service.py 18080
"""
import http.server
import json
import sys

BODY = json.dumps({
    "ok": False,
    "allowed": False,
    "error": "not_licensed",
    "message": "This machine holds no licence.",
}).encode("utf-8")


class RefusingHandler(http.server.BaseHTTPRequestHandler):
    def refuse(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(BODY)))
        self.end_headers()
        self.wfile.write(BODY)

    def __getattr__(self, name):
        # Any method, even one with a made-up name, is dispatched to do_<METHOD> and refused.
        if name.startswith("do_"):
            return self.refuse
        raise AttributeError(name)


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), RefusingHandler).serve_forever()
