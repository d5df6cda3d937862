#!/usr/bin/env bash
# Start: builds if needed, starts the SQL Server replacement, fastcgi-mono-server4 and nginx on
# 127.0.0.1 and prints the URL. Browse it as localhost: the installer records that domain, and the
# code lets the site's own pages call its Web API without a signature only when the domain is localhost. The site runs from a copy of the web root in .run/site, so the
# checkout's Web.config stays uninstalled; delete .run to start over with the installer.
#   ./start.sh [port]          (default 8080; fastcgi on 9000, SQL Server replacement on 14330; the stand-ins
#                              for the SMTP server, SMS service and maker's APIs on SMTP_PORT, SMS_PORT, API_PORT,
#                              default 2525, 8092, 8090 as the settings name them)
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
port=${1:-8080}
fcgi=${FCGI_PORT:-9000}
sql=${SQL_PORT:-14330}
run=${RUN_DIR:-$root/.run}
smtp=${SMTP_PORT:-2525} sms=${SMS_PORT:-8092} api=${API_PORT:-8090}
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx-light)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
web=ValsaLia/src/Web
[ -f $web/bin/ValsaLia.Web.dll ] && [ -f stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll ] && [ -f stubs/OutsideServices/bin/Debug/net10.0/OutsideServices.dll ] || dotnet build ValsaLia.sln -nologo -v q -clp:ErrorsOnly

mkdir -p "$run/db" "$run/site"
# The copy keeps what the site writes (Web.config, settings, uploads); code and views are refreshed.
if [ ! -f "$run/site/Web.config" ]; then
  cp -a $web/. "$run/site/"; rm -rf "$run/site/obj"
  # the settings of the copy name the stand-ins' ports
  sed -i "s|127.0.0.1:8092/|127.0.0.1:$sms/|" "$run/site/Web.config"
  sed -i "s|<port>2525</port>|<port>$smtp</port>|" "$run/site/Config/Email.config"
  sed -i "s|127.0.0.1:8090/|127.0.0.1:$api/|" "$run/site/Config/CmsConfig.config"
fi
cp -a $web/bin/. "$run/site/bin/"
(cd $web && find . -name '*.cshtml' -not -path './obj/*' -exec cp --parents {} "$run/site/" \;)

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$sql" "$run/db" > "$run/sql.log" 2>&1 &
echo $! > "$run/sql.pid"
# Stand-ins for the SMTP server, the SMS service and the maker's APIs (ports from Config/Email.config,
# Web.config SmsApiUrl and Config/CmsConfig.config); what they receive is saved in $run/outside
dotnet stubs/OutsideServices/bin/Debug/net10.0/OutsideServices.dll "$run/outside" $smtp $sms $api > "$run/outside.log" 2>&1 &
echo $! > "$run/outside.pid"
fastcgi-mono-server4 /applications=/:"$run/site" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx.conf" <<NGINX
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_max_body_size 100m;
  client_body_temp_path $run/nginx-tmp;
  fastcgi_temp_path $run/nginx-tmp;
  proxy_temp_path $run/nginx-tmp;
  uwsgi_temp_path $run/nginx-tmp;
  scgi_temp_path $run/nginx-tmp;
  server {
    listen 127.0.0.1:$port;
    root $run/site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
      fastcgi_pass 127.0.0.1:$fcgi;
      # An unknown path gets the site's not-found page, as IIS httpErrors would give it.
      fastcgi_intercept_errors on;
      error_page 404 /e/HttpException/NotFound/;
    }
    location /e/HttpException/ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
NGINX
mkdir -p "$run/nginx-tmp"
nginx -c "$run/nginx.conf"
echo "http://localhost:$port/"
