#!/usr/bin/env bash
# Builds, starts the server stand-in in the background, then the player (typed lines on standard input).
set -e
cd "$(dirname "$0")"
dotnet build Game.slnx -v q -nologo >&2
mono stubs/Server/bin/Debug/net48/Server.exe >server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
mono player/bin/Debug/net48/player.exe
