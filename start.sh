#!/usr/bin/env bash
# Starts the game in the console host. The host runs the loopback "internet" responder on the
# port of http_proxy, so the game's connection check and PlayFab calls reach it and nothing else.
set -euo pipefail
cd "$(dirname "$0")"
[ -d node_modules ] || npm ci --no-audit --no-fund
# Restored before http_proxy points at the loopback responder, which serves no packages.
dotnet restore host/Host.csproj -v q
export http_proxy="${http_proxy:-http://127.0.0.1:18204}"
exec dotnet run --no-restore --project host/Host.csproj
