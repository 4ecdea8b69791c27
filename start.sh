#!/usr/bin/env bash
# Starts the web application the way IIS would: fastcgi-mono-server4 behind nginx on 127.0.0.1,
# with the database stand-in file and the outside-service stand-ins. Prints the URL.
# Usage: ./start.sh [--no-build]      Stop with ./stop.sh
# RUN_DIR (default .run), PORT and FCGI_PORT let several copies run side by side; they share the
# stand-ins of the outside services (started by the first copy).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=${RUN_DIR:-$ROOT/.run}
export RUN_DIR=$RUN
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9001}
export MONO_IOMAP=all

[ -f "$RUN/pids" ] && ./stop.sh
exec 9> /tmp/WebApiServiceMobile.build.lock
flock 9
if [ "${1:-}" != "--no-build" ]; then
  dotnet build WebApiServiceMobile.slnx -nologo -v q -clp:ErrorsOnly
fi

# The web root: Web.config (the app rewrites it at run time), Global.asax, bin/ with its version file (IntegraServiceWebApiVersion.txt) and the data folders.
WWW=$RUN/www
mkdir -p "$WWW" "$RUN/log" "$RUN/nginx"
cp -f 002_WebApiServiceMobile/Web.config 002_WebApiServiceMobile/UraIntegracao.config 002_WebApiServiceMobile/Global.asax 002_WebApiServiceMobile/Gateway.aspx 002_WebApiServiceMobile/IntegraServiceWebApiVersion.txt "$WWW/"
# A fresh random key signs the bearer tokens of this run (appSetting chaveToken; none is committed), and
# a fresh token is the one the Evbetor partner must send (appSetting EvbetorToken).
sed -i "s|key=\"chaveToken\" value=\"\"|key=\"chaveToken\" value=\"$(head -c 32 /dev/urandom | base64 | tr -d '\n/+=')\"|" "$WWW/Web.config"
sed -i "s|key=\"EvbetorToken\" value=\"\"|key=\"EvbetorToken\" value=\"$(head -c 32 /dev/urandom | base64 | tr -d '\n/+=')\"|" "$WWW/Web.config"
rm -rf "$WWW/bin" && cp -r 002_WebApiServiceMobile/bin "$WWW/bin"
[ -d 002_WebApiServiceMobile/Areas ] && cp -r 002_WebApiServiceMobile/Areas "$WWW/"
[ -d 002_WebApiServiceMobile/AceiteDigital ] && cp -r 002_WebApiServiceMobile/AceiteDigital "$WWW/"   # images the acceptance PDFs stamp
cp -rn 002_WebApiServiceMobile/PortalService "$WWW/"   # the portal front end's theme and manifest, which the program rewrites: kept when there
mkdir -p "$WWW/App_Data" "$WWW/TempRelatorios" "$WWW/Arquivos"
flock -u 9
for f in db/*.sql; do
  [ -e "$f" ] || continue
  db="$WWW/App_Data/$(basename "$f" .sql).db"
  # decimal/numeric/money columns declared "real money", "real decimal(p,s)": SQLite's REAL affinity keeps a whole 40 as
  # 40.0, so that 40 / 100 is 0.4 and AVG tells them from int columns, as on SQL Server (NUMERIC affinity stores it as 40)
  [ -f "$db" ] || sed -E 's/([[:space:]])(money|smallmoney|decimal|numeric)\b/\1real \2/I' "$f" | sqlite3 "$db"
done

: > "$RUN/pids"
# Stand-ins of the outside services (stubs/services), when present.
if [ -x stubs/services/start.sh ] && ! (exec 3<>/dev/tcp/127.0.0.1/8089) 2>/dev/null; then
  stubs/services/start.sh "$RUN" >> "$RUN/pids"
  touch "$RUN/services.started"
fi

# The program's current folder is the web root (what it writes there, e.g. 001's LogDll.txt, stays in the run).
(cd "$WWW" && exec fastcgi-mono-server4 /applications=/:"$WWW"/ /socket=tcp:127.0.0.1:$FCGI_PORT \
  /logfile="$RUN/log/fastcgi.log" > "$RUN/log/mono.out" 2>&1) &
echo $! >> "$RUN/pids"

cat > "$RUN/nginx/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx/nginx.pid;
error_log $RUN/log/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/log/nginx-access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$PORT;
    root $WWW;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
    }
  }
}
CONF
nginx -c "$RUN/nginx/nginx.conf" -p "$RUN/nginx"
sleep 0.5
cat "$RUN/nginx/nginx.pid" >> "$RUN/pids"

# Wait until the application answers (the first request compiles and starts it).
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/api/TesteConexao" || true)
  [ "$code" != "000" ] && [ "$code" != "502" ] && [ "$code" != "504" ] && break
  sleep 1
done
echo "WebApiServiceMobile: http://127.0.0.1:$PORT/"
