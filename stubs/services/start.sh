#!/usr/bin/env bash
# Starts the stand-ins of the outside services for the program's start command, in the
# background, and prints the id of each process it starts, one a line:
#   - server.py: the HTTP(S) stand-ins and the SMTP server (see its header and the README);
#   - s3rver (npm, installed into stubs/services/node_modules when missing): the S3 storage.
# Before that it maps the code's hard-coded host names to 127.0.0.1 in /etc/hosts (a marked block
# that stop.sh removes), makes a CA and a certificate for those names in RUN/services (once per RUN)
# and makes Mono trust that CA (cert-sync --user). Needs root (ports 80/443, /etc/hosts).
# Usage: stubs/services/start.sh RUN      Logs: RUN/log/services.log, RUN/log/s3rver.log
set -euo pipefail
AQUI=$(cd "$(dirname "$0")" && pwd)
RUN=$(mkdir -p "$1" && cd "$1" && pwd)
S=$RUN/services
mkdir -p "$S" "$RUN/log" "$RUN/outbox"
NOMES=$(python3 "$AQUI/server.py" --nomes)

# /etc/hosts: the block is rewritten in place (the file may be a mount point).
"$AQUI/stop.sh" "$RUN" --so-hosts
{ echo "# stubs/services BEGIN"; for n in $NOMES; do echo "127.0.0.1 $n"; done; echo "# stubs/services END"; } >> /etc/hosts

# CA (kept in RUN, never committed; its name is its own, so that no CA of another run is taken for it) and
# the stand-ins' certificate for all the names.
if [ ! -f "$S/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout "$S/ca.key" -out "$S/ca.crt" \
    -subj "/CN=Stand-ins WebApiServiceMobile CA $(date +%Y%m%d%H%M%S)-$$" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
fi
openssl req -newkey rsa:2048 -nodes -keyout "$S/servidor.key" -out "$S/servidor.csr" -subj "/CN=stand-ins" 2>/dev/null
{ printf 'subjectAltName='; printf 'DNS:%s,' $NOMES | sed 's/,$//'; printf '\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n'; } > "$S/servidor.ext"
openssl x509 -req -in "$S/servidor.csr" -CA "$S/ca.crt" -CAkey "$S/ca.key" -CAcreateserial -days 825 \
  -extfile "$S/servidor.ext" -out "$S/servidor.crt" 2>/dev/null
cert-sync --quiet --user "$S/ca.crt" > "$RUN/log/cert-sync.log" 2>&1

python3 "$AQUI/server.py" "$RUN" > "$RUN/log/services.log" 2>&1 &
echo $!

if [ ! -f "$AQUI/node_modules/s3rver/bin/s3rver.js" ]; then
  (cd "$AQUI" && npm install --no-audit --no-fund --no-package-lock > "$RUN/log/npm-install.log" 2>&1) || true
fi
if [ -f "$AQUI/node_modules/s3rver/bin/s3rver.js" ]; then
  rm -rf "$S/s3"
  node "$AQUI/node_modules/s3rver/bin/s3rver.js" -d "$S/s3" -a 127.0.0.1 -p 4568 --configure-bucket arquivos \
    > "$RUN/log/s3rver.log" 2>&1 &
  echo $!
else
  echo "s3rver not installed (see $RUN/log/npm-install.log): no S3 stand-in" >&2
fi

for _ in $(seq 1 50); do
  (exec 3<>/dev/tcp/127.0.0.1/8089) 2>/dev/null && exit 0
  sleep 0.1
done
echo "stand-ins not listening yet, see $RUN/log/services.log" >&2
