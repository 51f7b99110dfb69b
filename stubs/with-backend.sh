#!/usr/bin/env bash
# Runs a command with the stand-in for the app's servers (stubs/Backend) in front of it:
# builds and starts the stand-in, waits for its CA file, points HTTP(S)_PROXY and SSL_CERT_FILE at it,
# runs the command, stops the stand-in and returns the command's exit code.
# The stand-in's log (requests, "SMS" with OTPs, wallet movements) is in $TALVITEC_BACKEND_LOG;
# tests reach its control requests at $TALVITEC_BACKEND.
set -u
here="$(cd "$(dirname "$0")" && pwd)"
dir="$(mktemp -d "${TMPDIR:-/tmp}/talvitec-backend.XXXXXX")"
# Packages come from the registry directly, before the proxy takes the command's traffic.
dotnet restore "$here/../Talvitec.sln" -v q >"$dir/restore.log" 2>&1 || { cat "$dir/restore.log" >&2; exit 1; }
dotnet build "$here/Backend/Backend.csproj" -nologo -v q -o "$dir/bin" >"$dir/build.log" 2>&1 || { cat "$dir/build.log" >&2; exit 1; }
dotnet "$dir/bin/Backend.dll" --dir "$dir" >"$dir/backend.log" 2>&1 &
pid=$!
trap 'kill "$pid" 2>/dev/null' EXIT
for _ in $(seq 1 300); do
  [ -s "$dir/ca.pem" ] && break
  kill -0 "$pid" 2>/dev/null || { cat "$dir/backend.log" >&2; exit 1; }
  sleep 0.1
done
[ -s "$dir/ca.pem" ] || { echo "with-backend: the stand-in did not start" >&2; kill "$pid"; exit 1; }
port="$(cat "$dir/port")"
export HTTP_PROXY="http://127.0.0.1:$port" HTTPS_PROXY="http://127.0.0.1:$port" NO_PROXY="localhost,127.0.0.1"
export http_proxy="$HTTP_PROXY" https_proxy="$HTTPS_PROXY" no_proxy="$NO_PROXY"
export SSL_CERT_FILE="$dir/ca.pem" TALVITEC_BACKEND="http://127.0.0.1:$port" TALVITEC_BACKEND_LOG="$dir/backend.log"
echo "with-backend: servers' stand-in on $TALVITEC_BACKEND, log in $TALVITEC_BACKEND_LOG" >&2
"$@"
status=$?
kill "$pid" 2>/dev/null
wait "$pid" 2>/dev/null
# The log stays for a failed command, to see what the servers were asked.
if [ "$status" -eq 0 ]; then rm -rf "$dir"; else echo "with-backend: exit $status; servers' log kept in $dir/backend.log" >&2; fi
exit $status
