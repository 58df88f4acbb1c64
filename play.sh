#!/usr/bin/env bash
# Starts the scoreboard stand-in on loopback and the game with SCOREBOARD_URL pointing at it.
# Arguments go to the game (see README.md); SCOREBOARD_PORT and SCOREBOARD_STORE may be set.
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo example/example.csproj >&2
dotnet build -v q -nologo stubs/scoreboard/ScoreboardServer.csproj >&2
port=${SCOREBOARD_PORT:-5081}
store=${SCOREBOARD_STORE:-$HOME/.slingshot-park/scoreboard.json}
mkdir -p "$(dirname "$store")"
dotnet stubs/scoreboard/bin/Debug/net10.0/ScoreboardServer.dll --port "$port" --store "$store" >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break; sleep 0.1; done
SCOREBOARD_URL="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/example.dll "$@"
