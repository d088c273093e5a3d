#!/usr/bin/env bash
# Starts the program on http://127.0.0.1:8080 with what it needs: the database (db/setup.sh) and the push
# stand-in (stubs/PushServer) on port 8090, which writes google_service.json beside the program; FCM_URL points at it.
set -euo pipefail
cd "$(dirname "$0")"
bash db/setup.sh
dotnet build src -v q -nologo
dotnet build stubs/PushServer -v q -nologo
app=src/bin/Debug/net10.0
rm -f "$app/google_service.json"
dotnet stubs/PushServer/bin/Debug/net10.0/PushServer.dll "$app/google_service.json" http://127.0.0.1:8090 &
push=$!
trap 'kill $push' EXIT
until [ -s "$app/google_service.json" ]; do kill -0 $push; sleep 0.2; done
cd src
FCM_URL=http://127.0.0.1:8090/v1/projects/stand-in/messages:send dotnet bin/Debug/net10.0/AldeTec.dll --urls http://127.0.0.1:8080
