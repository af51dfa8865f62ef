#!/usr/bin/env bash
# Starts IR_generator joined by a socat pseudo-terminal pair to the interface stand-in (stubs/IrGenDevice).
# usage: stubs/run.sh [code-file]   (the code-file's bytes answer a record command)
cd "$(dirname "$0")/.."
dir=$(mktemp -d)
socat pty,raw,echo=0,link=$dir/pc pty,raw,echo=0,link=$dir/device & socat=$!
until [ -e $dir/pc ] && [ -e $dir/device ]; do sleep 0.1; done
mono stubs/IrGenDevice/bin/Debug/net48/IrGenDevice.exe $dir/device "$@" & device=$!
IRGEN_PORT=$dir/pc mono src/bin/Debug/net48/IR_generator.exe
kill $device $socat
rm -rf "$dir"
