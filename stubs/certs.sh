#!/usr/bin/env bash
# Test certificates for the project's TLS stand-ins, made with openssl into the folder given (once):
# a CA (ca.crt, ca.key) and a server certificate for localhost/127.0.0.1 signed by it (server.crt,
# server.key). Usage: stubs/certs.sh <folder>
set -e
mkdir -p "${1:?usage: certs.sh <folder>}"
cd "$1"
if [ ! -f server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=MiroraR3D test CA" \
        -keyout ca.key -out ca.crt 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout server.key -out server.csr 2>/dev/null
    printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n' > server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 \
        -extfile server.ext -out server.crt 2>/dev/null
fi
