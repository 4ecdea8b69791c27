#!/usr/bin/env bash
# Stops what start.sh started, each process by its own id.
cd "$(dirname "$0")"
# stubs/services BEGIN: remove the stand-ins' /etc/hosts block and Mono's trust in their CA
[ -x stubs/services/stop.sh ] && stubs/services/stop.sh "$PWD/.run"
# stubs/services END
[ -f .run/pids ] || exit 0
while read -r pid; do
  [ -n "$pid" ] && kill "$pid" 2>/dev/null || true
done < .run/pids
rm -f .run/pids
