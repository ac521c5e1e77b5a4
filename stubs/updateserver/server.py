#!/usr/bin/env python3
# Stand-in for the vendor's update, look-alike table and logo servers of IdnWebShield, which cannot be had here.
# An HTTP server on a loopback address (default 127.0.0.80, port 80) answering GET with the file below www/ named by
# the path of the URL, also when it is asked as upstream proxy (request line with the whole URL: ip/port of
# Config/update/DynamicUpdateInfo.xml). The program reads what comes after the header up to the end tag it expects.
#   /update/list.xml      program updates (updateidnwebshield page, detectnewversion automation)
#   /update/installer     the installer: base64 of installer.exe (built from installer.cs with mcs) and </installer>
#   /idnccd/list.xml      look-alike tables (updateidnccd page), /idnccd/<table>.xml a table
#   /logo/logo.xml        the logo set (LogoController, dynamic flag logoctrlurl)
# Usage: python3 server.py [address [port]]; each request is logged on stdout.
import base64, os, shutil, subprocess, sys, tempfile, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))


def build_installer():
	folder = tempfile.mkdtemp(prefix="idnws-installer-")
	out = os.path.join(folder, "installer.exe")
	try:
		subprocess.run(["mcs", "-out:" + out, os.path.join(HERE, "installer.cs")], check=True, stdout=subprocess.DEVNULL)
		with open(out, "rb") as f:
			return base64.b64encode(f.read()) + b"</installer>"
	except (OSError, subprocess.CalledProcessError) as e:
		print("installer not built: %s" % e, flush=True)
		return None
	finally:
		shutil.rmtree(folder, ignore_errors=True)


class Handler(BaseHTTPRequestHandler):
	def do_GET(self):
		path = urllib.parse.urlsplit(self.path).path
		body = None
		if path == "/update/installer":
			body = INSTALLER
		else:
			file = os.path.normpath(os.path.join(HERE, "www", path.lstrip("/")))
			if file.startswith(os.path.join(HERE, "www") + os.sep) and os.path.isfile(file):
				with open(file, "rb") as f:
					body = f.read()
		status = "200 OK" if body is not None else "404 Not Found"
		if body is None:
			body = b"<html><body>404 not found</body></html>"
		# one write: the program takes what arrives together with the header
		self.wfile.write(("HTTP/1.0 %s\r\nContent-Type: text/xml\r\nContent-Length: %d\r\nConnection: close\r\n\r\n"
			% (status, len(body))).encode() + body)
		print("GET %s %s" % (self.path, status[:3]), flush=True)

	def log_message(self, format, *args):
		pass


if __name__ == "__main__":
	address = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.80"
	port = int(sys.argv[2]) if len(sys.argv) > 2 else 80
	INSTALLER = build_installer()
	server = ThreadingHTTPServer((address, port), Handler)
	print("update server stand-in at %s:%d" % (address, port), flush=True)
	server.serve_forever()
