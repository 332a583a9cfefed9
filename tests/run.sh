#!/usr/bin/env bash
# Builds the solution and runs every test. The tests start the stand-in server on loopback; its
# HTTPS certificate is made here and trusted through SSL_CERT_FILE, and local time is UTC.
set -euo pipefail
cd "$(dirname "$0")/.."
certs=$(mktemp -d)
trap 'rm -rf "$certs"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
  -keyout "$certs/key.pem" -out "$certs/cert.pem" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$certs/cert.pem" > "$certs/trusted.pem"
export STANDIN_CERT="$certs/cert.pem" STANDIN_KEY="$certs/key.pem" SSL_CERT_FILE="$certs/trusted.pem" TZ=UTC
dotnet test ClientPlugins.slnx
