#!/usr/bin/env bash
# bash run.sh test   installs what is missing, makes a fresh test database, builds and runs the tests
# bash run.sh start  installs what is missing, makes the database if need be, builds and serves src/
# bash run.sh stop   stops the server that start began
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
STATE=/tmp/handyman-nginx

install() {
    local missing=()
    for p in "$@"; do dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p"); done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
    service postgresql start >/dev/null
    su postgres -c "psql -qtc \"SELECT 1 FROM pg_roles WHERE rolname = 'handyman'\"" | grep -q 1 ||
        su postgres -c "psql -qc \"CREATE ROLE handyman LOGIN SUPERUSER PASSWORD 'handyman'\""
}

# makes database $1 from the schema file and the stand-in's operators
make_db() {
    su postgres -c "createdb -O handyman $1"
    cat src/Models/schema.sql stubs/operators.sql | PGPASSWORD=handyman psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U handyman "$1"
}

case "${1:-}" in
test)
    install mono-complete postgresql
    su postgres -c "dropdb --if-exists handyman_test"
    make_db handyman_test
    dotnet test tests/HandymanAPI.Tests
    ;;
start)
    install mono-complete postgresql mono-fastcgi-server4 nginx-light
    su postgres -c "psql -lqt" | cut -d'|' -f1 | grep -qw handyman || make_db handyman
    dotnet build src -nologo -v q
    mkdir -p $STATE
    sed -e "s|@PORT@|$PORT|; s|@FASTCGI_PORT@|$FASTCGI_PORT|; s|@ROOT@|$PWD/src|; s|@STATE@|$STATE|g" nginx.conf > $STATE/nginx.conf
    MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$FASTCGI_PORT > $STATE/fastcgi.log 2>&1 &
    echo $! > $STATE/fastcgi.pid
    nginx -c $STATE/nginx.conf
    for _ in $(seq 120); do
        [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:$PORT/)" = 200 ] && break
        sleep 1
    done
    echo "Serving on http://127.0.0.1:$PORT/"
    ;;
stop)
    nginx -c $STATE/nginx.conf -s stop || true
    kill "$(cat $STATE/fastcgi.pid)" || true
    ;;
*)
    echo "usage: bash run.sh test|start|stop" >&2
    exit 2
    ;;
esac
