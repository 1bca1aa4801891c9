#!/usr/bin/env bash
# Runs a command with the stand-ins in place: builds the NAT driver stand-in (stubs/IxledorNAT) and
# puts it on LD_LIBRARY_PATH, starts the update server stand-in on UPDATE_PORT (18080 by default)
# with http_proxy pointing at it for the command alone, and stops the server however the command ends.
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
port=${UPDATE_PORT:-18080}
mkdir -p "$stubs/IxledorNAT/bin"
gcc -shared -fPIC -o "$stubs/IxledorNAT/bin/IxledorNAT.dll.so" "$stubs/IxledorNAT/IxledorNAT.c"
python3 "$stubs/update-server.py" "$port" "$stubs/updates" &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
export LD_LIBRARY_PATH="$stubs/IxledorNAT/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
http_proxy="http://127.0.0.1:$port" "$@"
