#!/usr/bin/env bash
# Builds, starts the program with its stand-ins on a fresh database, runs the tests against it over
# HTTP, and stops what it started. Arguments go to dotnet test (e.g. --filter AgendaTests).
set -uo pipefail
cd "$(dirname "$0")"
export RUN_DIR=${RUN_DIR:-$PWD/.run} PORT=${PORT:-8080}
export BASE_URL=http://127.0.0.1:$PORT/
( flock 9; dotnet build WebApiServiceMobile.slnx -nologo -v q -clp:ErrorsOnly ) 9> /tmp/WebApiServiceMobile.build.lock || exit 1
rm -f "$RUN_DIR"/www/App_Data/*.db
./start.sh --no-build || { ./stop.sh; exit 1; }
dotnet test tests/WebApiServiceMobile.Tests --no-build -nologo "$@"
rc=$?
./stop.sh
exit $rc
