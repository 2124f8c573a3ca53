#!/usr/bin/env bash
# Starts the app on the phone stand-in (stubs/Phone), with the geohosting stand-in (stubs/Geohosting) on a free
# loopback port that the app is pointed at; the server stops when the phone does.
# Usage: bash run.sh [--action ACTION] and type touches on standard input; PHONE_LOCATION=lat,lon gives a fix.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Phone/Phone.csproj -nologo -v q >&2
dotnet build stubs/Geohosting/Geohosting.csproj -nologo -v q >&2
log=$(mktemp)
dotnet stubs/Geohosting/bin/Debug/net10.0/Geohosting.dll http://127.0.0.1:0 > >(tee "$log" >&2) &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT
until url=$(grep -o 'http://127.0.0.1:[0-9]*' "$log"); do sleep 0.2; done
export GEOHOSTING_API_URL="$url/api/v1"
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll "$@"
