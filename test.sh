#!/usr/bin/env bash
# Builds, starts the program with its stand-ins, runs the tests against it over HTTP, and stops what it started.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build WebApiServiceMobile.slnx -nologo -v q -clp:ErrorsOnly || exit 1
./start.sh --no-build || { ./stop.sh; exit 1; }
dotnet test tests/WebApiServiceMobile.Tests -nologo "$@"
rc=$?
./stop.sh
exit $rc
