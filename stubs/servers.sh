#!/usr/bin/env bash
# Starts the stand-ins for the launcher's servers (stubs/server/server.py) on 127.0.0.1 and builds the
# stand-in game. Points the servers' host names at 127.0.0.1 in /etc/hosts and trusts a local CA made
# here for the sign-in service's certificate. Needs root; does nothing that is done already.
set -euo pipefail
cd "$(dirname "$0")"
state=../.run/stubs
mkdir -p "$state" game/bin

gcc -O2 -o game/bin/MELREMEX.exe game/MELREMEX.c

hosts="cdn.game-mirror.example mirror01.game-mirror.example beta12.game-mirror.example ipinfo.io m1.molo.gs www.molo.gs www.game-portal.example"
grep -q "m1.molo.gs" /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts

if [ ! -f "$state/server.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=AlleMex stand-in CA $(date +%s)" \
    -keyout "$state/ca.key" -out "$state/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=m1.molo.gs" \
    -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:m1.molo.gs\n' > "$state/san.ext"
  openssl x509 -req -in "$state/server.csr" -CA "$state/ca.crt" -CAkey "$state/ca.key" -CAcreateserial \
    -days 3650 -extfile "$state/san.ext" -out "$state/server.crt" 2>/dev/null
  cp "$state/ca.crt" /usr/local/share/ca-certificates/allemex-stand-in-ca.crt
  update-ca-certificates >/dev/null 2>&1
fi

if ! (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null; then
  nohup python3 server/server.py "$state/server.crt" "$state/server.key" > "$state/server.log" 2>&1 &
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null && break; sleep 0.1; done
fi
