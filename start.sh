#!/usr/bin/env bash
# Starts MauiMusikk in the console host, with the stand-in server serving FOLDER (default: the current
# folder) as the music archive and as Jamendo on 127.0.0.1:$PORT (default 5080); the server stops with the host.
set -e
mappe=$(realpath "${1:-.}")
cd "$(dirname "$0")"
for prosjekt in stubs/Server stubs/Host; do
  logg=$(dotnet build "$prosjekt" -nologo -v q 2>&1) || { echo "$logg" >&2; exit 1; }
done
port=${PORT:-5080}
dotnet stubs/Server/bin/Debug/net10.0/MauiMusikk.Server.dll "$mappe" "$port" >/dev/null &
trap "kill $!" EXIT
export MUSIKKARKIV_URL=http://127.0.0.1:$port JAMENDO_API_URL=http://127.0.0.1:$port JAMENDO_STORAGE_URL=http://127.0.0.1:$port
dotnet stubs/Host/bin/Debug/net10.0/MauiMusikk.Host.dll
