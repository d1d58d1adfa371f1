#!/usr/bin/env bash
# Starts MiteniaServer as the service manager would, here: builds what is missing, starts the
# SQL Server stand-in (stubs/SqlServer) over run/mitenia.db with db/schema.sql, then runs the
# service in the foreground under mono-service, with Mono's local event log in run/eventlog.
# Stop it with: kill $(cat run/MiteniaServer.lock)   (SIGTERM, so that OnStop runs)
# With the argument "control", the service runs under stubs/ServiceControl in place of mono-service:
# type a custom command's number (128 sends the command queue), and "stop" to stop it.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"
dotnet build -v q -nologo MiteniaServer/MiteniaServer.csproj
dotnet build -v q -nologo stubs/SqlServer/SqlServer.csproj
[ "${1:-}" = control ] && dotnet build -v q -nologo stubs/ServiceControl/ServiceControl.csproj
mkdir -p run/eventlog
# The port of the connection string in MiteniaServer/App.config.
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 run/mitenia.db db/schema.sql &
standin=$!
trap 'kill $standin' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do sleep 0.2; done
cd MiteniaServer/bin/Debug/net48
export MONO_EVENTLOG_TYPE="local:$root/run/eventlog"
if [ "${1:-}" = control ]; then
  mono "$root/stubs/ServiceControl/bin/Debug/net48/ServiceControl.exe" MiteniaServer.exe
else
  mono-service --no-daemon -l:"$root/run/MiteniaServer.lock" MiteniaServer.exe
fi
