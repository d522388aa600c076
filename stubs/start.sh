#!/bin/bash
# The start command: as root on Debian, installs what is missing, builds TormeLor, starts on
# loopback what it talks to (SSH servers, tinyproxy, the stand-in configuration server), puts
# plink, pscp and the browser where the code starts them, and runs TormeLor.
#   stubs/start.sh [desktop] [configuration server arguments, default: two SSH servers]
# The SSH account is demo, password demo.
set -e
cd "$(dirname "$0")/.."
stubs=$PWD/stubs
out=$PWD/src/bin/Debug/net48
desktop=""
if [ "$1" = desktop ]; then desktop=desktop; shift; fi
[ $# -gt 0 ] || set -- --server localhost:22 --server localhost:2222

missing=""
packages="mono-devel putty-tools openssh-server tinyproxy chromium gcc"
[ -n "$DISPLAY" ] || packages="$packages xvfb trayer"
for p in $packages; do
    dpkg -s $p >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    echo "installing:$missing"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
dotnet build src

listening() { (echo > /dev/tcp/localhost/$1) 2>/dev/null; }

grep -q "speedlog.example" /etc/hosts || echo "127.0.0.1 speedlog.example start.example" >> /etc/hosts

if ! id demo >/dev/null 2>&1; then
    useradd -m -s /bin/bash demo
    echo "created the SSH account demo"
fi
echo demo:demo | chpasswd
[ -f ~demo/speedtest.dat ] || head -c 1048576 /dev/urandom > ~demo/speedtest.dat

ports=""
for port in 22 2222; do listening $port || ports="$ports -p $port"; done
if [ -n "$ports" ]; then
    ssh-keygen -A >/dev/null
    mkdir -p /run/sshd
    /usr/sbin/sshd -o ListenAddress=localhost -o PasswordAuthentication=yes $ports
    echo "started sshd on localhost:$ports"
    sleep 1
fi
# A first login stores the servers' host keys in PuTTY's cache (~/.putty/sshhostkeys), as an
# administrator would: TormeLor accepts no other host key. sshd then prints "Last login", which
# TormeLor waits for.
for port in 22 2222; do
    echo y | plink -t -P $port -l demo -pw demo localhost true >/dev/null 2>&1 || true
done

if ! listening 8888; then
    printf 'Port 8888\nListen 127.0.0.1\nAllow 127.0.0.1\nUser tinyproxy\nGroup tinyproxy\n' > /tmp/tormelor-tinyproxy.conf
    tinyproxy -c /tmp/tormelor-tinyproxy.conf
    echo "started tinyproxy on localhost:8888"
fi

pkill -f "stubs/config_server.py" && sleep 1 || true
if ! listening 80; then
    python3 "$stubs/config_server.py" "$@" > /tmp/tormelor-config-server.log 2>&1 &
    echo "started the stand-in configuration server on localhost:80 ($*), log: /tmp/tormelor-config-server.log"
    sleep 1
fi

mkdir -p "$out/bin" "$out/chrome"
cp -f /usr/bin/plink "$out/bin/gcon.exe"
cp -f /usr/bin/plink "$out/bin\\gcon.exe"
cp -f /usr/bin/pscp "$out/bin/gscp.exe"
gcc -o "$out/chrome/chrome.exe" "$stubs/chrome.c"

export localappdata=${localappdata:-$HOME/.local/share}
cd "$out"
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    if [ ! -S /tmp/.X11-unix/X99 ]; then
        Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
        sleep 1
        trayer --edge bottom --align right --widthtype request --height 32 >/dev/null 2>&1 &
        echo "started Xvfb on :99, with trayer for TormeLor's tray icon at the bottom right"
    fi
fi
echo "running TormeLor in $out (log: $out/TormeLor.log)"
MONO_IOMAP=all exec mono TormeLor.exe $desktop
