#!/usr/bin/env bash
# Stops what start.sh started, each process by its own id.
cd "$(dirname "$0")"
RUN=${RUN_DIR:-$PWD/.run}
# stubs/services BEGIN: remove the stand-ins' /etc/hosts block and Mono's trust in their CA
[ -x stubs/services/stop.sh ] && [ -f "$RUN/services.started" ] && stubs/services/stop.sh "$RUN" && rm -f "$RUN/services.started"
# stubs/services END
[ -f "$RUN/pids" ] || exit 0
while read -r pid; do
  [ -n "$pid" ] && kill "$pid" 2>/dev/null || true
done < "$RUN/pids"
rm -f "$RUN/pids"
