#!/usr/bin/env bash
# Starts the stand-in game server on 127.0.0.1:5580 (its state in the data folder), then the game; stops the server at the end.
# ./start.sh [--auto] [--seconds N]: each line typed names what to tap (Accept, Play, Continue, ...); "quit" ends.
set -euo pipefail
cd "$(dirname "$0")"
DATA="${TORVARA_DATA:-$PWD/PlayerData}"
mkdir -p "$DATA"
for project in stubs/Server/Server.csproj start/Start.csproj; do
	dotnet build -v q -nologo "$project" > "$DATA/build.log" || { cat "$DATA/build.log"; exit 1; }
done
dotnet stubs/Server/bin/Debug/net10.0/MinoLioServer.dll --port 5580 --state "$DATA/server.json" > "$DATA/server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
until grep -q listening "$DATA/server.log"; do
	kill -0 $SERVER 2>/dev/null || { cat "$DATA/server.log"; exit 1; }
	sleep 0.2
done
TORVARA_DATA="$DATA/device" dotnet run --no-build --project start -- "$@"
