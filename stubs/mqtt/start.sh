#!/usr/bin/env bash
# MQTT broker for the project: Debian's mosquitto on 127.0.0.1, plain on 1883 and TLS 1.2 on
# 8883. Makes a test CA (ca.crt) and a server certificate for localhost/127.0.0.1 with
# stubs/certs.sh into the folder given (once), writes mosquitto.conf there and runs mosquitto in
# the foreground.
# Usage: stubs/mqtt/start.sh <folder>
set -e
stubs="$(cd "$(dirname "$0")/.." && pwd)"
dir="$(mkdir -p "${1:?usage: start.sh <folder>}" && cd "$1" && pwd)"
cd "$dir"
"$stubs/certs.sh" "$dir"
cat > mosquitto.conf <<CONF
user $(id -un)
allow_anonymous true
listener 1883 127.0.0.1
listener 8883 127.0.0.1
cafile $dir/ca.crt
certfile $dir/server.crt
keyfile $dir/server.key
tls_version tlsv1.2
CONF
exec /usr/sbin/mosquitto -c "$dir/mosquitto.conf"
