#!/usr/bin/env bash
# Installs what the build and tests need, builds the solution, runs the tests and prints
# "N passed, N failed" as its last line. Exits non-zero when the build or a test fails.
set -uo pipefail
cd "$(dirname "$0")"

need=()
# libgdiplus, PostgreSQL with PostGIS, and for the WinForms tests (net48) Mono with its WinForms, Drawing
# and Xml libraries and Xvfb.
for pkg in libgdiplus postgresql-15-postgis-3 mono-runtime libmono-system-windows-forms4.0-cil libmono-system-drawing4.0-cil \
        libmono-system-xml4.0-cil libmono-system-xml-linq4.0-cil libmono-system-core4.0-cil xvfb xauth fonts-dejavu-core; do
    dpkg -s "$pkg" >/dev/null 2>&1 || need+=("$pkg")
done
if [ ${#need[@]} -gt 0 ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq && apt-get install -y -qq "${need[@]}" >/dev/null || { echo "apt-get install ${need[*]} failed"; exit 1; }
fi

dotnet build NorvoTixMapKit.sln -c Release -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }

# a private PostgreSQL cluster with PostGIS on 127.0.0.1 for the PostgreSQL layer tests, stopped on exit
pgbin=/usr/lib/postgresql/15/bin
pgdata="$(mktemp -d)"
pgport=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
as_pg=(); [ "$(id -u)" -eq 0 ] && { chown postgres "$pgdata"; as_pg=(runuser -u postgres --); }
trap '"${as_pg[@]}" "$pgbin/pg_ctl" -D "$pgdata" -m fast stop >/dev/null 2>&1; rm -rf "$pgdata"' EXIT
"${as_pg[@]}" "$pgbin/initdb" -D "$pgdata" -U postgres -A trust >/dev/null \
    && "${as_pg[@]}" "$pgbin/pg_ctl" -D "$pgdata" -l "$pgdata/log" -w \
        -o "-c listen_addresses=127.0.0.1 -c port=$pgport -k $pgdata" start >/dev/null \
    && psql -q -h 127.0.0.1 -p "$pgport" -U postgres -c "create extension postgis" \
    || { echo "PostgreSQL did not start"; echo "0 passed, 1 failed"; exit 1; }
export NORVOTIX_PG_TEST="Server=127.0.0.1; Port=$pgport; DataBase=postgres; User ID=postgres;"

results="$(pwd)/TestResults"
rm -rf "$results"
dotnet test tests/NorvoTixMapKit.Tests/NorvoTixMapKit.Tests.csproj -c Release --no-build -nologo \
    --logger "trx;LogFileName=core.trx" --results-directory "$results"
status=$?

# The WinForms suite runs under Mono in a virtual X display, with the xunit console runner its project restores.
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
(cd tests/NorvoTixMapKit.WinForms.Tests/bin/Release/net48 && \
    xvfb-run -a mono "$runner" NorvoTixMapKit.WinForms.Tests.dll -noshadow -xml "$results/winforms.xml")
[ $? -eq 0 ] || status=1

passed=0; failed=0
for trx in "$results"/*.trx; do
    [ -f "$trx" ] || continue
    p=$(grep -o '<Counters [^>]*' "$trx" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
    f=$(grep -o '<Counters [^>]*' "$trx" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
    passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
for xml in "$results"/*.xml; do
    [ -f "$xml" ] || continue
    p=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
    f=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
    passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
if [ $status -ne 0 ] && [ $failed -eq 0 ]; then failed=1; fi
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
