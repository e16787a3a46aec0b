#!/usr/bin/env bash
# Builds the library and passes every test against a real Kodi: installs Debian's kodi and xvfb
# where missing, starts Kodi under Xvfb unless something already listens on 127.0.0.1:9090, waits
# for that port, then runs dotnet test.
set -euo pipefail
cd "$(dirname "$0")"

listening() { (exec 3<>/dev/tcp/127.0.0.1/9090) 2>/dev/null; }

if ! listening; then
    if ! command -v kodi >/dev/null || ! command -v Xvfb >/dev/null; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends kodi xvfb >/dev/null
    fi
    home="${TMPDIR:-/tmp}/kodi-home"
    mkdir -p "$home"
    display=91
    while [ -e "/tmp/.X$display-lock" ]; do display=$((display + 1)); done
    setsid Xvfb ":$display" -screen 0 1280x720x24 >"$home/xvfb.log" 2>&1 < /dev/null &
    sleep 1
    (cd "$home" && HOME="$home" DISPLAY=":$display" exec setsid kodi --standalone) >"$home/kodi.log" 2>&1 < /dev/null &
    for _ in $(seq 1 120); do listening && break; sleep 1; done
    listening || { echo "Kodi did not answer on 127.0.0.1:9090"; tail -20 "$home/kodi.log"; exit 1; }
fi

dotnet build example --nologo
dotnet test tests --nologo
