#!/usr/bin/env python3
# Stand-in for the whois servers that the whois config (Config/WhoisConfig.xml) names, which cannot be had here.
# A TCP server (default 127.0.0.43, the address of the config's server whois.idnws in the stand-in DNS root, port 43):
# it reads the query line (an IP address), answers with the record it holds for that address (records.txt: records
# separated by blank lines, each beginning with "[address]") or with "% No match found for <query>", and closes.
# Usage: python3 server.py [address [port]]; each query is logged on stdout.
import os, socketserver, sys

HERE = os.path.dirname(os.path.abspath(__file__))


def records():
	found = {}
	with open(os.path.join(HERE, "records.txt")) as f:
		for block in f.read().split("\n\n"):
			lines = block.strip().split("\n")
			if lines[0].startswith("["):
				found[lines[0].strip("[]")] = "\n".join(lines[1:]) + "\n"
	return found


class Handler(socketserver.StreamRequestHandler):
	def handle(self):
		query = self.rfile.readline().decode("ascii", "replace").strip()
		answer = records().get(query, "% No match found for " + query + "\n")
		self.wfile.write(answer.encode())
		print("query %s" % query, flush=True)


if __name__ == "__main__":
	address = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.43"
	port = int(sys.argv[2]) if len(sys.argv) > 2 else 43
	socketserver.ThreadingTCPServer.allow_reuse_address = True
	server = socketserver.ThreadingTCPServer((address, port), Handler)
	print("whois stand-in at %s:%d" % (address, port), flush=True)
	server.serve_forever()
