#!/usr/bin/env bash
# Builds the parts, creates a fresh database for the example site, starts the SQL Server stand-in
# and the web host on 127.0.0.1, and prints the screens' URLs. Ports: SQL_PORT (14330), WEB_PORT
# (8080); the site is laid out in RUN_DIR (./run); NO_BUILD=1 skips the build. Stops both with
# Ctrl+C.
set -euo pipefail
cd "$(dirname "$0")"
SQL_PORT=${SQL_PORT:-14330}
WEB_PORT=${WEB_PORT:-8080}
RUN=${RUN_DIR:-$PWD/run}
export MONO_IOMAP=all

if [ -z "${NO_BUILD:-}" ]; then
    dotnet build branoRo.UrlMaster.slnx -nologo -v quiet
    dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v quiet
    dotnet build stubs/WebHost/WebHost.csproj -nologo -v quiet
fi

rm -rf "$RUN"
mkdir -p "$RUN/site/bin" "$RUN/site/App_Data"
cp bin/*.dll bin/WebHost.exe "$RUN/site/bin/"
cp stubs/DotNetNuke/site/* "$RUN/site/"
# the four parts, each with its views (DesktopModules), tables and procedures (sql)
parts=(branoRo.DNN.Modules branoRo.DNN.Modules.BlogFriendlyUrlProvider branoRo.DNN.Modules.CatalookUrlProvider branoRo)
for part in "${parts[@]}"; do
    if [ -d "$part/DesktopModules" ]; then cp -r "$part/DesktopModules" "$RUN/site/"; fi
done
sed -e "s/127.0.0.1,14330/127.0.0.1,$SQL_PORT/" example/web.config > "$RUN/site/web.config"
sed -e "s/:8080'/:$WEB_PORT'/" example/Data.sql > "$RUN/Data.sql"

init=(stubs/DotNetNuke/sql/Schema.sql stubs/*/sql/ModuleTables.sql)
procedures=()
for part in "${parts[@]}"; do
    if [ -f "$part/sql/Tables.sql" ]; then init+=("$part/sql/Tables.sql"); fi
    if [ -d "$part/sql/procedures" ]; then procedures+=("$part/sql/procedures"); fi
done
init+=("$RUN/Data.sql")
existing=()
for f in "${init[@]}"; do [ -f "$f" ] && existing+=("$f"); done

dotnet stubs/SqlServer/bin/SqlServer.dll --port "$SQL_PORT" --db "$RUN/site.db" --init "${existing[@]}" --procedures "${procedures[@]}" &
sql_pid=$!
# the web host restarts the site after a change of web.config; should Mono end the process while
# it does, it is started again
(while true; do mono "$RUN/site/bin/WebHost.exe" --port "$WEB_PORT" --site "$RUN/site" || true; sleep 1; done) &
web_pid=$!
base="http://127.0.0.1:$WEB_PORT/Default.aspx"
# a web host that stops answering is ended, and the loop above starts it again
(sleep 30; while sleep 10; do
    curl -s -m 30 -o /dev/null "$base?tabid=1" || pkill -KILL -f "$RUN/site/bin/WebHost.exe"
done) &
watch_pid=$!
trap 'kill $sql_pid $web_pid $watch_pid 2>/dev/null; pkill -P $web_pid 2>/dev/null; pkill -P $watch_pid 2>/dev/null' EXIT INT TERM

for i in $(seq 1 60); do
    if curl -s -o /dev/null "$base?tabid=1"; then break; fi
    sleep 1
done
cat <<URLS

The example site runs at http://127.0.0.1:$WEB_PORT/ (also http://localhost:$WEB_PORT/).
  Options (UrlOptions):                $base?tabid=10
  Portal URLs page list (PageList):    $base?tabid=8
  404 log (Site404Logs):               $base?tabid=8&mid=1&ctl=Site404Log
  Provider settings (ProviderSettings): $base?tabid=8&mid=1&ctl=ProviderSettings&name=<provider name>
  Uninstall:                           $base?tabid=10&mid=2&ctl=Uninstall
  Licence details:                     $base?tabid=8&mid=1&ctl=LicenceDetails
  Licence upload:                      $base?tabid=8&mid=1&ctl=Licence
  Page search handler:                 http://127.0.0.1:$WEB_PORT/DesktopModules/branoRo.UrlMaster/TabSingleSelectHandler.ashx?portalid=0&pager=first&pageSize=10&search=a
URLS
wait
