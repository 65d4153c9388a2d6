#!/usr/bin/env bash
# Starts the example: builds, then starts the outside-services stand-in, fastcgi-mono-server4 (example/
# at /, StockTickerService at /StockTickerService) and nginx, all on 127.0.0.1, and prints the address.
# With a command, runs it and then stops them all; without one, serves until interrupted.
# Ports: EXAMPLE_PORT (8080), FASTCGI_PORT (9000); the stand-in's 8899 is the one the web.configs name.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
port=${EXAMPLE_PORT:-8080}
fastcgi=${FASTCGI_PORT:-9000}
run=$(mktemp -d)
dotnet build "$root/GARVEREN.slnx" -nologo -v q >&2
stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null
  kill $(jobs -p) 2>/dev/null
  wait 2>/dev/null
  rm -rf "$run"
}
trap stop EXIT
trap 'exit 130' INT TERM
mono "$root/stubs/OutsideServices/bin/Debug/OutsideServices.exe" 8899 >"$run/outside.log" 2>&1 &
fastcgi-mono-server4 "/applications=/:$root/example,/StockTickerService:$root/StockTickerService" \
  "/socket=tcp:127.0.0.1:$fastcgi" >"$run/fastcgi.log" 2>&1 &
mkdir -p "$run/tmp"
cat >"$run/nginx.conf" <<CONF
user root;
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp;
  fastcgi_temp_path $run/tmp;
  server {
    listen 127.0.0.1:$port;
    root $root/example;
    location / {
      if (\$uri = /) { rewrite ^ /Default.aspx last; }
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fastcgi;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" -p "$run" &
for i in $(seq 1 180); do
  curl -s -o /dev/null -m 60 "http://127.0.0.1:$port/Default.aspx" && break
  sleep 1
done
echo "Example: http://127.0.0.1:$port/" >&2
if [ $# -gt 0 ]; then "$@"; else wait; fi
