#!/usr/bin/env bash
# Undoes what stubs/services/start.sh set up outside RUN: the /etc/hosts block and Mono's trust in
# the stand-ins' CA (the processes are stopped by their ids from RUN/pids, by ./stop.sh).
# Usage: stubs/services/stop.sh RUN [--so-hosts]
RUN=${1:-.run}
resto=$(sed '/^# stubs\/services BEGIN$/,/^# stubs\/services END$/d' /etc/hosts)
[ "$resto" != "$(cat /etc/hosts)" ] && printf '%s\n' "$resto" > /etc/hosts
[ "${2:-}" = "--so-hosts" ] && exit 0
if [ -f "$RUN/services/ca.crt" ]; then
  rm -f ~/.config/.mono/new-certs/Trust/"$(openssl x509 -in "$RUN/services/ca.crt" -noout -subject_hash)".0
  ski=$(openssl x509 -in "$RUN/services/ca.crt" -noout -ext subjectKeyIdentifier | tail -1 | tr -d ' :')
  rm -f ~/.config/.mono/certs/Trust/ski-"$ski"*.cer
fi
exit 0
