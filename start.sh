#!/bin/bash
# Starts the site: Debian's fastcgi-mono-server4 on src/ behind nginx on 127.0.0.1:${PORT:-8080}.
# "./start.sh stop" stops what it started.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run="$here/.run"
port=${PORT:-8080}
fcgi=${FCGI_PORT:-9123}
stop() {
  for p in nginx fastcgi; do
    if [ -f "$run/$p.pid" ]; then kill "$(cat "$run/$p.pid")" 2>/dev/null || true; rm -f "$run/$p.pid"; fi
  done
}
if [ "$1" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$run"
dotnet build "$here/src/Welririx.CDR.Building.csproj" -nologo -v q
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$here/src/" /socket=tcp:127.0.0.1:$fcgi /printlog=false > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  include /etc/nginx/mime.types;
  client_body_temp_path $run/tmp;
  fastcgi_temp_path $run/tmp;
  proxy_temp_path $run/tmp;
  uwsgi_temp_path $run/tmp;
  scgi_temp_path $run/tmp;
  server {
    listen 127.0.0.1:$port;
    root $here/src;
    charset utf-8;
    location = / { return 302 /Default.aspx; }
    location ~ \.css$ { }
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
mkdir -p "$run/tmp"
nginx -c "$run/nginx.conf"
for i in $(seq 1 60); do
  curl -sf -o /dev/null "http://127.0.0.1:$port/Default.aspx" && break
  if [ "$i" = 60 ]; then echo "The site did not answer (see $run/fastcgi.log)" >&2; stop; exit 1; fi
  sleep 1
done
echo "Site: http://127.0.0.1:$port/Default.aspx"
