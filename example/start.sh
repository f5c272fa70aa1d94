#!/usr/bin/env bash
# Starts the example on a clean checkout: MariaDB with the schema and example/example.sql, the build,
# fastcgi-mono-server4 on 127.0.0.1:${FASTCGI_PORT:-9000} and nginx on 127.0.0.1:${PORT:-8080}.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
port=${PORT:-8080}
fastcgi=${FASTCGI_PORT:-9000}
run=$top/.run
bash "$top/db/start.sh" "$top/example/example.sql"
dotnet build "$top/BackEnd.slnx"
mkdir -p "$top/example/bin" "$run/nginx"
cp "$top"/src/bin/Debug/net48/*.dll "$top/example/bin/"
pkill -f "applications=/:$top/example" || true
[ -f "$run/nginx/nginx.pid" ] && nginx -p "$run/nginx" -c "$run/nginx.conf" -s stop 2>/dev/null || true
fastcgi-mono-server4 --applications=/:"$top/example" --socket=tcp:127.0.0.1:"$fastcgi" >"$run/fastcgi.log" 2>&1 &
cat >"$run/nginx.conf" <<CONF
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
  access_log $run/nginx/access.log;
  server {
    listen 127.0.0.1:$port;
    root $top/example;
    index Default.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_index Default.aspx;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fastcgi;
    }
  }
}
CONF
nginx -p "$run/nginx" -c "$run/nginx.conf"
url="http://127.0.0.1:$port/Default.aspx?barcode=DOC-1&user=u2"
for _ in $(seq 60); do curl -sf -o /dev/null "$url" && break; sleep 1; done
echo "The example page: $url"
