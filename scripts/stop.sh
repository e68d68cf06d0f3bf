#!/usr/bin/env bash
# Stops what scripts/start.sh started.
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
for name in fastcgi stubs; do
  [ -f "$run/$name.pid" ] && kill "$(cat "$run/$name.pid")" 2>/dev/null && rm -f "$run/$name.pid"
done
pkill -f "fastcgi-mono-server4 /applications=/:$root/web" 2>/dev/null
mariadb-admin --socket="$run/mysql.sock" shutdown 2>/dev/null
true
