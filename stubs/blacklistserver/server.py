#!/usr/bin/env python3
# Stand-in for the vendor's blacklist and report server (which can't be had), the server GarlaDor.Http.BlacklistManager
# talks to through HttpProxyClient (settings: source and reporturl of Config/BlacklistCtrl.xml). HttpProxyClient connects
# to port 80 of the host named in the URL, so this listens on 127.0.0.21 port 80 (arguments: address, port).
#  - GET (the online load, UrlBlacklist.LoadBlacklistOnline): the list blacklist.xml beside this file as a plain value
#    "0x<list>" (no round of encryption, so no key is needed) followed by "</blacklist>", the end mark the reply is cut at.
#    A licence key only comes in the query (licensekey=...) when the settings say sendlicense=on.
#  - POST reportlink=<base64 of "link;comment", with %3D %2F %2B> (BlacklistManager.ReportLink): answers with a <result>
#    line saying what it received; a report without a link is refused.
# Every request line is printed, so a test can see what reached the server.
import base64
import html
import os
import socketserver
import sys
import urllib.parse

LIST = os.path.join(os.path.dirname(os.path.abspath(__file__)), "blacklist.xml")


def report(body):
	fields = urllib.parse.parse_qs(body, keep_blank_values=True)
	try:
		text = base64.b64decode(fields.get("reportlink", [""])[0]).decode("utf-8")
	except Exception:
		return "<result>refused: the report is not base64 of link;comment</result>"
	link, _, comment = text.partition(";")
	if link.strip() == "":
		return "<result>refused: no link received</result>"
	return "<result>received link " + html.escape(link) + " with comment " + html.escape(comment) + "</result>"


class Handler(socketserver.StreamRequestHandler):
	def handle(self):
		head = b""
		while not head.endswith(b"\r\n\r\n"):
			byte = self.rfile.read(1)
			if not byte:
				return
			head += byte
		lines = head.decode("latin-1").split("\r\n")
		print(lines[0], flush=True)
		length = 0
		for line in lines[1:]:
			if line.lower().startswith("content-length:"):
				length = int(line[15:].strip())
		body = self.rfile.read(length).decode("latin-1") if length > 0 else ""
		if lines[0].startswith("POST"):
			content = "<?xml version=\"1.0\"?>\r\n<report>\r\n" + report(body) + "\r\n</report>\r\n"
			kind = "text/xml"
		else:
			with open(LIST, encoding="utf-8") as f:
				content = "0x" + f.read() + "</blacklist>"
			kind = "text/plain"
		data = content.encode("utf-8")
		self.wfile.write(("HTTP/1.0 200 OK\r\nContent-Type: " + kind + "\r\nContent-Length: " + str(len(data))
			+ "\r\nConnection: close\r\n\r\n").encode("latin-1") + data)


class Server(socketserver.ThreadingTCPServer):
	allow_reuse_address = True
	daemon_threads = True


if __name__ == "__main__":
	address = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.21"
	port = int(sys.argv[2]) if len(sys.argv) > 2 else 80
	with Server((address, port), Handler) as server:
		print("blacklist server listening on " + address + ":" + str(port), flush=True)
		server.serve_forever()
