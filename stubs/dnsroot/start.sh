#!/usr/bin/env bash
# Stand-in DNS root for the resolver's tests: two nsd instances on loopback, port 53.
#   127.53.0.1  root zone (root.zone), delegates idnws., idnttl., idnd. (with glue), idnx. and idnsub. (without) to 127.53.0.2
#   127.53.0.2  the test top-level zones (idnws.zone, idnttl.zone, idnx.zone, idnd.zone, idnsub.zone)
# The resolver reaches it through the dynamic flag rootserver=16790911 (127.53.0.1 as new IPAddress(long) takes it).
# State (pid files, logs) in /tmp/idnws-dnsroot. stop.sh ends both.
set -euo pipefail
cd "$(dirname "$0")"
STATE=/tmp/idnws-dnsroot
mkdir -p "$STATE"
export PATH="$PATH:/usr/sbin"
if ! command -v nsd >/dev/null 2>&1 || ! command -v dig >/dev/null 2>&1; then
	export DEBIAN_FRONTEND=noninteractive
	apt-get update -qq
	apt-get install -y -qq nsd bind9-dnsutils >/dev/null
fi
for name in root tld; do
	if [ -f "$STATE/$name.pid" ] && kill -0 "$(cat "$STATE/$name.pid")" 2>/dev/null; then
		continue
	fi
	nsd -c "$PWD/nsd-$name.conf"
done
# wait until both answer
for i in $(seq 1 50); do
	if [ -s "$STATE/root.pid" ] && [ -s "$STATE/tld.pid" ] \
		&& dig +short +time=1 +tries=1 @127.53.0.1 a.root A >/dev/null 2>&1 \
		&& dig +short +time=1 +tries=1 @127.53.0.2 ns1.idnws A >/dev/null 2>&1; then
		exit 0
	fi
	sleep 0.2
done
echo "stand-in DNS root did not start, see $STATE/*.log" >&2
exit 1
