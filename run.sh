#!/usr/bin/env bash
# Builds the site and the stand-ins, starts the SQL Server stand-in (with the registration server
# stand-in) and serves the site on 127.0.0.1 with the xsp4 stand-in (stubs/WebHost). Settings: PORT (8080),
# SQL_PORT (14330), REG_PORT (8089), DATA (./data: the database file crm.db, the login cookies' signing key
# cookie.key, made once, and the served copy of the site).
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080} SQL_PORT=${SQL_PORT:-14330} REG_PORT=${REG_PORT:-8089} DATA=$(realpath -m "${DATA:-data}")
flock /tmp/elrorex-build.lock dotnet build -v q -nologo src/Elrorex.csproj
flock /tmp/elrorex-build.lock dotnet build -v q -nologo -c Release stubs/SqlServer/SqlServer.csproj
flock /tmp/elrorex-build.lock dotnet build -v q -nologo stubs/WebHost/WebHost.csproj
mkdir -p "$DATA/site"
cp -r site/. "$DATA/site/"
cp stubs/WebHost/bin/Debug/WebHost.exe "$DATA/site/bin/"
[ -s "$DATA/cookie.key" ] || od -An -N32 -tx1 /dev/urandom | tr -d ' \n' > "$DATA/cookie.key"
sed -i -e "s/127\.0\.0\.1,[0-9]*/127.0.0.1,$SQL_PORT/" -e "s|http://127\.0\.0\.1:[0-9]*|http://127.0.0.1:$REG_PORT|" \
  -e "s/\"CookieKey\" value=\"[^\"]*\"/\"CookieKey\" value=\"$(cat "$DATA/cookie.key")\"/" "$DATA/site/Web.config"
trap 'kill 0' EXIT
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port "$SQL_PORT" --db "$DATA/crm.db" \
  --schema src/App_Data/schema.sql --reg-port "$REG_PORT" &
until (echo > "/dev/tcp/127.0.0.1/$SQL_PORT") 2>/dev/null; do sleep 0.2; done
echo "CRM at http://127.0.0.1:$PORT/"
MONO_IOMAP=all mono "$DATA/site/bin/WebHost.exe" --port "$PORT" --root "$DATA/site"
