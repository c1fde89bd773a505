#!/usr/bin/env bash
# Starts DBantlr here: builds the site, starts the SQL Server stand-in (stubs/SqlServer) on the schema,
# Debian's fastcgi-mono-server4 on the web root and nginx in front of it on 127.0.0.1, then says the URL.
# Everything runs in the background; `./start.sh stop` ends what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/.run"
web="$root/src/ConvertApp"
port=${PORT:-8085}

stop() {
    for f in "$run"/*.pid; do
        [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
        rm -f "$f"
    done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$run/nginx"

dotnet build -v q --nologo "$web/ConvertApp.csproj" > "$run/build.log" || { cat "$run/build.log"; exit 1; }

if [ -d "$root/stubs/SqlServer" ]; then
    dotnet build -v q --nologo "$root/stubs/SqlServer/SqlServer.csproj" > "$run/build.log" || { cat "$run/build.log"; exit 1; }
    dotnet "$root/stubs/SqlServer/bin/SqlServer.dll" 14330 "$root/src/Database/DBantlr.sql" > "$run/sqlserver.log" 2>&1 &
    echo $! > "$run/sqlserver.pid"
    for _ in $(seq 100); do grep -q "ready" "$run/sqlserver.log" && break; sleep 0.2; done
    grep -q "ready" "$run/sqlserver.log" || { cat "$run/sqlserver.log"; exit 1; }
fi

fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9085 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $run/nginx;
    fastcgi_temp_path $run/nginx;
    proxy_temp_path $run/nginx;
    uwsgi_temp_path $run/nginx;
    scgi_temp_path $run/nginx;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_index Default.aspx;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9085;
        }
    }
}
CONF
nginx -c "$run/nginx.conf"

for _ in $(seq 150); do
    curl -sf -o /dev/null "http://127.0.0.1:$port/About.aspx" && break
    sleep 0.2
done
echo "DBantlr is running: http://127.0.0.1:$port/"
