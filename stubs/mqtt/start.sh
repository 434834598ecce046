#!/usr/bin/env bash
# MQTT broker for the project: Debian's mosquitto on 127.0.0.1, plain on 1883 and TLS 1.2 on
# 8883. Makes a test CA (ca.crt) and a server certificate for localhost/127.0.0.1 with openssl
# into the folder given (once), writes mosquitto.conf there and runs mosquitto in the foreground.
# Usage: stubs/mqtt/start.sh <folder>
set -e
dir="$(mkdir -p "${1:?usage: start.sh <folder>}" && cd "$1" && pwd)"
cd "$dir"
if [ ! -f server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=MiroraR3D test CA" \
        -keyout ca.key -out ca.crt 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout server.key -out server.csr 2>/dev/null
    printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n' > server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 \
        -extfile server.ext -out server.crt 2>/dev/null
fi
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
