#!/usr/bin/env bash
# Starts the API stand-in (stubs/SmartPrintApi) on its example queue on a loopback port, then
# SmartPrint launched by a smartprint://launcher link whose auth is a token the stand-in accepts and
# whose url points at it. Run after stubs/host.sh, with a display (or under xvfb-run).
set -e
cd "$(dirname "$0")/.."
port=${SMARTPRINT_API_PORT:-5080}
dotnet build SmartPrint.sln -v q -nologo
mono stubs/SmartPrintApi/bin/Debug/net48/SmartPrintApi.exe "$port" stubs/SmartPrintApi/example/queue.json &
api=$!
trap 'kill $api' EXIT
sleep 1
auth='%7B%22access_token%22%3A%22launch-token%22%2C%22authenticator%22%3A%22example%22%7D'
mono SmartPrint/bin/Debug/net48/SmartPrint.exe "smartprint://launcher?auth=$auth&url=http://127.0.0.1:$port&debug=1"
