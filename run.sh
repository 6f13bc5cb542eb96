#!/bin/bash
# ./run.sh test   builds everything and runs all the tests (PostgreSQL, DSN, Redis, sites prepared here)
# ./run.sh start  starts the DataUploader site with its database, DSN and the archive stand-in,
#                 and the CyraVo example with Redis
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
cd "$ROOT"
mkdir -p "$RUN"
export ODBCINI="$ROOT/001_DataUploader/odbc.ini"
export MONO_IOMAP=all

psql_admin() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*"; }

database() {
    pg_ctlcluster 15 main start 2>/dev/null || true
    until su postgres -c "pg_isready -q -h 127.0.0.1"; do sleep 1; done
    psql_admin "-c \"DROP DATABASE IF EXISTS sigla32 WITH (FORCE)\""
    psql_admin "-c \"DROP ROLE IF EXISTS sigla\""
    psql_admin "-c \"CREATE ROLE sigla LOGIN PASSWORD 'sigla'\""
    psql_admin "-c \"CREATE DATABASE sigla32 OWNER sigla\""
    PGPASSWORD=sigla psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U sigla sigla32 -f "$ROOT/001_DataUploader/schema.sql"
    psql_admin "-c \"DROP DATABASE IF EXISTS cyravo WITH (FORCE)\""
    psql_admin "-c \"DROP ROLE IF EXISTS cyravo\""
    psql_admin "-c \"CREATE ROLE cyravo LOGIN PASSWORD 'cyravo'\""
    psql_admin "-c \"CREATE DATABASE cyravo OWNER cyravo\""
    PGPASSWORD=cyravo psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U cyravo cyravo -f "$ROOT/002_CyraVo/schema.sql"
}

redis() {
    redis-cli -p 6390 ping > /dev/null 2>&1 || redis-server --port 6390 --bind 127.0.0.1 --daemonize yes --dir "$RUN" > /dev/null
    until redis-cli -p 6390 ping > /dev/null 2>&1; do sleep 1; done
}

build() {
    dotnet build "$ROOT/DataUploaderCyraVo.sln" -nologo -v q
}

sites() {
    pkill -f RemoteArchive.exe || true
    pkill -f fastcgi-mono-server4 || true
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    while pgrep -f "fastcgi-mono-server4|RemoteArchive.exe|nginx -p $ROOT/" > /dev/null; do sleep 0.5; done
    rm -f "$RUN/archivio.txt" /tmp/dataupl-fcgi.sock /tmp/cyravo-fcgi.sock
    nohup mono "$ROOT/stubs/RemoteArchive/bin/RemoteArchive.exe" http://127.0.0.1:8090/ "$RUN/archivio.txt" > "$RUN/archive.log" 2>&1 &
    nohup fastcgi-mono-server4 --applications=/:"$ROOT/001_DataUploader/src" --socket=unix:/tmp/dataupl-fcgi.sock > "$RUN/site.log" 2>&1 &
    nohup fastcgi-mono-server4 --applications=/:"$ROOT/002_CyraVo/example" --socket=unix:/tmp/cyravo-fcgi.sock > "$RUN/example.log" 2>&1 &
    sleep 1
    nginx -p "$ROOT/" -c "$ROOT/nginx.conf"
    # the first request compiles the pages
    for i in $(seq 1 60); do curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && break; sleep 2; done
    for i in $(seq 1 60); do curl -sf -o /dev/null http://127.0.0.1:8081/Default.aspx && break; sleep 2; done
}

case "$1" in
test)
    database; redis; build; sites
    XUNIT=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
    mono "$XUNIT" "$ROOT/tests/bin/Tests.dll" -parallel none -noshadow 2>&1 | tee "$RUN/tests.log"
    ;;
start)
    database; redis; build; sites
    echo "DataUploader: http://127.0.0.1:8080/Default.aspx"
    echo "CyraVo example: http://127.0.0.1:8081/Default.aspx"
    ;;
*)
    echo "usage: $0 test|start"; exit 2;;
esac
