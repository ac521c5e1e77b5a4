#!/usr/bin/env bash
# Ends the two nsd instances of the stand-in DNS root (see start.sh), by their pid files.
STATE=/tmp/idnws-dnsroot
for name in root tld; do
	if [ -f "$STATE/$name.pid" ]; then
		pid=$(cat "$STATE/$name.pid")
		kill "$pid" 2>/dev/null || true
		for i in $(seq 1 50); do
			kill -0 "$pid" 2>/dev/null || break
			sleep 0.1
		done
		rm -f "$STATE/$name.pid"
	fi
done
exit 0
