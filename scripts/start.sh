#!/usr/bin/env bash
# Starts, all on 127.0.0.1, with the state kept in .run/:
#   MariaDB on port 3307 with the schema and seed data of db/*.sql (loaded afresh at every start),
#   the stand-in servers of stubs/StubServers at http://127.0.0.1:8090/,
#   the site (fastcgi-mono-server4 on 9000 behind nginx) at http://127.0.0.1:8080/.
# It builds nothing: scripts/test.sh builds first.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run
"$root/scripts/stop.sh" >/dev/null 2>&1 || true
mkdir -p "$run/home" "$run/tmp" "$run/nginx" /tmp/site-mail

if [ ! -d "$run/db/mysql" ]; then
  mariadb-install-db --datadir="$run/db" --user=root --auth-root-authentication-method=socket > "$run/db-install.log" 2>&1
fi
mariadbd --datadir="$run/db" --port=3307 --bind-address=127.0.0.1 --socket="$run/mysql.sock" \
  --pid-file="$run/mariadb.pid" --user=root > "$run/mariadb.log" 2>&1 &
for i in $(seq 120); do mariadb-admin --socket="$run/mysql.sock" ping >/dev/null 2>&1 && break; sleep 0.5; done
for f in "$root"/db/*.sql; do mariadb --socket="$run/mysql.sock" < "$f"; done
# the surface app controls generated from the former data are written again on first use
find "$root/web/controls/surface" -name '*.ascx' ! -name surface_form.ascx ! -name surfaceLookups.ascx ! -name surfaceGrids.ascx ! -name surface_view.ascx -delete 2>/dev/null || true

nohup mono "$root/stubs/StubServers/bin/StubServers.exe" http://127.0.0.1:8090/ > "$run/stubs.log" 2>&1 &
echo $! > "$run/stubs.pid"

HOME=$run/home TMPDIR=$run/tmp MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root/web" \
  /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
worker_processes 1; pid $run/nginx.pid; error_log $run/nginx.err;
events { worker_connections 64; }
http { access_log off; client_max_body_size 20m;
  client_body_temp_path $run/nginx/body; fastcgi_temp_path $run/nginx/fcgi; proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  server { listen 127.0.0.1:8080; root $root/web;
    location ~* ^/(bin|obj|App_Data)(/|$) { return 404; }
    location / { fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
nginx -c "$run/nginx.conf"

# the first request starts the application and compiles the markup
for i in $(seq 120); do
  [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/home)" = 200 ] && { echo "site up at http://127.0.0.1:8080/"; exit 0; }
  sleep 1
done
echo "the site did not answer; see $run/fastcgi.log" >&2
exit 1
