#!/usr/bin/env bash
# Builds and runs all tests. Servers the tests need are started here on 127.0.0.1 and stopped at
# the end.
set -e
cd "$(dirname "$0")"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
python3 stubs/cidem/server.py >/dev/null 2>&1 & pids+=($!)
python3 stubs/gamification/server.py >/dev/null 2>&1 & pids+=($!)
python3 stubs/content/server.py >/dev/null 2>&1 & pids+=($!)
# MQTT broker (plain 1883, TLS 8883); the tests read its CA from $MQTT_CERTS/ca.crt.
export MQTT_CERTS="${MQTT_CERTS:-/tmp/mirora-mqtt}"
stubs/mqtt/start.sh "$MQTT_CERTS" > /dev/null 2>&1 & pids+=($!)
for i in $(seq 50); do (: > /dev/tcp/127.0.0.1/8883) 2>/dev/null && break; sleep 0.2; done
/usr/bin/python3 stubs/linksmart/linksmart.py stubs/linksmart/catalogue.json >/dev/null 2>&1 & pids+=($!)
# FTP media server (Debian's python3-pyftpdlib), anonymous and read-only on stubs/ftp/media.
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d stubs/ftp/media >/dev/null 2>&1 & pids+=($!)
dotnet test MiroraR3D.sln
