#!/usr/bin/env bash
# Builds the stand-ins, makes a fresh database from db/, and serves the site on 127.0.0.1:8080
# (PostgreSQL 5433, SQL Server stand-in 1433, fastcgi-mono-server4 9000, nginx 8080). State lives in /tmp/crm.
set -e
cd "$(dirname "$0")/.."
top=$PWD run=/tmp/crm
bash scripts/install.sh
for p in $run/*.pid; do [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true; done
[ -f $run/pg/postmaster.pid ] && runuser -u postgres -- /usr/lib/postgresql/*/bin/pg_ctl -D $run/pg stop -m fast >/dev/null || true
sleep 1; rm -rf $run; mkdir -p $run/csvsql $run/bin $run/ExportFiles/DematBatch $run/ExportFiles/ServerDebugging
chmod -R 777 $run
mkdir -p src/Bin src/ImportFiles src/Documents src/POS/management/Documents src/Web_Source/people/Documents
for d in src/_Project src/management src/PelraRia_ProjectManagement src/TrainingGround/Managementmodule; do ln -sfn $run/ExportFiles $d/ExportFiles; done

dotnet build stubs/SqlServer -c Release -o $run/sqlserver -v q -nologo >/dev/null
for s in stubs/*/; do
  [ -f $s/*.csproj ] && case $s in stubs/SqlServer/) ;; *) dotnet build $s -c Release -o $run/$(basename $s) -v q -nologo >/dev/null && cp $run/$(basename $s)/*.dll src/Bin/ ;; esac
done
[ -x stubs/CdslEncrypt/cdslencrypt ] && cp stubs/CdslEncrypt/cdslencrypt $run/bin/

pgbin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
runuser -u postgres -- $pgbin/initdb -D $run/pg -U postgres --auth=trust >/dev/null
runuser -u postgres -- $pgbin/pg_ctl -D $run/pg -l $run/pg.log -w start \
  -o "-p 5433 -k $run -c listen_addresses=127.0.0.1 -c DateStyle=ISO,MDY" >/dev/null
export PGOPTIONS="-c client_min_messages=warning"
psql="psql -q -h 127.0.0.1 -p 5433 -U postgres -v ON_ERROR_STOP=1"
$psql -c "create database crm" >/dev/null
for f in db/*.sql; do $psql -d crm -f "$f" >/dev/null; done

setsid nohup dotnet $run/sqlserver/SqlServer.dll > $run/sqlserver.log 2>&1 & echo $! > $run/sqlserver.pid
setsid nohup fastcgi-mono-server4 /applications=/:$top/src /socket=tcp:127.0.0.1:9000 > $run/mono.log 2>&1 & echo $! > $run/mono.pid
cat > $run/nginx.conf <<NGINX
worker_processes 1; pid $run/nginx.pid; error_log $run/nginx.log; daemon on;
events {}
http {
  access_log off; client_max_body_size 50m;
  client_body_temp_path $run/nx1; fastcgi_temp_path $run/nx2; proxy_temp_path $run/nx3; uwsgi_temp_path $run/nx4; scgi_temp_path $run/nx5;
  server {
    listen 127.0.0.1:8080; root $top/src;
    location = / { return 302 /Login.aspx; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
NGINX
/usr/sbin/nginx -c $run/nginx.conf
for i in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:8080/Login.aspx && break; sleep 1; done
echo "The back office runs at http://127.0.0.1:8080/Login.aspx  (sign in as admin / admin)"
