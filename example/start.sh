#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:${PORT:-5080}, then the example (the app) against it; stops the server
# when the app quits. User actions are read from standard input, one a line (README.md).
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${PORT:-5080}"
dotnet build Ixvalin.sln -v q -nologo >&2
export STUB_DATA="${STUB_DATA:-${TMPDIR:-/tmp}/ixvalin-data}"
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$PORT" >/dev/null 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do sleep 0.2; done
export STUB_HOSTS="${STUB_HOSTS:-api.ixvalin.example=127.0.0.1:$PORT;api.arplatform.example=127.0.0.1:$PORT;www.ixvalin.example=127.0.0.1:$PORT}"
dotnet example/bin/Debug/net10.0/Example.dll "$@"
