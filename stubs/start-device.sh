#!/bin/bash
# Stand-in for the serial hardware: builds the LD_PRELOAD library stubs/ptyfix.so (which lets Mono's
# SerialPort open a pseudo-terminal), makes a socat pty pair and starts the stand-in device
# (stubs/DeviceStub) on one end, then prints the port a caller opens. Arguments go to the device.
# Callers that open the port need LD_PRELOAD=<this folder>/ptyfix.so. Stop it with:
# kill $(cat /tmp/tachyon-device.pids)
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$here/ptyfix.so" "$here/ptyfix.c" -ldl
dotnet build -v q -nologo "$here/DeviceStub" >&2
port=/tmp/tachyon-link device=/tmp/tachyon-device
rm -f $port $device
socat pty,raw,echo=0,link=$port pty,raw,echo=0,link=$device >&2 &
echo $! > /tmp/tachyon-device.pids
while [[ ! -e $port || ! -e $device ]]; do sleep 0.1; done
mono "$here/DeviceStub/bin/Debug/net48/DeviceStub.exe" --port $device "$@" >&2 &
echo $! >> /tmp/tachyon-device.pids
echo $port
